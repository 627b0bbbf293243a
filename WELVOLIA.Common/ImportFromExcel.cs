/*
 * Loads blacklist rows from the first worksheet of a spreadsheet into a database table, with the
 * table name, origin value and header-to-column map supplied by a subclass. Import reads the
 * header row, or row index 2 for the "SAT" layout, and builds three things: an array that maps
 * each sheet column to a ColumnDefinition, the INSERT field and parameter lists, and a WHERE
 * clause over required columns. It then passes them to one of three row importers.
 * ImportRowsNoAction replaces every row of this origin. ImportRowsByAction adds or removes rows
 * according to a per-row action letter and can also block or unblock matching accounts.
 * ImportRowsSAT replaces the SAT-origin rows. Each importer runs inside one DB_TRX and converts
 * cells through GetValueFromCell and IsValid. It records failures with CancelImport, raises
 * OnRowUpdated with one shared ImportEventArgs, and appends progress to FileOut when that is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using SpreadsheetGear;
using WELVOLIA.Common.Entrances.Entities;
using WELVOLIA.Common.Utilities.Extensions;
using WELVOLIA.CommonA;
using WELVOLIA.Entrances.BlackList.Model;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using WELVOLIA.Common.Utilities.Controls;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Abstract importer: subclasses choose the target table, the origin filter and how sheet headers
  /// map to database columns, and callers run Import and may subscribe to OnRowUpdated for
  /// progress.
  /// </summary>
  public abstract class ImportFromExcel
  {
    #region Constants

    /// <summary>
    /// Upper-case column names that ImportRowsByAction compares with
    /// ColumnDefinition.ColumnName.ToUpper() to pick out the values needed for account blocking.
    /// The comparison is exact, so the prefix spelled here must match the ColumnName exactly, or
    /// the value is never captured.
    /// </summary>
    private string COLUMN_NAME = "BLKF_NAME";
    private string COLUMN_LAST_NAME = "BLKF_LASTNAME_1";
    private string COLUMN_BIRTH_DATE = "BLKF_BIRTH_DATE";

    private string COLUMN_DOCUMENT_TYPE = "BLKF_DOCUMENT_TYPE";
    private string COLUMN_DOCUMENT_NUMBER = "BLKF_DOCUMENT";
    private string COLUMN_REASON_DESCRIPTION = "BLKF_REASON_DESCRIPTION";
    private string COLUMN_REASON_TYPE = "BKLF_REASON_TYPE";
    private string COLUMN_EXCLUSION_DATE = "BKLF_EXCLUSION_DATE";
    private string COLUMN_EXCLUSION_DURATION = "BKLF_EXCLUSION_DURATION";

    #endregion

    #region Abstract Members

    /// <summary>
    /// Inserted unquoted into every formatted INSERT, DELETE and SELECT statement, so it must be a
    /// valid SQL table name.
    /// </summary>
    public abstract string TableName { get; }
    /// <summary>
    /// Used by ImportRowsNoAction and ImportRowsByAction to limit deletes and existence checks to
    /// rows of this origin or with no origin. ImportRowsSAT uses the SAT enum member instead.
    /// </summary>
    public abstract ENUM_BLACKLIST_ORIGIN Origin { get; }
    /// <summary>
    /// Keyed by upper-cased header text for the "Excel" layout and by fixed labels for the "SAT"
    /// layout. A header with no key leaves its sheet column unmapped (null).
    /// </summary>
    public abstract ColumnDictionary ColumnMatches { get; }

    #endregion

    #region Properties
    public string FilePath { get; set; }
    /// <summary>
    /// Progress log path. The importers skip logging when it is null or empty, and WriteLog itself
    /// cannot open a null path.
    /// </summary>
    public string FileOut { get; set; }
    #endregion

    #region Events

    /// <summary>
    /// Each invocation receives the same ImportEventArgs instance, which keeps changing between
    /// calls, so handlers should read its values during the call rather than keep the reference.
    /// </summary>
    public delegate void RowUpdatedEvent(object Sender, ImportEventArgs E);

    public event RowUpdatedEvent OnRowUpdated;

    #endregion
    #region Public Methods

    /// <summary>
    /// Opens FileOut in append mode on every call, creating the file if needed, and writes one
    /// line; a null LogLine writes an empty line. Only write failures are swallowed; an error while
    /// opening the stream reaches the caller.
    /// </summary>
    public void WriteLog(String LogLine)
    {

      using (FileStream _FileStream = new FileStream(FileOut, FileMode.Append, FileAccess.Write))
      {
        using (StreamWriter _StreamWriter = new StreamWriter(_FileStream))
        {
          try
          {
            _StreamWriter.WriteLine(LogLine ?? "");

            _StreamWriter.Close();
            _FileStream.Close();
          }
          catch
          {
            _StreamWriter.Close();
            _FileStream.Close();
          }
        }
      }

    } // WriteLog

    #endregion

    #region Contructor

    /// <summary>
    /// Chains to the parameterless constructor, which clears FileOut first, and then sets the log
    /// path.
    /// </summary>
    protected ImportFromExcel(String LogFile)
      : this()
    {
      this.FileOut = LogFile;
    }

    /// <summary>
    /// A null FileOut turns off the per-row progress log.
    /// </summary>
    protected ImportFromExcel()
    {
      this.FileOut = null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Import from excel
    /// </summary>
    /// <param name="FileName">File name</param>
    /// <param name="Type">Type of list</param>
    public Boolean Import(String FileName = @"c:\Blacklist_Import.xlsx", int? Type = null, String _file_type = "Excel")
    {
      // Returns false only when the file, workbook, first sheet or region is missing. Once rows
      // are processed it returns true even if every row failed, so row outcomes must be read from
      // the OnRowUpdated arguments.
      if (FileName == null || !File.Exists(FileName))
      {
        return false;
      }
      var _workbook = SpreadsheetGear.Factory.GetWorkbook(FileName);

      if (_workbook == null)
      {
        return false;
      }

      var _sheet = _workbook.Worksheets[0];
      if (_sheet == null)
      {
        return false;
      }

      // CurrentRegion takes the contiguous block around the used range, so data separated from the
      // header by a fully empty row or column is not read.
      var _range = _sheet.UsedRange.CurrentRegion;
      if (_range == null)
      {
        return false;
      }

      var _row_count = _range.RowCount;
      var _col_count = _range.ColumnCount;
      // One slot per sheet column; a null slot means the importers ignore that column.
      var _mapped_columns = (new ColumnDefinition[_range.ColumnCount]);

      var _sql_fields = "";
      var _sql_params = "";
      var _sql_where = "";

      var _action_included = false;

      // Column headers                   

      ColumnDefinition _current_column = null;
      // Any other _file_type leaves every slot null and the field lists empty, so only the type
      // and origin values below reach the INSERT.
      switch (_file_type)
      {
        case "Excel":
          for (var _col = 0; _col < _col_count; _col++)
          {
            // Headers sit in row 0 and are upper-cased before lookup, so ColumnMatches keys must
            // be upper-case to match.
            var _col_text = _range[0, _col].Text.ToUpperInvariant();
            // The action column is found by exact match with a localized header. Its slot stays
            // null, and ImportRowsByAction reads the action from the last sheet column, so this
            // header must be placed last.
            if (_col_text.CompareTo(Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_ACTION")) == 0)
            {
              _action_included = true;
            }
            else
            {
              _current_column = ColumnMatches.ContainsKey(_col_text) ? ColumnMatches[_col_text] : null;
              _mapped_columns[_col] = _current_column;
              if (_current_column != null)
              {
                // Built in sheet order. For example, two mapped headers whose columns are a and b
                // give fields "a,b" and params "@a,@b", and the parameter names later set on the
                // command are these same ColumnName values.
                _sql_fields += _sql_fields.IsNullOrWhiteSpace() ? _current_column.ColumnName : ("," + _current_column.ColumnName);
                _sql_params += _sql_params.IsNullOrWhiteSpace() ? ("@" + _current_column.ColumnName) : (",@" + _current_column.ColumnName);
                // Only required columns take part in the WHERE clause that ImportRowsByAction uses
                // to find a row for its existence check and its removal.
                if (_current_column.Required)
                {
                  // The reason description is matched with LIKE so that removal can use a partial
                  // text; ImportRowsByAction wraps its value in % signs.
                  if (_current_column.ColumnName == "bklf_reason_description")
                  {
                    _sql_where += _sql_where.IsNullOrWhiteSpace() ? _current_column.ColumnName + " LIKE" : " AND " + _current_column.ColumnName + " LIKE";
                    _sql_where += " @" + _current_column.ColumnName;
                  }
                  else
                  {
                    // For two required columns a and b this gives "a= @a AND b= @b".
                    _sql_where += _sql_where.IsNullOrWhiteSpace() ? _current_column.ColumnName + "=" : " AND " + _current_column.ColumnName + "=";
                    _sql_where += " @" + _current_column.ColumnName;
                  }
                  
                }
              }
            }
          }
          break;

        // In the SAT layout the headers are read from row index 2, and ImportRowsSAT starts its
        // data at row index 3.
        case "SAT":
          var _row = 2;
          // The SAT path never uses actions, and its field list is built fresh here.
          _action_included = false;
          _sql_fields = String.Empty;
          for (var _col = 0; _col < _col_count; _col++)
          {
            switch (_range[_row, _col].Text.ToUpperInvariant())
            {
              case ("NOMBRE DEL CONTRIBUYENTE"):
                // One name header fills four consecutive slots, from col to col+3, with the
                // APELLIDO 1, APELLIDO 2, NOMBRE and SEGUNDO NOMBRE definitions. ImportRowsSAT
                // later splits the single name cell across them. The parameters are bound by name,
                // so the order of fields here need not follow the slot order.
                _sql_fields += "blkf_name,blkf_middle_name,blkf_lastname_1,blkf_lastname_2,";
                _sql_params += "@blkf_name,@blkf_middle_name,@blkf_lastname_1,@blkf_lastname_2,";
                // Each of these keys must exist in ColumnMatches; if one is missing the definition
                // is null and the Alias assignment or later use throws. The slots up to col+3 must
                // also fall inside the sheet's column count.
                _current_column = ColumnMatches.ContainsKey(("APELLIDO 1")) ? ColumnMatches[("APELLIDO 1")] : null;
                // The Alias gains "@" and the sheet column index, and this text then appears in
                // the validation and conversion messages.
                _current_column.Alias = _current_column.Alias + "@" + _col;
                _mapped_columns[_col] = _current_column;
                _current_column = ColumnMatches.ContainsKey(("APELLIDO 2")) ? ColumnMatches[("APELLIDO 2")] : null;
                _mapped_columns[_col + 1] = _current_column;
                _current_column = ColumnMatches.ContainsKey(("NOMBRE")) ? ColumnMatches[("NOMBRE")] : null;
                _mapped_columns[_col + 2] = _current_column;
                _current_column = ColumnMatches.ContainsKey(("SEGUNDO NOMBRE")) ? ColumnMatches[("SEGUNDO NOMBRE")] : null;
                _mapped_columns[_col + 3] = _current_column;
                break;
              case ("RFC"):
                _sql_fields += "blkf_document_type,blkf_document,";
                // The document type goes in as the literal 1 rather than as a parameter, so only
                // the document number is read from the sheet.
                _sql_params += "1,@blkf_document,";
                _current_column = ColumnMatches.ContainsKey(("NÚMERO DE DOCUMENTO")) ? ColumnMatches[("NÚMERO DE DOCUMENTO")] : null;
                _current_column.Alias = _current_column.Alias + "@" + _col;
                _mapped_columns[_col] = _current_column;
                break;
              case ("PUBLICACIÓN PÁGINA SAT DEFINITIVOS"):
                _sql_fields += "bklf_exclusion_date,bklf_reason_type,bklf_reason_description";
                // The reason type (-1) and the description 'SAT' are literals. There is no
                // trailing comma because the origin is appended after them with its own separator.
                _sql_params += "@bklf_exclusion_date,-1,'SAT'";
                _current_column = ColumnMatches.ContainsKey(("FECHA DE EXCLUSIÓN")) ? ColumnMatches[("FECHA DE EXCLUSIÓN")] : null;
                _current_column.Alias = _current_column.Alias + "@" + _col;
                _mapped_columns[_col] = _current_column;
                break;
            }
          }
          break;

        default:
          break;
      }

      // Add Suffix type
      if (Type.HasValue)
      {
        // Type is written into VALUES as a literal number, not a parameter; for example, Type=3
        // adds ",3" to the params.
        _sql_fields += (_sql_fields.IsNullOrWhiteSpace() ? "" : ",") + "BLKF_ID_TYPE";
        _sql_params += (_sql_params.IsNullOrWhiteSpace() ? "" : ",") + Type;
      }

      // The origin value comes from parsing _file_type as an ENUM_BLACKLIST_ORIGIN member name,
      // e.g. "Excel" becomes (int)ENUM_BLACKLIST_ORIGIN.Excel. A _file_type that names no member
      // makes Enum.Parse throw.
      _sql_fields += (_sql_fields.IsNullOrWhiteSpace() ? "" : ",") + "BKLF_ORIGIN";
      _sql_params += (_sql_params.IsNullOrWhiteSpace() ? "" : ",") + (int)Enum.Parse(typeof(ENUM_BLACKLIST_ORIGIN), _file_type);

      // SAT Only insert (always)
      if (!_file_type.Equals("SAT"))
      {
        // Without an action column the sheet replaces the existing rows; with one, each row is
        // added or removed on its own.
        if (!_action_included)
        {
          this.ImportRowsNoAction(_range, _mapped_columns, _sql_fields, _sql_params, Type);
        }
        else
        {
          this.ImportRowsByAction(_range, _mapped_columns, _sql_fields, _sql_params, _sql_where, Type);
        }
      }
      else
      {
        this.ImportRowsSAT(_range, _mapped_columns, _sql_fields, _sql_params, Type);
      }

      return true;
    }

    /// <summary>
    /// Deletes every row of this Origin (or with no origin) and of the given Type, then inserts
    /// each data row through one reused parameterized command, all inside a single transaction.
    /// </summary>
    private void ImportRowsNoAction(IRange Range, ColumnDefinition[] MappedColumns, string SqlFields, string SqlParams, int? Type = null)
    {
      var _col_count = Range.ColumnCount;
      var _row_count = Range.RowCount;
      var _timer_start = DateTime.Now;
      // Counts exclude the header row; a region of 11 rows reports 10.
      var _event_args = new ImportEventArgs { RowCount = Range.RowCount - 1, PendingRows = Range.RowCount - 1, ProcessedErrors = 0, ProcessedOk = 0, ErrorsList = new List<SqlException>() };
      var _error_message = "";

      var _sql_query_insert = "INSERT INTO {0}({1})VALUES({2});";
      _sql_query_insert = string.Format(_sql_query_insert, TableName, SqlFields, SqlParams);

      var _sql_query_delete = "DELETE FROM {0} WHERE {1} ";
      // With Type=2 this gives "DELETE FROM T WHERE ISNULL(BLKF_ID_TYPE, 0) = 2 AND ( BKLF_ORIGIN=
      // n OR BKLF_ORIGIN IS NULL);", where a null type counts as 0. With no Type, the filter is
      // only "1=1" plus the origin condition.
      _sql_query_delete = string.Format(_sql_query_delete, this.TableName, (!(Type.HasValue) ? " 1=1 " : " ISNULL(BLKF_ID_TYPE, 0) = " + Type));
      _sql_query_delete = _sql_query_delete + " AND ( BKLF_ORIGIN= " + (int)this.Origin + " OR BKLF_ORIGIN IS NULL);";

      ColumnDefinition _current_column_def;
      object _current_value = null;
      object _current_cell_value = null;

      var _skip = false;
      var _rollback = false;

      using (DB_TRX _trx = new DB_TRX())
      {
        // First event, reporting zero progress before any database work.
        if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

        using (var _sql_cmd_del = new SqlCommand(_sql_query_delete, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
        {
          // The delete runs inside the transaction, so a rollback at the end also restores the
          // deleted rows.
          _sql_cmd_del.ExecuteNonQuery();
        }
        using (var _sql_cmd_ins = new SqlCommand(_sql_query_insert, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
        {
          // parameters init
          foreach (var _cd in MappedColumns.Where(_cd => _cd != null))
          {
            _sql_cmd_ins.Parameters.Add(new SqlParameter(_cd.ColumnName, _cd.ColumnType));
          }

          // Process rows
          for (var _current_row = 1; _current_row < _row_count; _current_row++)
          {
            _event_args.PendingRows--;

            for (var _current_col = 0; _current_col < _col_count; _current_col++)
            {
              if (MappedColumns[_current_col] != null)
              {
                try
                {
                  _current_cell_value = Range[_current_row, _current_col].Value;
                  _current_column_def = MappedColumns[_current_col];
                  // An empty cell takes the column's DefaultValue when one is defined; otherwise
                  // null goes to conversion.
                  if (_current_cell_value == null && _current_column_def.DefaultValue != null)
                  {
                    _current_cell_value = _current_column_def.DefaultValue;
                  }

                  _current_value = GetValueFromCell(_current_column_def, _current_cell_value);

                  // Text values are stored upper-cased.
                  if (_current_value != null && _current_column_def.ColumnType == SqlDbType.NVarChar)
                  {
                    _current_value = _current_value.ToString().ToUpperInvariant();
                  }

                  // A validation message records the error and marks the whole import for
                  // rollback. The continue moves on to the next column, and from then on no row is
                  // inserted, because _rollback is never cleared during this call.
                  _error_message = IsValid(_current_column_def, _current_value);
                  if (!string.IsNullOrEmpty(_error_message))
                  {
                    _rollback = true;
                    _skip = true;
                    CancelImport(_event_args, _error_message, _current_row);
                    continue;
                  }
                  // Parameters keep their values between rows, and every mapped column is
                  // overwritten on each valid row.
                  _sql_cmd_ins.Parameters[MappedColumns[_current_col].ColumnName].Value = _current_value;

                }
                catch (Exception ex)
                {
                  _rollback = true;
                  _skip = true;

                  CancelImport(_event_args, ex.Message, _current_row);
                }
              }
            }
            // Current row to import
            if (!_rollback)
            {
              try
              {
                _sql_cmd_ins.ExecuteNonQuery();
                ++_event_args.ProcessedOk;
              }
              catch (SqlException sql_ex)
              {
                _rollback = true;
                _skip = true;

                CancelImport(_event_args, sql_ex.Message, _current_row);
              }
              catch (Exception ex)
              {
                _rollback = true;
                _skip = true;

                CancelImport(_event_args, ex.Message, _current_row);
              }
            }

            // _skip marks the current row as failed; it is counted here and cleared at the end of
            // the row.
            if (_skip) ++_event_args.ProcessedErrors;

            _event_args.Elapsed = DateTime.Now - _timer_start;

            // Each row appends the ImportEventArgs text to the log and raises the progress event.
            if (!string.IsNullOrEmpty(this.FileOut))
            {
              WriteLog(_event_args.ToString());
            }

            if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

            _skip = false;
          }
        }

        // All or nothing: a single recorded error discards the delete and every insert.
        if (_rollback)
        {
          _trx.Rollback();
        }
        else
        {
          _trx.Commit();
        }

        // Final event after the commit or rollback, with the same counters as the last row.
        if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

      }
    }

    /// <summary>
    /// Reads the action letter of each row from the last sheet column. "A" inserts the row unless a
    /// row matching the required columns already exists; "B" deletes the rows matching those
    /// columns. When IsBarredListWithoutReception is set, an add or removal also blocks or unblocks
    /// matching accounts.
    /// </summary>
    private void ImportRowsByAction(IRange Range, ColumnDefinition[] MappedColumns, string SqlFields, string SqlParams, string SqlWhere, int? Type = null)
    {
      var _col_count = Range.ColumnCount;
      var _row_count = Range.RowCount;

      var _event_args = new ImportEventArgs { RowCount = Range.RowCount - 1, PendingRows = Range.RowCount - 1, ProcessedErrors = 0, ProcessedOk = 0 };
      var _timer_start = DateTime.Now;
      var _action = "";
      var _error_message = "";

      var _skip = false;
      var _rollback = false;

      Object _action_value = null;
      Object _current_value = null;
      Object _current_cell_value = null;

      // Sql strings
      SqlWhere = string.IsNullOrEmpty(SqlWhere) ? " 1=1 " : SqlWhere;

      var _sql_query_delete = "DELETE FROM {0} WHERE {1}";
      // For SqlWhere "a= @a" and no Type this gives "DELETE FROM T WHERE a= @a AND 1=1  AND (
      // BKLF_ORIGIN= n OR BKLF_ORIGIN IS NULL);".
      _sql_query_delete = string.Format(_sql_query_delete, TableName, (!(Type.HasValue) ? SqlWhere + " AND 1=1 " : (SqlWhere + " AND ISNULL(BLKF_ID_TYPE, 0) = " + Type)));
      _sql_query_delete = _sql_query_delete + " AND ( BKLF_ORIGIN= " + (int)this.Origin + " OR BKLF_ORIGIN IS NULL);";


      // Uses the same filter as the delete, so an add is refused exactly when a removal with the
      // same values would match.
      var _sql_query_exists = "SELECT COUNT(*) FROM {0} WHERE {1}";
      _sql_query_exists = string.Format(_sql_query_exists, TableName, (!(Type.HasValue) ? SqlWhere + " AND 1=1 " : (SqlWhere + " AND ISNULL(BLKF_ID_TYPE, 0) = " + Type)));
      _sql_query_exists = _sql_query_exists + " AND ( BKLF_ORIGIN= " + (int)this.Origin + " OR BKLF_ORIGIN IS NULL);";

      var _sql_query_insert = "INSERT INTO {0}({1})VALUES({2});";
      _sql_query_insert = string.Format(_sql_query_insert, TableName, SqlFields, SqlParams);

      // Commands are created on the first row that needs them and then reused. The delete and
      // exists commands get parameters only for required columns, and the insert command gets
      // parameters for all mapped columns.
      SqlCommand _sql_cmd_del = null;
      SqlCommand _sql_cmd_exists = null;
      SqlCommand _sql_cmd_ins = null;
      Warning _warning;
      ColumnDefinition _current_column_def;

      // Vars to blockunblock person
      String _block_reason = String.Empty;
      Int32 _document_type = 0;
      string _document_number = String.Empty;
      string _reason_description = String.Empty;
      DateTime? _exclusion_date = null;

      string _name = String.Empty;
      string _lastname = String.Empty;

      // Starts as the current time and is replaced when the exclusion-date column is read.
      // Together with _exclusion_duration it decides whether an added row still blocks its
      // account.
      DateTime _current_date = WGDB.Now;
      int _exclusion_duration = 0;

      string _reason_type = string.Empty;

      using (DB_TRX _trx = new DB_TRX())
      {
        if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

        for (var _current_row = 1; _current_row < _row_count; _current_row++)
        {
          _event_args.PendingRows--;
          // Stops before the last column because that column holds the action letter, not data.
          for (var _current_col = 0; _current_col < _col_count - 1; _current_col++)
          {
            // The action is read once per row, while the loop is at column 0. An empty or unknown
            // letter records an error and marks rollback. The continue skips only column 0: the
            // remaining columns are still converted, but no database work follows.
            if (_current_col == 0)
            {
              _action_value = Range[_current_row, _col_count - 1].Value;
              _action = _action_value == null ? "" : _action_value.ToString().Trim().ToUpper();
              if (_action.CompareTo("A") != 0 && _action.CompareTo("B") != 0)
              {
                _event_args.Elapsed = DateTime.Now - _timer_start;
                _rollback = true;
                _skip = true;

                CancelImport(_event_args, Resource.String("STR_FRM_BLACKLIST_IMPORT_NO_ACTION_DEFINED"), _current_row);
                continue;
              }
            }
            if (MappedColumns[_current_col] != null)
            {
              _current_column_def = MappedColumns[_current_col];
              // For a removal only required columns are read, because only they feed the delete's
              // WHERE clause and its parameters.
              if (_current_column_def != null && (_action.CompareTo("B") != 0 || _current_column_def.Required))
              {

                try
                {
                  _current_cell_value = Range[_current_row, _current_col].Value;
                  if (_current_cell_value == null && _current_column_def.DefaultValue != null)
                  {
                    _current_cell_value = _current_column_def.DefaultValue;
                  }
                  // An empty birth date becomes "" without conversion. The insert later turns it
                  // into DBNull, and the block data turns it into a null date.
                  if (_current_column_def.ColumnName == "blkf_birth_date" && _current_cell_value == null)
                  {
                    _current_value = "";
                  }
                  else
                  {
                    _current_value = GetValueFromCell(_current_column_def, _current_cell_value);
                  }

                  if (_current_value != null && _current_column_def.ColumnType == SqlDbType.NVarChar)
                  {
                    _current_value = _current_value.ToString().ToUpperInvariant();
                  }

                  // Especial validation column NAME and LASTNAME are not required in BARRED_LIST table (MSSQL) but 
                  if (_current_column_def.ColumnName == "blkf_name" || _current_column_def.ColumnName == "blkf_lastname_1" || _current_column_def.ColumnName == "blkf_lastname_2")
                  {
                    _error_message = "";
                  }
                  else
                  {
                    _error_message = IsValid(_current_column_def, _current_value);
                  }

                  if (!string.IsNullOrEmpty(_error_message))
                  {
                    _rollback = true;
                    _skip = true;
                    CancelImport(_event_args, _error_message, _current_row);
                    continue;
                  }

                }
                catch (Exception ex)
                {
                  _rollback = true;
                  _skip = true;
                  CancelImport(_event_args, ex.Message, _current_row);
                  continue;
                }

                // Save variable to blockunlock person
                // Only when we need to blocked/unblocked the person
                if (WELVOLIA.CommonA.Misc.IsBarredListWithoutReception())
                {
                  if (_current_column_def.ColumnName.ToUpper() == COLUMN_NAME)
                  {
                    // The casts need GetValueFromCell to return the matching CLR type for the
                    // column's ColumnType, e.g. a string for name columns, Int32 for document type
                    // and DateTime for the exclusion date.
                    _name = (string)_current_value;
                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_LAST_NAME)
                  {
                    _lastname = (string)_current_value;
                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_BIRTH_DATE)
                  {
                    if (_current_value != null && _current_value.ToString() != string.Empty)
                    {
                      // The birth-date value is stored in _exclusion_date, which is later passed
                      // as the BirthDate argument of BlockUnnlockAccount.
                      _exclusion_date = (DateTime)_current_value;
                    }
                    else
                    {
                      _exclusion_date = null;
                    }

                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_DOCUMENT_TYPE)
                  {
                    _document_type = (Int32)_current_value;
                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_DOCUMENT_NUMBER)
                  {
                    _document_number = (string)_current_value;
                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_REASON_DESCRIPTION)
                  {
                    _reason_description = (string)_current_value;
                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_EXCLUSION_DATE)
                  {
                    _current_date = (DateTime)_current_value;
                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_EXCLUSION_DURATION)
                  {
                    _exclusion_duration = (Int32)_current_value;
                  }
                  else if (_current_column_def.ColumnName.ToUpper() == COLUMN_REASON_TYPE)
                  {
                    _reason_type = _current_value.ToString();
                  }
                }

                if (!_rollback)
                {

                  if (_action.CompareTo("B") == 0)
                  {
                    if (_sql_cmd_del == null)
                    {
                      _sql_cmd_del = new SqlCommand(_sql_query_delete, _trx.SqlTransaction.Connection, _trx.SqlTransaction);
                      // parameters init
                      foreach (var _cd in MappedColumns.Where(_cd => _cd != null && _cd.Required))
                      {
                        _sql_cmd_del.Parameters.Add(new SqlParameter(_cd.ColumnName, _cd.ColumnType));
                      }
                    }


                    // Custom value 
                    if (MappedColumns[_current_col].ColumnName == "bklf_reason_description")
                    {
                      // The removal matches the reason text anywhere in the description; for
                      // example, "FRAUD" becomes "%FRAUD%".
                      _current_value = "%" + _current_value + "%";
                    }
                    // For "B", the column filter above lets only required columns reach this
                    // point, and those are exactly the parameters the delete command was given.
                    _sql_cmd_del.Parameters[MappedColumns[_current_col].ColumnName].Value = _current_value;
                  }

                  if (_action.CompareTo("A") == 0)
                  {
                    if (_sql_cmd_exists == null)
                    {
                      _sql_cmd_exists = new SqlCommand(_sql_query_exists, _trx.SqlTransaction.Connection, _trx.SqlTransaction);
                      // parameters init
                      foreach (var _cd in MappedColumns.Where(_cd => _cd != null && _cd.Required))
                      {
                        _sql_cmd_exists.Parameters.Add(new SqlParameter(_cd.ColumnName, _cd.ColumnType));
                      }
                    }
                    if (_sql_cmd_ins == null)
                    {
                      _sql_cmd_ins = new SqlCommand(_sql_query_insert, _trx.SqlTransaction.Connection, _trx.SqlTransaction);
                      // parameters init
                      foreach (var _cd in MappedColumns.Where(_cd => _cd != null))
                      {
                        _sql_cmd_ins.Parameters.Add(new SqlParameter(_cd.ColumnName, _cd.ColumnType));
                      }
                    }

                    // The "" set for an empty birth date is stored as NULL.
                    if (_current_column_def.ColumnName.ToUpper() == COLUMN_BIRTH_DATE && _current_value.ToString() == string.Empty)
                    {
                      _sql_cmd_ins.Parameters[MappedColumns[_current_col].ColumnName].Value = DBNull.Value;
                    }
                    else
                    {
                      _sql_cmd_ins.Parameters[MappedColumns[_current_col].ColumnName].Value = (object)_current_value;
                    }
                    // Required columns also bind the existence check, so it looks for the same key
                    // values that the insert is about to write.
                    if (_current_column_def.Required)
                    {
                      _sql_cmd_exists.Parameters[MappedColumns[_current_col].ColumnName].Value = (object)_current_value;
                    }
                  }
                }
              }
            }
          }

          // Current row to import
          if (!_rollback)
          {
            try
            {

              if (_action.CompareTo("B") == 0)
              {
                // Deleting nothing produces a warning, not an error: the row is not counted as OK
                // and the transaction can still commit.
                if (_sql_cmd_del.ExecuteNonQuery() == 0)
                {
                  _warning = new Warning();
                  _warning.RowNumber = _current_row + 1;
                  _warning.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_DELETED_NOTEXISTS");
                  _event_args.WarningList.Add(_warning);
                }
                else
                {
                  //  Unlock person
                  if (WELVOLIA.CommonA.Misc.IsBarredListWithoutReception())
                  {
                    // The block reason is the description when there is one, otherwise the
                    // upper-cased text for the reason type, otherwise a generic resource string.
                    _block_reason = String.IsNullOrEmpty(_reason_description) ? BlacklistExport.GetBlockReasonType(_reason_type).ToUpper() : _reason_description;
                    _block_reason = String.IsNullOrEmpty(_block_reason) ? Resource.String("STR_FRM_ACCOUNT_USER_EDIT_TAB_BLACKLIST") : _block_reason;
                    // A failed unblock adds a warning. The continue then jumps to the next row, so
                    // this row is neither counted as OK nor logged, and no progress event is
                    // raised for it.
                    if (!BlockUnnlockAccount(_document_type, _document_number, _block_reason, false, _name, _lastname, _exclusion_date, _trx.SqlTransaction))
                    {
                      _warning = new Warning();
                      _warning.RowNumber = _current_row + 1;
                      _warning.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_DELETED_NOTEXISTS");
                      _event_args.WarningList.Add(_warning);
                      continue;
                    }
                  }

                  ++_event_args.ProcessedOk;
                }
              }
              else if (_action.CompareTo("A") == 0)
              {
                // Check if exists
                if (((Int32)_sql_cmd_exists.ExecuteScalar()) > 0)
                {
                  _warning = new Warning();
                  _warning.RowNumber = _current_row + 1;
                  _warning.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_ADDED_EXISTS");
                  _event_args.WarningList.Add(_warning);
                  ++_event_args.ProcessedWarnings;
                }
                else
                {
                  // Appending SELECT SCOPE_IDENTITY() makes ExecuteScalar return the new identity
                  // value. A null result is treated as -1, which leads to the "not added" warning.
                  _sql_cmd_ins.CommandText = _sql_cmd_ins.CommandText + Environment.NewLine + "SELECT SCOPE_IDENTITY()";
                  Object _insert_ok = _sql_cmd_ins.ExecuteScalar();

                  if (_insert_ok == null)
                  {
                    _insert_ok = -1;
                  }

                  if (Convert.ToInt64(_insert_ok) <= 0)
                  {
                    _warning = new Warning();
                    _warning.RowNumber = _current_row + 1;
                    _warning.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_ADDED");
                    _event_args.WarningList.Add(_warning);
                  }
                  else
                  {
                    // Block person
                    // Only when we need to blocked/unblocked the person
                    if (WELVOLIA.CommonA.Misc.IsBarredListWithoutReception() && _current_date.AddDays(_exclusion_duration) > WGDB.Now) 
                    {
                      _block_reason = String.IsNullOrEmpty(_reason_description) ? BlacklistExport.GetBlockReasonType(_reason_type).ToUpper() : _reason_description;
                      _block_reason = String.IsNullOrEmpty(_block_reason) ? Resource.String("STR_FRM_ACCOUNT_USER_EDIT_TAB_BLACKLIST") : _block_reason;
                      BlockUnnlockAccount(_document_type, _document_number, _block_reason, true, _name, _lastname, _exclusion_date, _trx.SqlTransaction);
                    }

                    ++_event_args.ProcessedOk;
                  }
                }
              }
            }
            catch (SqlException sql_ex)
            {
              _rollback = true;
              _skip = true;
              CancelImport(_event_args, sql_ex.Message, _current_row);
            }
            catch (Exception ex)
            {
              _rollback = true;
              _skip = true;
              CancelImport(_event_args, ex.Message, _current_row);
            }
          }

          if (_skip) ++_event_args.ProcessedErrors;

          _event_args.Elapsed = DateTime.Now - _timer_start;

          if (!string.IsNullOrEmpty(this.FileOut))
          {
            WriteLog(_event_args.ToString());
          }

          if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

          _skip = false;
        }

        // Warnings do not prevent the commit; only errors recorded through CancelImport do.
        if (_rollback)
        {
          _trx.Rollback();
        }
        else
        {
          _trx.Commit();
        }

        if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

      }
    }

    /// <summary>
    /// Replaces the SAT-origin rows of the given Type with the data rows, which start at row index
    /// 3. It reads only sheet columns 1, 2 and 12, so the layout must put the four-slot name header
    /// at column 2 and the other mapped headers at columns 1 and 12.
    /// </summary>
    private void ImportRowsSAT(IRange Range, ColumnDefinition[] MappedColumns, string SqlFields, string SqlParams, int? Type = null)
    {
      var _col_count = Range.ColumnCount;
      var _row_count = Range.RowCount;
      var _timer_start = DateTime.Now;
      var _event_args = new ImportEventArgs { RowCount = Range.RowCount - 1, PendingRows = Range.RowCount - 1, ProcessedErrors = 0, ProcessedOk = 0, ErrorsList = new List<SqlException>() };
      var _last_name = "";
      var _error_message = "";

      var _sql_query_insert = "INSERT INTO {0}({1})VALUES({2});";
      _sql_query_insert = string.Format(_sql_query_insert, TableName, SqlFields, SqlParams);

      var _sql_query_delete = "DELETE FROM {0} WHERE {1} ";
      _sql_query_delete = string.Format(_sql_query_delete, this.TableName, (!(Type.HasValue) ? " 1=1 " : " ISNULL(BLKF_ID_TYPE, 0) = " + Type));
      // Filters on the SAT origin constant rather than on Origin.
      _sql_query_delete = _sql_query_delete + " AND ( BKLF_ORIGIN= " + (int)ENUM_BLACKLIST_ORIGIN.SAT + " OR BKLF_ORIGIN IS NULL);";


      ColumnDefinition _current_column_def;
      object _current_value = null;
      object _current_cell_value = null;

      var _skip = false;
      var _rollback = false;
      // _rollback covers only the current row and is cleared after it, while _rollback_file
      // remembers whether any row failed.
      var _rollback_file = false;


      using (DB_TRX _trx = new DB_TRX())
      {
        if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

        // Delete previous records
        using (var _sql_cmd_del = new SqlCommand(_sql_query_delete, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
        {
          _sql_cmd_del.ExecuteNonQuery();
        }

        using (var _sql_cmd_ins = new SqlCommand(_sql_query_insert, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
        {
          // parameters init
          foreach (var _cd in MappedColumns.Where(_cd => _cd != null))
          {
            _sql_cmd_ins.Parameters.Add(new SqlParameter(_cd.ColumnName, _cd.ColumnType));
          }

          // Process rows

          for (var _current_row = 3; _current_row < _row_count; _current_row++)
          {
            _event_args.PendingRows--;
            // The name text is cleared for each row.
            _last_name = string.Empty;
            for (var _current_col = 0; _current_col < _col_count; _current_col++)
            {
              // Any column other than 1, 2 and 12 is passed over.
              switch (_current_col)
              {
                case 1:
                case 12:
                  _current_cell_value = Range[_current_row, _current_col].Value;
                  // A column-1 value of 12 characters or fewer marks the row as skipped: a
                  // 12-character value is skipped and a 13-character one is kept. The cell is
                  // still converted, then the check after the switch stops the row. A skipped row
                  // is neither inserted nor counted as an error.
                  if (_current_col == 1 && _current_cell_value.ToString().Length <= 12)
                  {
                    _skip = true;
                  }
                  else
                  {
                    _skip = false;
                  }
                  try
                  {
                    _current_column_def = MappedColumns[_current_col];

                    if (_current_cell_value == null && _current_column_def.DefaultValue != null)
                    {
                      _current_cell_value = _current_column_def.DefaultValue;
                    }

                    _current_value = GetValueFromCell(_current_column_def, _current_cell_value);

                    if (_current_value != null && _current_column_def.ColumnType == SqlDbType.NVarChar)
                    {
                      _current_value = _current_value.ToString().ToUpperInvariant();
                    }

                    _error_message = IsValid(_current_column_def, _current_value);
                    if (!string.IsNullOrEmpty(_error_message))
                    {
                      _rollback = true;
                      _skip = true;
                      CancelImport(_event_args, _error_message, _current_row);
                      continue;
                    }

                    _sql_cmd_ins.Parameters[MappedColumns[_current_col].ColumnName].Value = _current_value;
                  }
                  catch (Exception ex)
                  {
                    _rollback = true;
                    _skip = true;

                    CancelImport(_event_args, ex.Message, _current_row);
                    continue;
                  }
                  break;

                case 2:

                  _current_cell_value = Range[_current_row, _current_col].Value;
                  var _n = 0;

                  try
                  {
                    _last_name = _current_cell_value.ToString();

                    // All four name parameters are first set to NULL, so a name with fewer words
                    // leaves the remaining slots NULL.
                    for (var _k = 0; _k < 4; _k++)
                    {
                      _sql_cmd_ins.Parameters[MappedColumns[_current_col + _k].ColumnName].Value = DBNull.Value;
                    }
                    // Words go into consecutive slots. For example, "PEREZ LOPEZ JUAN" fills slots
                    // 2, 3 and 4 with PEREZ, LOPEZ and JUAN, and slot 5 stays NULL. Validation
                    // runs on the whole upper-cased cell text, so a MaxLength check applies to the
                    // full name, while each slot receives only its own word.
                    for (_n = 0; _n <= _last_name.Split(' ').Length - 1; _n++)
                    {

                      _current_column_def = MappedColumns[_current_col + _n];

                      if (_current_cell_value == null && _current_column_def.DefaultValue != null)
                      {
                        _current_cell_value = _current_column_def.DefaultValue;
                      }

                      _current_value = GetValueFromCell(_current_column_def, _current_cell_value);

                      if (_current_value != null && _current_column_def.ColumnType == SqlDbType.NVarChar)
                      {
                        _current_value = _current_value.ToString().ToUpperInvariant();
                      }

                      _error_message = IsValid(_current_column_def, _current_value);
                      if (!string.IsNullOrEmpty(_error_message))
                      {
                        _rollback = true;
                        _skip = true;
                        CancelImport(_event_args, _error_message, _current_row);
                        continue;
                      }

                      _sql_cmd_ins.Parameters[MappedColumns[_current_col + _n].ColumnName].Value = _current_value.ToString().Split(' ')[_n];
                    }
                  }
                  catch (Exception ex)
                  {
                    _rollback = true;
                    _skip = true;

                    CancelImport(_event_args, ex.Message, _current_row);
                    continue;
                  }
                  break;

                default:
                  continue;
              }

              // A row marked as skipped stops reading further columns.
              if (_skip) break;
            }

            // Current row to import
            if (!_skip)
            {
              try
              {
                _sql_cmd_ins.ExecuteNonQuery();
                ++_event_args.ProcessedOk;
              }
              catch (SqlException sql_ex)
              {
                _rollback = true;
                _skip = true;

                CancelImport(_event_args, sql_ex.Message, _current_row);
              }
              catch (Exception ex)
              {
                _rollback = true;
                _skip = true;

                CancelImport(_event_args, ex.Message, _current_row);
              }
            }

            // Only rows with a recorded error are counted here; rows skipped for a short column-1
            // value are not.
            if (_rollback) ++_event_args.ProcessedErrors;
            // Any failed row rolls back the whole file.
            _rollback_file = _rollback_file || _rollback;

            _event_args.Elapsed = DateTime.Now - _timer_start;

            if (!string.IsNullOrEmpty(this.FileOut))
            {
              WriteLog(_event_args.ToString());
            }

            if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);

            _rollback = false;
          }
        }

        if (_rollback_file)
        {
          _trx.Rollback();
        }
        else
        {
          _trx.Commit();
        }

        if (OnRowUpdated != null) OnRowUpdated.Invoke(this, _event_args);
      }
    }

    /// <summary>
    /// Stores a 1-based row number, so sheet row index 1, the first data row under the header, is
    /// reported as row 2. ProcessedOk is set to 0 because a recorded error leads to a rollback at
    /// the end of the import.
    /// </summary>
    private void CancelImport(ImportEventArgs ImportEventArgs, string MessageError, int RowNumber)
    {
      var _error_detail = new ErrorDetail
                          {
                            RowNumber = RowNumber + 1,
                            DescriptionError = MessageError
                          };
      ImportEventArgs.ErrorsDetails.Add(_error_detail);
      ImportEventArgs.ProcessedOk = 0;
    }

    /// <summary>
    /// Returns "" when the value passes and a localized message naming the upper-cased Alias
    /// otherwise. Value must not be null, since ToString is called on it first; text columns
    /// convert empty cells to "", so they reach the required check. A MaxLength of 0 or less turns
    /// off the length check; with a MaxLength of 20, a 25-character value fails.
    /// </summary>
    private string IsValid(ColumnDefinition ColumnDefinition, Object Value)
    {
      if (string.IsNullOrEmpty(Value.ToString()) && ColumnDefinition.Required)
      {
        return string.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIELD_REQUIRED"), ColumnDefinition.Alias.ToUpper());
      }

      if (ColumnDefinition.MaxLength > 0 && Value != null && Value.ToString().Length > ColumnDefinition.MaxLength)
      {
        return string.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIELD_TOO_LONG"), ColumnDefinition.Alias.ToUpper());
      }

      return "";
    }

    /// <summary>
    /// Get value
    /// </summary>
    private static Object GetValueFromCell(ColumnDefinition CurrentColumn, Object CellValue)
    {
      object _value;
      try
      {
        if (CurrentColumn.EnumTranslation != null)
        {
          _value = CurrentColumn.EnumTranslation(CellValue.ToString());
        }
        else
        {
          switch (CurrentColumn.ColumnType)
          {
            case SqlDbType.Char:
            case SqlDbType.NChar:
            case SqlDbType.NText:
            case SqlDbType.NVarChar:
            case SqlDbType.Text:
            case SqlDbType.VarChar:
              _value = CellValue != null ? CellValue : "";
              break;

            case SqlDbType.Int:
            case SqlDbType.SmallInt:
            case SqlDbType.TinyInt:
              _value = int.Parse(CellValue.ToString());
              break;

            case SqlDbType.BigInt:
              _value = long.Parse(CellValue.ToString());
              break;
            case SqlDbType.DateTime:
            case SqlDbType.DateTime2:
            case SqlDbType.DateTimeOffset:
              if (CellValue is Double)
                _value = DateTime.FromOADate((double)(CellValue));
              else
                _value = DateTime.Parse((string) CellValue);
              break;

            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      }
      catch (Exception ex)
      {

        throw new Exception(string.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_INVALID_FIELD"), CurrentColumn.Alias.ToUpper(), ex.Message));
      }
      return _value;
    }

    /// <summary>
    /// Block ot unblock account if it's register in the system.
    /// </summary>
    private Boolean BlockUnnlockAccount(Int32 DocumentType, String DocumentNumber, String Reason, bool Block, string Name, string LastName, DateTime? BirthDate, SqlTransaction Trx)
    {
      try
      {
        DataTable _account_dt;
        CardData _card_data = new CardData();
        CashierSessionInfo _cashier_session_info = new CashierSessionInfo();
        MovementType _movement_type;
        bool _search;

        _account_dt = new DataTable();
        _search = CardData.GetCustomerIDsFromDocument(DocumentType, DocumentNumber, out _account_dt);
        if (!_search)
        {
          // Search person not exist document register in barred list
          _search = CardData.GetAccountIDsFromPersonalData(Name, LastName, BirthDate, out _account_dt);
        }

        // The person isn't in the system 
        if (!_search)
        {
          return false;
        }

        foreach (DataRow _dr in _account_dt.Rows)
        {
          // Get the person information
          if (!CardData.DB_CardGetPersonalData((Int64)_dr["AC_ACCOUNT_ID"], _card_data, Trx))
          {
            return false;
          }

          var _block_unblock_account = new AccountBlockUnblock(_card_data, AccountBlockUnblockSource.GUI, Reason, false);

          // _card_data is replaced by the updated data returned here and refilled for the next
          // account on the next loop pass.
          if (!_block_unblock_account.ProceedToBlockUnblockAccount(_cashier_session_info, Block, Trx, out _card_data))
          {
            return false;
          }

          // The movement type follows the account's resulting Blocked state, not the Block
          // argument.
          _movement_type = _card_data.Blocked ? MovementType.AccountBlocked : MovementType.AccountUnblocked;
          var _amm_movements = new AccountMovementsTable(_cashier_session_info);
          _amm_movements.Add(0, _card_data.AccountId, _movement_type, _card_data.CurrentBalance, 0, 0, _card_data.CurrentBalance, _card_data.BlockDescription);
          if (!_amm_movements.Save(Trx))
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        // The exception is logged and not rethrown, so callers see only a false return.
        Log.Exception(ex);
      }


      return false;

    }

    #endregion
  }
}
