//-------------------------------------------------------------------
// MODULE NAME:   ImportFromExcel.cs
//
// DESCRIPTION:   Import General Excel to DataBase
//-------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using WELVOLIA.Common.Entrances.Enums;
using System.Data.SqlClient;
using SpreadsheetGear;

using EnumTranslations = System.Func<string, int?>;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Abstract base that loads the first worksheet of a workbook into the table named by TableName
  /// inside one database transaction. Subclasses supply TableName, Origin and ColumnMatches. Import
  /// maps header texts to ColumnDefinitions and builds the INSERT field and value lists plus a
  /// WHERE clause over the required columns, then passes them to one of three row importers. Each
  /// importer raises OnRowUpdated before the rows, after every row and after the commit or
  /// rollback, and appends the progress text to FileOut when it is set.
  /// </summary>
  public abstract class ImportFromExcel
  {
    #region Constructors

    /// <summary>
    /// Chains to the parameterless constructor first, so the FileOut given here is the value that
    /// stays, and the importers then append one progress line per row to that file.
    /// </summary>
    protected ImportFromExcel(String LogFile): this()
    {
      this.FileOut = LogFile;
    }

    /// <summary>
    /// With FileOut null, the importers skip WriteLog entirely.
    /// </summary>
    protected ImportFromExcel()
    {
      this.FileOut = null;
    }

    #endregion

    #region Attributes

    //BLFK-35735
    private string COLUMN_NAME = "BLKF_NAME";
    /// <summary>
    /// The row importer compares these names with ColumnName.ToUpper() letter for letter. The match
    /// picks which cell of the row feeds the account block or unblock call, so each value must
    /// equal the upper-cased ColumnName exactly, prefix included.
    /// </summary>
    private string COLUMN_LAST_NAME = "BLKF_LASTNAME_1";
    private string COLUMN_BIRTH_DATE = "BLKF_BIRTH_DATE";
    private string COLUMN_DOCUMENT_TYPE = "BLKF_DOCUMENT_TYPE";
    private string COLUMN_DOCUMENT_NUMBER = "BLKF_DOCUMENT";
    private string COLUMN_REASON_DESCRIPTION = "BLKF_REASON_DESCRIPTION";
    private string COLUMN_REASON_TYPE = "BKLF_REASON_TYPE";
    private string COLUMN_EXCLUSION_DATE = "BKLF_EXCLUSION_DATE";
    private string COLUMN_EXCLUSION_DURATION = "BKLF_EXCLUSION_DURATION";


    #endregion

    #region Delegates



    #endregion

    #region Public Methods

    /// <summary>
    /// Handlers receive the same ImportEventArgs instance that the importer keeps updating, so they
    /// see running totals. They run on the importing thread while the transaction is still open.
    /// </summary>
    public delegate void RowUpdatedEvent(Object Sender, ImportEventArgs E);
    public event RowUpdatedEvent OnRowUpdated;

    /// <summary>
    /// Reads only the first worksheet. _file_type must be an ENUM_BLACKLIST_ORIGIN member name,
    /// because Enum.Parse below throws on any other text; the default is the spreadsheet layout.
    /// </summary>
    public void Import(String FileName = "c:\\Blacklist_Import.xlsx", int? Type = null, String _file_type = "Excel")
    {
      IWorkbook _book;
      IWorksheet _sheet;
      IRange _range;
      ColumnDefinition[] _columns_defintion;
      Boolean _has_action = false;

      // A missing or null file name returns quietly, with no event and no log line.
      if (FileName == null || !File.Exists(FileName))
      {
        return;
      }

      _book = Factory.GetWorkbook(FileName);
      if (_book == null)
      {
        return;
      }
      _sheet = _book.Worksheets[0];

      if (_sheet == null)
      {
        return;
      }
      // CurrentRegion widens the used range to its contiguous block. Row 0 of this block is the
      // header in the spreadsheet layout and row 2 in the SAT layout.
      _range = _sheet.UsedRange.CurrentRegion;
      if (_range == null)
      {
        return;
      }

      int _start_row = 0;
      int i = 0;

      int _main_column = _range.ColumnCount;

      // Holds one slot per range column. A null slot means every importer ignores that column.
      _columns_defintion = new ColumnDefinition[_range.ColumnCount];

      // The field and parameter lists are comma-separated and go straight into the INSERT.
      // strWhere gathers only the required columns and is used by the action importer for its
      // duplicate check and its delete.
      String strSqlFields = "";
      String strSqlParams = "";
      String strWhere = "";
      
      // Any other file type leaves every slot null and both lists empty. Only the type and origin
      // columns appended after the switch are then inserted, provided Enum.Parse accepts the text.
      switch (_file_type)
      {
        case "Excel":
          {
            for (i = 0; i < _main_column; i++)
            {
              // The lookup key is the upper-cased header text, so ColumnMatches keys must be upper
              // case to be found.
              string headerText = _range[_start_row, i].Text.ToUpperInvariant();
              // The action column is left unmapped, and finding it sends the rows to
              // ImportRowsByAction. That method reads the action from the last column of the
              // range, so the action header has to be the rightmost one.
              if (headerText.CompareTo(Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_ACTION")) == 0)
              {
                _has_action = true;
                continue;
              }
              ColumnDefinition match = ColumnMatches.ContainsKey(headerText) ? ColumnMatches[headerText] : null;
              _columns_defintion[i] = match;
              if (match != null)
              {
                // For example, two mapped columns with ColumnName x and y produce "x,y" and
                // "@x,@y". Parameter names match column names, which is how the importers later
                // find each parameter by ColumnName.
                strSqlFields += string.IsNullOrWhiteSpace(strSqlFields) ? match.ColumnName : "," + match.ColumnName;
                strSqlParams += string.IsNullOrWhiteSpace(strSqlParams) ? "@" + match.ColumnName : ",@" + match.ColumnName;
                if (match.Required)
                {
                  // The reason description is compared with LIKE. The action importer wraps its
                  // delete value in % signs, so a remove row matches any stored description that
                  // contains the text.
                  if (match.ColumnName == "bklf_reason_description")
                  {
                    strWhere += string.IsNullOrWhiteSpace(strWhere) ? match.ColumnName + " LIKE" : " AND " + match.ColumnName + " LIKE";
                    strWhere += " @" + match.ColumnName;
                  }
                  else 
                  {
                    // Required columns x and y give "x= @x AND y= @y".
                    strWhere += string.IsNullOrWhiteSpace(strWhere) ? match.ColumnName + "=" : " AND " + match.ColumnName + "=";
                    strWhere += " @" + match.ColumnName;
                  }
                }
              }
            }
          }
          break;
        case "SAT":
          {
            // In the SAT layout, row 2 holds the headers and ImportRowsSAT starts reading data at
            // row 3.
            _start_row = 2;
            _has_action = false;
            strSqlFields = string.Empty;
            for (i = 0; i < _main_column; i++)
            {

              switch (_range[_start_row, i].Text.ToUpperInvariant())
              {
                // One name cell fills four insert fields. Slots i to i+3 receive the two surname
                // and two given-name definitions, and ImportRowsSAT splits the name text by spaces
                // across them in that order. The alias of the first slot gets "@" and the column
                // index appended.
                case "NOMBRE DEL CONTRIBUYENTE":
                  strSqlFields += "blkf_name,blkf_middle_name,blkf_lastname_1,blkf_lastname_2,";
                  strSqlParams += "@blkf_name,@blkf_middle_name,@blkf_lastname_1,@blkf_lastname_2,";
                  ColumnDefinition _cd = ColumnMatches.ContainsKey("APELLIDO 1") ? ColumnMatches["APELLIDO 1"] : null;
                  _cd.Alias = _cd.Alias + "@" + i;
                  _columns_defintion[i] = _cd;
                  _columns_defintion[i + 1] = ColumnMatches.ContainsKey("APELLIDO 2") ? ColumnMatches["APELLIDO 2"] : null;
                  _columns_defintion[i + 2] = ColumnMatches.ContainsKey("NOMBRE") ? ColumnMatches["NOMBRE"] : null;
                  _columns_defintion[i + 3] = ColumnMatches.ContainsKey("SEGUNDO NOMBRE") ? ColumnMatches["SEGUNDO NOMBRE"] : null;
                  break;
                case "RFC":
                  // The document type goes into VALUES as the literal 1. Only the document number
                  // is a parameter read from the sheet.
                  strSqlFields += "blkf_document_type,blkf_document,";
                  strSqlParams += "1,@blkf_document,";

                  _cd = ColumnMatches.ContainsKey("NÚMERO DE DOCUMENTO") ? ColumnMatches["NÚMERO DE DOCUMENTO"] : null;
                  _cd.Alias = _cd.Alias + "@" + i;
                  _columns_defintion[i] = _cd;
                  break;
                case "PUBLICACIÓN PÁGINA SAT DEFINITIVOS":
                  // Reason type and description go in as the literals -1 and 'SAT'; only the
                  // exclusion date is a parameter. The two cases above end their lists with a
                  // comma and this one does not, so the lists are well formed only when this
                  // header comes after the other two.
                  strSqlFields += "bklf_exclusion_date,bklf_reason_type,bklf_reason_description";
                  strSqlParams += "@bklf_exclusion_date,-1,'SAT'";

                  _cd = ColumnMatches.ContainsKey("FECHA DE EXCLUSIÓN") ? ColumnMatches["FECHA DE EXCLUSIÓN"] : null;
                  _cd.Alias = _cd.Alias + "@" + i;
                  _columns_defintion[i] = _cd;
                  break;
                default:
                  break;
              }
            }
          }
          break;
      }

      // Type is written into VALUES as a literal number rather than a parameter.
      if (Type != null)
      {
        strSqlFields += (string.IsNullOrWhiteSpace(strSqlFields) ? "" : ",") + "BLKF_ID_TYPE";
        strSqlParams += (string.IsNullOrWhiteSpace(strSqlParams) ? "" : ",") + Type;
      }
      // The origin is the integer of the ENUM_BLACKLIST_ORIGIN member whose name equals
      // _file_type. For "SAT" it is (int)ENUM_BLACKLIST_ORIGIN.SAT.
      strSqlFields += (string.IsNullOrWhiteSpace(strSqlFields) ? "" : ",") + "BKLF_ORIGIN";
      strSqlParams += (string.IsNullOrWhiteSpace(strSqlParams) ? "" : ",") + (int) Enum.Parse(typeof(ENUM_BLACKLIST_ORIGIN), _file_type);

      if (_file_type != "SAT")
      {
        if (!_has_action)
        {
          this.ImportRowsNoAction(_range, _columns_defintion, strSqlFields, strSqlParams, Type);
        }
        else
        {
          this.ImportRowsByAction(_range, _columns_defintion, strSqlFields, strSqlParams, strWhere, Type);
        }
      }
      else
      {
        this.ImportRowsSAT(_range, _columns_defintion, strSqlFields, strSqlParams, Type);
      }

    } // Import()

    /// <summary>
    /// Works as replace-all. It first deletes every stored row of this Type and this Origin (or
    /// with no origin), then inserts every data row through one reused parameterised command, all
    /// in one transaction. Any invalid cell or failed insert marks a rollback, so either the sheet
    /// replaces the old rows completely or nothing changes.
    /// </summary>
    private void ImportRowsNoAction(IRange Range, ColumnDefinition[] MappedColumns, String SqlFields, String SqlParams, int? Type = null)
    {

      Object _cell;
      Object _cell_value;
      Int32 _column_count;
      Int32 _row_count;

      String _reason = "";
      ImportEventArgs _args;
      DateTime _start;
      
      _column_count = Range.ColumnCount;
      _row_count = Range.RowCount;
      _start = DateTime.Now;

      _args = new ImportEventArgs();
      // Minus one for the header row.
      _args.RowCount = Range.RowCount - 1;
      _args.PendingRows = Range.RowCount - 1;
      _args.ProcessedErrors = 0;
      _args.ProcessedOk = 0;
      _args.ErrorsList = new List<SqlException>();

      //Borrar Tabla
      String cSqlImportInsert = "INSERT INTO {0}({1})VALUES({2});";
      cSqlImportInsert = string.Format(cSqlImportInsert, this.TableName, SqlFields, SqlParams);
      string deleteString = "DELETE FROM {0} WHERE {1} ";
      // With Type null, "1=1" removes every type. Otherwise ISNULL makes Type 0 also remove rows
      // whose type is null; for Type 3 the clause reads " ISNULL(BLKF_ID_TYPE, 0) = 3". The origin
      // here comes from the subclass Origin, while the inserted rows carry the origin parsed from
      // the file type in Import.
      deleteString = string.Format(deleteString, this.TableName, Type == null ? " 1=1 " : " ISNULL(BLKF_ID_TYPE, 0) = " + Type);
      deleteString += " AND ( BKLF_ORIGIN= " + (int)this.Origin + " OR BKLF_ORIGIN IS NULL);";
      //Import Table
      ColumnDefinition _current_column_def = null; // Current Column Definition; if is null ignore column
      _cell = null;
      _cell_value = null;
      bool _error_detected = false;
      bool _is_rollback_needed = false;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        // First event, fired with zero counts before any SQL runs.
        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _args);
        }
        // The delete runs before any insert in the same transaction, so the rows inserted below
        // are never removed by it.
        using (SqlCommand sqlDeleteCmd = new SqlCommand(deleteString, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          sqlDeleteCmd.ExecuteNonQuery();
        }
        using (SqlCommand sqlImportCmd = new SqlCommand(cSqlImportInsert, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          // One parameter per mapped column, named by ColumnName. The cell loop assigns values by
          // that same name.
          foreach (ColumnDefinition _column in MappedColumns)
          {
            if (_column != null)
            {
              sqlImportCmd.Parameters.Add(new SqlParameter(_column.ColumnName, (SqlDbType)_column.ColumnType));
            }
          }


          // Row 0 is the header. Data row r is reported as sheet row r+1 by CancelImport.
          for (int _row = 1; _row < _row_count; _row++) // level 0 -> Header - Don't need
          {
            _args.PendingRows--;

            for (int _cell_count = 0; _cell_count < _column_count; _cell_count++)
            {
              if (MappedColumns[_cell_count] != null)
              {
                try
                {
                  _cell = Range[_row, _cell_count].Value;
                  _current_column_def = MappedColumns[_cell_count];

                  // The default applies only to an empty cell; a cell holding an empty string
                  // keeps it.
                  if (_cell == null && _current_column_def.DefaultValue != null)
                  {
                    _cell = _current_column_def.DefaultValue;
                  }

                  _cell_value = GetValueFromCell(_current_column_def, _cell);
                  // Text values are upper-cased before IsValid, so the length check measures the
                  // upper-cased text.
                  if (_cell_value != null && _current_column_def.ColumnType == SqlDbType.NVarChar)
                  {
                    _cell_value = _cell_value.ToString().ToUpperInvariant();
                  }

                  // An enum translation that returns null makes IsValid throw on Value.ToString().
                  // The catch below then records the exception message as this row's error.
                  _reason = IsValid(_current_column_def, _cell_value);

                  if (!string.IsNullOrEmpty(_reason))
                  {
                    _error_detected = true;
                    _is_rollback_needed = true;
                    CancelImport(_args, _reason, _row);
                    // Skips only this cell. The remaining cells are still validated, so one row
                    // can record several errors.
                    continue;
                  }

                  sqlImportCmd.Parameters[MappedColumns[_cell_count].ColumnName].Value = _cell_value;
                }
                catch (Exception ex)
                {
                  _error_detected = true;
                  _is_rollback_needed = true;
                  CancelImport(_args, ex.Message, _row);
                }
              }
            }// Fin cell

            // After the first failing row no further insert runs. Later rows are still validated,
            // so their errors are still reported.
            if (!_is_rollback_needed)
            {
              try
              {
                sqlImportCmd.ExecuteNonQuery();
                _args.ProcessedOk++;
              }
              catch (SqlException ex)
              {
                _error_detected = true;
                _is_rollback_needed = true;
                CancelImport(_args, ex.Message, _row);
              }
              catch (Exception ex)
              {
                _error_detected = true;
                _is_rollback_needed = true;
                CancelImport(_args, ex.Message, _row);
              }
            }
            // Counts rows with at least one error, not individual cells.
            if (_error_detected)
            {
              _args.ProcessedErrors++;
            }

            _args.Elapsed = DateTime.Now - _start;

            if (!string.IsNullOrEmpty(this.FileOut))
            {
              this.WriteLog(_args.ToString());
            }

            if (OnRowUpdated != null)
            {
              OnRowUpdated(this, _args);
            }

            // The per-row error flag is reset here, but the rollback flag stays set for the rest
            // of the import.
            _error_detected = false;

          } // Fin rows
        }

        // The commit happens only when no row failed.
        if (_is_rollback_needed) { _db_trx.Rollback(); } else { _db_trx.Commit(); }

        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _args);
        }
      }
    }

    /// <summary>
    /// The last column of each row holds an action. "A" adds the row unless a COUNT over the
    /// required columns finds a match; "B" deletes the stored rows that match the required columns.
    /// Check, insert and delete commands are built on first use and reused for later rows. When
    /// Misc.IsBarredListWithoutReception() is true, the row's values are also collected to block or
    /// unblock the matching accounts. One transaction covers all rows and is rolled back if any row
    /// fails.
    /// </summary>
    private void ImportRowsByAction(IRange Range, ColumnDefinition[] MappedColumns, String SqlFields, String SqlParams, String SqlWhere, int? Type = null)
    {
      DateTime _start;
      Int32 _column_count;
      Int32 _row_count;
      ImportEventArgs _args;

      ColumnDefinition _current_column_type; // Current Column Definition; if is null ignore column
      SqlCommand sqlDeleteCmd = null;
      SqlCommand sqlCheckCmd = null;
      SqlCommand sqlImportCmd = null;

      object _cell;
      object _data;

      string _action;
      _column_count = Range.ColumnCount;
      _row_count = Range.RowCount;
      _args = new ImportEventArgs();
      // Minus one for the header row.
      _args.RowCount = Range.RowCount - 1;
      _args.PendingRows = Range.RowCount - 1;
      _args.ProcessedErrors = 0;
      _args.ProcessedOk = 0;

      {
        _start = DateTime.Now;
        _action = "";

        _data = null;
        _cell = null;
        String _reason = "";
        Warning _war;
        Int32 _docType = 0;
        String _docNumber = String.Empty;

        //BLFK-35735
        string Name = string.Empty;
        string LastName = string.Empty;
        DateTime? BirthDate = null;

        String blockReasonDesc = string.Empty;
        String blockReasonOnUnlock = string.Empty;
        String blockReason = string.Empty;
        // These block values persist across rows, and each row overwrites only the ones its mapped
        // columns supply. With no exclusion columns the date stays at now and the duration at 0,
        // so the block condition further down is not met.
        DateTime expirationDate = WGDB.Now;
        Int32 blockDuration = 0;
        string sqlDel;
        string sqlCheck;
        string sqlImport;

        sqlDel = "DELETE FROM {0} WHERE {1}";
        // With SqlWhere "x= @x" and Type null this gives "DELETE FROM T WHERE x= @x AND 1=1  AND (
        // BKLF_ORIGIN= n OR BKLF_ORIGIN IS NULL);".
        sqlDel = string.Format(sqlDel, this.TableName, Type == null ? SqlWhere + " AND 1=1 " : SqlWhere + " AND ISNULL(BLKF_ID_TYPE, 0) = " + Type);
        sqlDel = sqlDel + " AND ( BKLF_ORIGIN= " + (int)this.Origin + " OR BKLF_ORIGIN IS NULL);";
        // Counts with the same predicate as the delete, so an add is rejected exactly when a
        // remove would find the row.
        sqlCheck = "SELECT COUNT(*) FROM {0} WHERE {1}";
        sqlCheck = string.Format(sqlCheck, this.TableName,
                  Type == null ? SqlWhere + " AND 1=1 " : SqlWhere + " AND ISNULL(BLKF_ID_TYPE, 0) = " + Type);
        sqlCheck = sqlCheck + " AND ( BKLF_ORIGIN= " + (int)this.Origin + " OR BKLF_ORIGIN IS NULL);";
        sqlImport = "INSERT INTO {0}({1})VALUES({2});";
        sqlImport = string.Format(sqlImport, this.TableName, SqlFields, SqlParams);

        bool IsError = false;
        bool NeedRollBack = false;
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (OnRowUpdated != null)
          {
            OnRowUpdated(this, _args);
          }

          //Import Table
          for (int _row_num = 1; _row_num < _row_count; _row_num++)
          {
            _args.PendingRows--;

            // and column ACTION
            for (int _column = 0; _column < _column_count - 1; _column++)
            {
              if (_column == 0)
              {
                // The action is read once per row, at column 0. It is trimmed and upper-cased, so
                // " a " counts as "A".
                _data = Range[_row_num, _column_count - 1].Value;
                _action = (_data == null) ? "" : _data.ToString().Trim().ToUpper();
                // An unknown action records an error and sets the rollback flag. The remaining
                // columns are still read, but with the flag set no command parameter is filled and
                // no SQL runs for this or any later row.
                if (_action.CompareTo("A") != 0 && _action.CompareTo("B") != 0)
                {
                  _args.Elapsed = DateTime.Now - _start;
                  IsError = true;
                  NeedRollBack = true;
                  CancelImport(_args, Resource.String("STR_FRM_BLACKLIST_IMPORT_NO_ACTION_DEFINED"), _row_num);
                  continue;
                }
              }
              if (MappedColumns[_column] != null)
              {
                _current_column_type = MappedColumns[_column];
                {
                  if (_current_column_type != null)
                  {
                    // Exist Type...
                    if (_action.CompareTo("B") != 0 || _current_column_type.Required)
                    {
                      try
                      {
                        _cell = Range[_row_num, _column].Value;
                        if (_cell == null && _current_column_type.DefaultValue != null)
                        {
                          _cell = _current_column_type.DefaultValue;
                        }

                        // An empty birth date becomes "" without going through GetValueFromCell,
                        // which would fail on a null date. The insert then sends it as DBNull.
                        if (_current_column_type.ColumnName == "blkf_birth_date" && _cell == null)
                        {
                          _data = "";
                        }
                        else
                        {
                          _data = GetValueFromCell(_current_column_type, _cell);
                        }

                        if (_data != null && _current_column_type.ColumnType == SqlDbType.NVarChar)
                        {
                          _data = _data.ToString().ToUpperInvariant();
                        }

                        // Name columns skip IsValid, so empty or over-long names are not rejected
                        // at this point.
                        if (_current_column_type.ColumnName == "blkf_name" || _current_column_type.ColumnName == "blkf_lastname_1" || _current_column_type.ColumnName == "blkf_lastname_2")
                        {
                          _reason = "";
                        }
                        else
                        {
                          _reason = IsValid(_current_column_type, _data);
                        }
                        if (!string.IsNullOrEmpty(_reason))
                        {
                          IsError = true;
                          NeedRollBack = true;
                          CancelImport(_args, _reason, _row_num);
                          continue;
                        }
                      }
                      catch (Exception ex)
                      {
                        IsError = true;
                        NeedRollBack = true;
                        CancelImport(_args, ex.Message, _row_num);
                        continue;
                      }

                      // Copies each value into the matching local by column name, for use by
                      // BlockUnnlockAccount after the row's SQL.
                      if (Misc.IsBarredListWithoutReception())
                      {
                        // Blacklist from Client
                        if (_current_column_type.ColumnName.ToUpper() == COLUMN_NAME)
                        {
                          Name = (string)_data;
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_LAST_NAME)
                        {
                          LastName = (string)_data;
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_BIRTH_DATE)
                        {
                          if (_data != null && _data.ToString() != string.Empty) 
                          {
                            BirthDate = (DateTime?)_data;
                          }
                          else
                          {
                            BirthDate = null;
                          }
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_DOCUMENT_TYPE)
                        {
                          _docType = (Int32)_data;
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_DOCUMENT_NUMBER)
                        {
                          _docNumber = (string)_data;
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_REASON_DESCRIPTION)
                        {
                          blockReasonDesc = (string)_data;
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_EXCLUSION_DATE)
                        {
                          expirationDate = (DateTime)_data;
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_EXCLUSION_DURATION)
                        {
                          blockDuration = (Int32)_data;
                        }
                        else if (_current_column_type.ColumnName.ToUpper() == COLUMN_REASON_TYPE)
                        {
                          blockReasonOnUnlock = _data.ToString();
                        }
                      }

                      // Once any row has failed, parameters are no longer filled.
                      if (!NeedRollBack)
                      {
                        if (_action.CompareTo("B") == 0)
                        {
                          // Built on the first remove row, with one parameter for each required
                          // column, matching the @names in strWhere.
                          if (sqlDeleteCmd == null)
                          {
                            sqlDeleteCmd = new SqlCommand(sqlDel, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction);
                            foreach (ColumnDefinition _column_def in MappedColumns)
                            {
                              if (_column_def != null && _column_def.Required)
                              {
                                sqlDeleteCmd.Parameters.Add(new SqlParameter(_column_def.ColumnName, (SqlDbType)_column_def.ColumnType));
                              }
                            }
                          }
                          // For example, "FRAUD" becomes "%FRAUD%", so the LIKE matches any
                          // description containing it.
                          if (MappedColumns[_column].ColumnName == "bklf_reason_description")
                          {
                            _data = "%" + _data + "%";
                          }
                          sqlDeleteCmd.Parameters[MappedColumns[_column].ColumnName].Value = _data;
                        }
                        if (_action.CompareTo("A") == 0)
                        {

                          // Check and insert commands are both built on the first add row. The
                          // check takes only the required columns and the insert takes all mapped
                          // ones.
                          if (sqlCheckCmd == null)
                          {
                            sqlCheckCmd = new SqlCommand(sqlCheck, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction);
                            foreach (ColumnDefinition _column_def in MappedColumns)
                            {
                              if (_column_def != null && _column_def.Required)
                              {
                                sqlCheckCmd.Parameters.Add(new SqlParameter(_column_def.ColumnName, (SqlDbType)_column_def.ColumnType));
                              }
                            }
                          }

                          if (sqlImportCmd == null)
                          {
                            sqlImportCmd = new SqlCommand(sqlImport, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction);
                            foreach (ColumnDefinition _column_def in MappedColumns)
                            {
                              if (_column_def != null)
                              {
                                sqlImportCmd.Parameters.Add(new SqlParameter(_column_def.ColumnName, (SqlDbType)_column_def.ColumnType));
                              }
                            }
                          }

                          // The "" set for an empty birth date is sent as DBNull.
                          if (_current_column_type.ColumnName.ToUpper() == COLUMN_BIRTH_DATE && _data.ToString() == string.Empty)
                          {
                            sqlImportCmd.Parameters[MappedColumns[_column].ColumnName].Value = DBNull.Value;
                          }
                          else
                          {
                            sqlImportCmd.Parameters[MappedColumns[_column].ColumnName].Value = _data;
                          }

                          if (_current_column_type.Required)
                          {
                            sqlCheckCmd.Parameters[MappedColumns[_column].ColumnName].Value = _data;
                          }
                        }
                      }
                    }
                  }
                }
              } // NULL ?
            }//Column

            // A row's SQL runs only while no row has failed, so one error stops all later database
            // changes before the rollback.
            if (!NeedRollBack)
            {
              try
              {
                if (_action.CompareTo("B") == 0)
                {
                  // Deleting nothing is a warning, not an error, and the row is counted neither as
                  // ok nor as an error. The warning's row number is one-based, like
                  // CancelImport's.
                  if ((Int32)sqlDeleteCmd.ExecuteNonQuery() == 0)
                  {
                    _war = new Warning();
                    _war.RowNumber = _row_num + 1;
                    _war.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_DELETED_NOTEXISTS");
                    _args.WarningList.Add(_war);
                  }
                  else
                  {
                    if (Misc.IsBarredListWithoutReception())
                    {
                      // The reason is the description if present, otherwise the text of the reason
                      // type, otherwise a fixed resource string.
                      blockReason = string.IsNullOrEmpty(blockReasonDesc) ? BlacklistExport.GetBlockReasonType(blockReasonOnUnlock).ToUpper() : blockReasonDesc;
                      blockReason = string.IsNullOrEmpty(blockReason) ? Resource.String("STR_FRM_ACCOUNT_USER_EDIT_TAB_BLACKLIST") : blockReason;
                      //Desbloqueo
                      if (!BlockUnnlockAccount(_docType, _docNumber, blockReason, false, Name, LastName, BirthDate, _db_trx.SqlTransaction))
                      {
                        _war = new Warning();
                        _war.RowNumber = _row_num + 1;
                        _war.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_DELETED_NOTEXISTS");
                        _args.WarningList.Add(_war);

                        // When no account is unblocked, the row's delete still stands in the
                        // transaction. The continue moves to the next row, so this row sends no
                        // progress event, writes no log line and is not counted as processed.
                        continue;
                      }
                    }
                    _args.ProcessedOk = _args.ProcessedOk + 1;
                  }
                }
                else if (_action.CompareTo("A") == 0)
                {
                  // COUNT(*) returns an int, so the cast holds. An existing match is a warning,
                  // and nothing is inserted.
                  if ((Int32)sqlCheckCmd.ExecuteScalar() > 0)
                  {
                    _war = new Warning();
                    _war.RowNumber = _row_num + 1;
                    _war.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_ADDED_EXISTS");
                    _args.WarningList.Add(_war);
                  }
                  else
                  {
                    // This appends one more SELECT to the command text each time a row is
                    // inserted. ExecuteScalar returns the first value of the first result set,
                    // which is the identity produced by the INSERT.
                    sqlImportCmd.CommandText += Environment.NewLine + "SELECT SCOPE_IDENTITY()";
                    Object _res = sqlImportCmd.ExecuteScalar();
                    // A null result becomes -1. Any id of zero or less is reported as a not-added
                    // warning.
                    if (_res == null) { _res = -1; }
                    if (Convert.ToInt64(_res) <= 0)
                    {
                      _war = new Warning();
                      _war.RowNumber = _row_num + 1;
                      _war.Message = Resource.String("STR_FRM_BLACKLIST_IMPORT_NOT_ADDED");
                      _args.WarningList.Add(_war);
                    }
                    else
                    {
                      // Blocks only while the exclusion is still running. An exclusion date 10
                      // days ago with a duration of 30 blocks; the same date with a duration of 5
                      // does not. The block result is ignored, and the row counts as ok either
                      // way.
                      if (Misc.IsBarredListWithoutReception() && expirationDate.AddDays(blockDuration) > WGDB.Now)
                      {
                        blockReason = string.IsNullOrEmpty(blockReasonDesc) ? BlacklistExport.GetBlockReasonType(blockReasonOnUnlock).ToUpper() : blockReasonDesc;
                        blockReason = string.IsNullOrEmpty(blockReason) ? Resource.String("STR_FRM_ACCOUNT_USER_EDIT_TAB_BLACKLIST") : blockReason;

                        //Bloqueo
                        BlockUnnlockAccount(_docType, _docNumber, blockReason, true, Name, LastName, BirthDate, _db_trx.SqlTransaction);
                      }
                      _args.ProcessedOk = _args.ProcessedOk + 1;
                    }
                  }
                }
              }
              catch (SqlException ex)
              {
                IsError = true;
                NeedRollBack = true;
                CancelImport(_args, ex.Message, _row_num);
              }
              catch (Exception ex)
              {
                IsError = true;
                NeedRollBack = true;
                CancelImport(_args, ex.Message, _row_num);
              }
            }

            // Counts the row once, however many of its cells failed.
            if (IsError)
            {
              _args.ProcessedErrors++;
            }

            _args.Elapsed = DateTime.Now - _start;

            if (!string.IsNullOrEmpty(this.FileOut))
            {
              this.WriteLog(_args.ToString());
            }

            if (OnRowUpdated != null)
            {
              OnRowUpdated(this, _args);
            }

            // IsError is reset per row, while NeedRollBack keeps the decision for the whole
            // import.
            IsError = false;
          }// Row

          if (NeedRollBack)
          {
            _db_trx.Rollback();
          }
          else
          {
            _db_trx.Commit();
          }


          if (OnRowUpdated != null)
          {
            OnRowUpdated(this, _args);
          }
        }
      }
    }// ImportRowsByAction()

    /// <summary>
    /// Replace-all import for the SAT layout. It deletes the stored rows of this Type with SAT
    /// origin (or no origin), then inserts each data row from row 3 in one transaction. Only
    /// columns 1, 2 and 12 are read, by fixed position, so the mapped headers found in Import must
    /// sit at those indices for the slots to line up.
    /// </summary>
    private void ImportRowsSAT(IRange Range, ColumnDefinition[] MappedColumns, String SqlFields, String SqlParams, int? Type = null)
    {
      Object _cell;
      Object _cell_value;
      Int32 _column_count;
      Int32 _row_count;

      ColumnDefinition _current_column_def; // Current Column Definition; if is null ignore column
      String _reason = "";
      ImportEventArgs _args;
      DateTime _start;

      _column_count = Range.ColumnCount;
      _row_count = Range.RowCount;
      _start = DateTime.Now;

      _args = new ImportEventArgs();
      _args.RowCount = Range.RowCount - 1;
      _args.PendingRows = Range.RowCount - 1;
      _args.ProcessedErrors = 0;
      _args.ProcessedOk = 0;
      _args.ErrorsList = new List<SqlException>();

      //Borrar Tabla
      String cSqlImportInsert = "INSERT INTO {0}({1})VALUES({2});";
      cSqlImportInsert = string.Format(cSqlImportInsert, this.TableName, SqlFields, SqlParams);
      string deleteString = "DELETE FROM {0} WHERE {1} ";
      deleteString = string.Format(deleteString, this.TableName, Type == null ? " 1=1 " : " ISNULL(BLKF_ID_TYPE, 0) = " + Type);
      // The origin is fixed to SAT here, not taken from the subclass Origin property.
      deleteString += " AND ( BKLF_ORIGIN= " + (int)ENUM_BLACKLIST_ORIGIN.SAT + " OR BKLF_ORIGIN IS NULL);";
      //Import Table
      _current_column_def = null;
      _cell = null;
      _cell_value = null;
      bool _error_detected = false;
      bool _is_rollback_needed = false;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _args);
        }

        using (SqlCommand sqlDeleteCmd = new SqlCommand(deleteString, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          sqlDeleteCmd.ExecuteNonQuery();
        }

        using (SqlCommand sqlImportCmd = new SqlCommand(cSqlImportInsert, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          foreach (ColumnDefinition _column in MappedColumns)
          {
            if (_column != null)
            {
              sqlImportCmd.Parameters.Add(new SqlParameter(_column.ColumnName, (SqlDbType)_column.ColumnType));
            }
          }

          // Rows 0 to 2 are titles and headers. The progress totals still count them, as RowCount
          // minus one.
          for (int _row = 3; _row < _row_count; _row++)
          {
            _args.PendingRows--;

            string identificador = string.Empty;
            bool _skip_row = false;
            for (int _cell_count = 0; _cell_count < _column_count; _cell_count++)
            {
              switch (_cell_count)
              { 
                // The full name is split on spaces, and word j goes to slot 2+j. "PEREZ LOPEZ JUAN
                // CARLOS" fills the four name slots in order. A null cell fails at ToString before
                // any default applies, and the catch records it. A fifth word reaches slot 6,
                // which is null unless another header mapped it, so the row fails.
                case 2: 
                  _cell = Range[_row, _cell_count].Value;

                  // nombre y apellidos
                  int j = 0;
                  try
                  {
                    identificador = _cell.ToString();

                    for (j = 0; j <= identificador.Split(' ').Length - 1; j++)
                    {
                      _current_column_def = MappedColumns[_cell_count + j];
                      if (_cell == null && _current_column_def.DefaultValue != null)
                      {
                        _cell = _current_column_def.DefaultValue;
                      }

                      _cell_value = GetValueFromCell(_current_column_def, _cell);
                      if (_cell_value != null && _current_column_def.ColumnType == SqlDbType.NVarChar)
                      {
                        _cell_value = _cell_value.ToString().ToUpperInvariant();
                      }

                      // The whole name text is validated against each slot's definition, so a
                      // slot's MaxLength is checked against the full name rather than the single
                      // word it receives.
                      _reason = IsValid(_current_column_def, _cell_value);
                      if (!string.IsNullOrEmpty(_reason))
                      {
                        _error_detected = true;
                        _is_rollback_needed = true;
                        CancelImport(_args, _reason, _row);
                      }
                      else
                      {
                        sqlImportCmd.Parameters[MappedColumns[_cell_count + j].ColumnName].Value =
                          _cell_value.ToString().Split(' ')[j];
                      }
                    }
                  }
                  catch (Exception ex)
                  {
                    _error_detected = true;
                    _is_rollback_needed = true;
                    CancelImport(_args, ex.Message, _row);
                    continue;
                  }
                break;
                case 1:
                case 12:
                  // Column 1 is the document number and column 12 the publication date. Column 1
                  // is visited first, so a skipped row breaks out before column 12 can reset the
                  // flag.
                  _cell = Range[_row, _cell_count].Value;
                  // An RFC of 12 characters or fewer marks the row as skipped. That stops the row's
                  // remaining columns and skips its insert without recording an error.
                  if (_cell_count == 1 && _cell.ToString().Length <= 12)
                  {
                    _skip_row = true;
                  }
                  else
                  {
                    _skip_row = false;
                  }

                  try
                  {
                    _current_column_def = MappedColumns[_cell_count];
                    if (_cell == null && _current_column_def.DefaultValue != null)
                    {
                      _cell = _current_column_def.DefaultValue;
                    }

                    _cell_value = GetValueFromCell(_current_column_def, _cell);
                    if (_cell_value != null && _current_column_def.ColumnType == SqlDbType.NVarChar)
                    {
                      _cell_value = _cell_value.ToString().ToUpperInvariant();
                    }

                    _reason = IsValid(_current_column_def, _cell_value);
                    if (!string.IsNullOrEmpty(_reason))
                    {
                      _error_detected = true;
                      _is_rollback_needed = true;
                      CancelImport(_args, _reason, _row);
                      continue;
                    }

                    sqlImportCmd.Parameters[MappedColumns[_cell_count].ColumnName].Value = _cell_value;
                  }
                  catch (Exception ex)
                  {
                    _error_detected = true;
                    _is_rollback_needed = true;
                    CancelImport(_args, ex.Message, _row);
                    continue;
                  }
                break;
                // Other columns are passed over. The continue also bypasses the error and skip
                // check below.
                default:
                continue;
              }

              // Once the row is skipped or has an error, the rest of the row's columns are not read.
              if (_error_detected || _skip_row)
              {
                break;
              }
            }// Fin cell

            // The row is inserted only if nothing failed and it was not skipped. Unlike the other
            // importers, a row after a failed one is still inserted, though the final rollback
            // undoes it.
            if (!_error_detected && !_skip_row)
            {
              try
              {
                sqlImportCmd.ExecuteNonQuery();
                _args.ProcessedOk++;
              }
              catch (SqlException ex)
              {
                _error_detected = true;
                _is_rollback_needed = true;
                CancelImport(_args, ex.Message, _row);
              }
              catch (Exception ex)
              {
                _error_detected = true;
                _is_rollback_needed = true;
                CancelImport(_args, ex.Message, _row);
              }
            }
            if (_error_detected)
            {
              _args.ProcessedErrors++;
            }

            _args.Elapsed = DateTime.Now - _start;

            if (!string.IsNullOrEmpty(this.FileOut))
            {
              this.WriteLog(_args.ToString());
            }

            if (OnRowUpdated != null)
            {
              OnRowUpdated(this, _args);
            }

            // Only the per-row flag resets. _is_rollback_needed keeps the outcome for the whole
            // import.
            _error_detected = false;

          } // Fin rows
        }

        // The outcome depends on whether any row failed.
        if (_is_rollback_needed) { _db_trx.Rollback(); } else { _db_trx.Commit(); }

        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _args);
        }
      }
    }

    /// <summary>
    /// WriteLog: Append a line to the log file
    /// </summary>
    /// <param name="LogLine"></param>
    public void WriteLog(String LogLine)
    {
      // Opens the file in append mode on every call, creating it if missing, and writes one line.
      // A failure while opening is not caught here; a failure while writing is swallowed after
      // both streams are closed.
      FileStream _fs = new FileStream(this.FileOut, FileMode.Append, FileAccess.Write);
      StreamWriter _stm = new StreamWriter(_fs);
      try
      {
        _stm.WriteLine(LogLine ?? "");
        _stm.Close();
        _fs.Close();
      }
      catch
      {
        _stm.Close();
        _fs.Close();
      }

      return;
    }

    public string FilePath { get; set; }

    public string FileOut { get; set; }

    /// <summary>
    /// Records the error against a one-based row number: range row 1, the first data row of the
    /// spreadsheet layout, is reported as row 2. It also resets ProcessedOk to 0, because the
    /// transaction will be rolled back and no row counted as ok so far will remain.
    /// </summary>
    private void CancelImport(ImportEventArgs ImportEventArgs, String MessageError, Int32 RowNumber)
    {
      ErrorDetail _err;
      _err = new ErrorDetail();
      _err.RowNumber = RowNumber + 1;
      _err.DescriptionError = MessageError;
      ImportEventArgs.ErrorsDetails.Add(_err);
      ImportEventArgs.ProcessedOk = 0;
    }

    /// <summary>
    /// Supplied by each subclass. TableName goes unescaped into every SQL statement. Origin filters
    /// the deletes and checks of the spreadsheet importers. ColumnMatches maps upper-cased header
    /// texts to their definitions.
    /// </summary>
    public abstract string TableName { get; }
    public abstract ENUM_BLACKLIST_ORIGIN Origin { get; }
    public abstract ColumnDictionary ColumnMatches { get; }



    #endregion

    #region Private Methods
    /// <summary>
    /// Returns "" when the value passes, or a localized message naming the column's Alias. Value
    /// must not be null because of ToString. A MaxLength of 0 or less turns the length check off;
    /// with MaxLength 20, a 25-character value is rejected.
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
    /// Converts a raw cell value into the type that will go into the SqlParameter.
    /// </summary>
    private static Object GetValueFromCell(ColumnDefinition CurrentColumn, Object CellValue)
    {
      object _res;
      try
      {
        // An enum translation takes precedence over ColumnType and maps the cell text to an int or
        // null.
        if (CurrentColumn.EnumTranslation != null)
        {
          _res = CurrentColumn.EnumTranslation(CellValue.ToString());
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
              // An empty text cell becomes "", so the text types never return null.
              _res = CellValue ?? "";
              break;
            case SqlDbType.Int:
            case SqlDbType.SmallInt:
            case SqlDbType.TinyInt:
              // Whole numbers parse through their text, so a numeric cell of 5 gives "5" and
              // parses, while 5.5 fails. The smaller integer types also come back as Int32.
              _res = Int32.Parse(CellValue.ToString());
              break;

            case SqlDbType.BigInt:
              _res = Int64.Parse(CellValue.ToString());
              break;

            case SqlDbType.DateTime:
            case SqlDbType.DateTime2:
            case SqlDbType.DateTimeOffset:
              {
                // A numeric cell is treated as an OLE Automation date serial. Any other non-string
                // value fails the string cast.
                if (CellValue is double)
                {
                  _res = DateTime.FromOADate((double)CellValue);
                }
                else
                {
                  _res = DateTime.Parse((string)CellValue);
                }
              }
              break;

            default:
              // Unsupported column types throw, and the catch below wraps that exception like any
              // other.
              throw new ArgumentOutOfRangeException();
          }
        }
      }
      catch (Exception ex)
      {
        // Every conversion failure becomes one exception whose localized message names the column
        // alias and includes the inner message. The row importers record it as the row's error.
        throw new Exception(string.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_INVALID_FIELD"), CurrentColumn.Alias.ToUpper(),ex.Message));
      }
      return _res;
    }

    //BLFK-35735
    private bool BlockUnnlockAccount(Int32 DocumentType,
      String DocumentNumber,
      String Reason,
      Boolean Block,
      String Name,
      String LastName,
      DateTime? BirthDate,
      SqlTransaction Trx)
    {
      // Finds accounts by document, or else by name, surname and birth date. For each account it
      // loads the card data, blocks or unblocks it on Trx, and saves a manual movement that leaves
      // the balance unchanged. It returns false at the first failure, leaving the changes already
      // made to earlier accounts inside the caller's transaction.
      Boolean _accountsFound;
      try
      {
        DataTable _accountIds = new DataTable();
        CardData _card_info = new CardData();
        CashierSessionInfo _cashier_info = new CashierSessionInfo();

        _accountsFound = CardData.GetAccountIDsFromDocument(DocumentType, DocumentNumber, out _accountIds);

        if (!_accountsFound) 
        {
          // Personal data is tried only when the document search found nothing.
          _accountsFound = CardData.GetAccountIDsFromPersonalData(Name, LastName, BirthDate, out _accountIds);
        }

        if (!_accountsFound) // For accounts not found
        {
          return false;
        }

        foreach (DataRow _dataRow in _accountIds.Rows)
        {
          if (!CardData.DB_CardGetPersonalData((Int64)_dataRow["AC_ACCOUNT_ID"], _card_info, Trx))
          {
            return false;
          }

          AccountBlockUnblock _bl = new AccountBlockUnblock(_card_info, AccountBlockUnblockSource.GUI, Reason, false);
          if (!_bl.ProceedToBlockUnblockAccount(_cashier_info, Block, Trx, out _card_info))
          {
            return false;
          }

          // The movement type follows the account's Blocked state after the call, not the
          // requested Block flag.
          MovementType _movementType = _card_info.Blocked ? MovementType.BlockManual : MovementType.UnblockManual;
          AccountMovementsTable _am = new AccountMovementsTable(_cashier_info); // Card Saved
          // Balance before and after are the same, and the amounts are zero. The movement only
          // records the block state change and its description.
          _am.Add(0,
                  _card_info.AccountId,
                  _movementType,
                  _card_info.CurrentBalance,
                  0,
                  0,
                  _card_info.CurrentBalance,
                  _card_info.BlockDescription);

          // Add block/unblock operation to account movements table.
          if (!_am.Save(Trx))
          {
            return false;
          }

        }

        return true;
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and turned into a false result rather than passed to the caller.
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion
  }


}
