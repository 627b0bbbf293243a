/*
 * Abstract loader that replaces the rows of one origin in a database table with rows read from an
 * XML file. Subclasses provide the table, the XPath for rows, the origin value and a
 * ColumnDictionary that maps XPath keys to ColumnDefinition entries. Import calls Download and
 * then, in one transaction, deletes the existing rows of that origin. It builds a parameterized
 * INSERT from ColumnMatches, converts and checks each cell with GetValueFromCell and IsValid, and
 * commits only when no row failed. Progress goes out through OnRowUpdated and, when FileOut is
 * set, is appended there by WriteLog.
 */
using System;
using System.Xml;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using WELVOLIA.Common.Entrances.Entities;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Entrances;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common
{
   public abstract class ImportFromXml
   {
      public delegate void RowUpdatedEvent(Object Sender, ImportEventArgs E);

      public abstract string TableName { get; }
      public abstract ColumnDictionary ColumnMatches { get; }
      public abstract ENUM_BLACKLIST_ORIGIN Origin { get; }
      public abstract string RootNode { get; }

      public event RowUpdatedEvent OnRowUpdated;

      public string FilePath { get; set; }
      public string FileOut { get; set; }

      /// <summary>
      /// Opens, appends one line to and closes FileOut on every call. A null line is written as an
      /// empty line, and write errors are swallowed after the streams are closed.
      /// </summary>
      public void WriteLog(string LogLine)
      {
         // FileOut must be a usable path. Import calls this only when FileOut is non-empty.
         FileStream _fs = new FileStream(FileOut, FileMode.Append, FileAccess.Write);
         StreamWriter _sw = new StreamWriter(_fs);

         try
         {
            _sw.WriteLine(LogLine ?? "");
            _sw.Close();
            _fs.Close();

         }
         catch
         {
             _sw.Close();
             _fs.Close();
         }
      }

      /// <summary>
      /// Constructor
      /// </summary>
      protected ImportFromXml()
      {
         FileOut = null;
      }

      /// <summary>
      /// Constructor with parameter
      /// </summary>
      /// <param name="logFile"></param>
      protected ImportFromXml(String logFile)
         : this()
      {
         FileOut = logFile;
      }

      /// <summary>
      /// On success, raises OnRowUpdated twice, first with Downloading true and then false, and
      /// returns the loaded document. On any load error, raises it once with a single error detail
      /// on row 1 and returns null. Import then stops before opening a transaction.
      /// </summary>
      public XmlDocument Download(String xmlPath)
      {
         try
         {
            //Event start downloading
            ImportEventArgs _progress = new ImportEventArgs();
            _progress.ProcessedErrors = 0;
            _progress.RowCount = 0;
            _progress.PendingRows = 0;
            _progress.ProcessedOk = 0;
            _progress.ProcessedErrors = 0;
            _progress.Downloading = true;
            _progress.ErrorsList = new List<SqlException>();
            if (OnRowUpdated != null) { OnRowUpdated(this, _progress); }

            XmlDocument _xd_request = new XmlDocument();
            _xd_request.Load(xmlPath);

            //Event end downloading
            _progress.Downloading = false;
            if (OnRowUpdated != null) { OnRowUpdated(this, _progress); }

            return _xd_request;
         }
         catch (Exception _ex)
         {
            ImportEventArgs _progress = new ImportEventArgs();
            _progress.ProcessedErrors = 0;
            _progress.RowCount = 1;
            _progress.PendingRows = 0;
            _progress.ProcessedOk = 0;
            _progress.ProcessedErrors = 1;
            _progress.ErrorsList = new List<SqlException>();
            var _error = new ErrorDetail();
            _error.DescriptionError = _ex.Message;
            _error.RowNumber = 1;
            _progress.ErrorsDetails.Add(_error);

            _progress.ProcessedOk = 0;
            if (OnRowUpdated != null) { OnRowUpdated(this, _progress); }

            return null;
         }
      }

      /// <summary>
      /// Returns a localized message for a required field that is empty or a value longer than
      /// MaxLength, otherwise "". Value must be non-null because ToString is called first. DBNull
      /// gives "" here, so a missing numeric value fails a required column.
      /// </summary>
      public string IsValid(ColumnDefinition ColumnDefinition, object Value)
      {
         if (string.IsNullOrEmpty(Value.ToString())
               && ColumnDefinition.Required)
         {
            return string.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIELD_REQUIRED"), ColumnDefinition.Alias.ToUpper());
         }

         if (ColumnDefinition.MaxLength > 0
            && Value != null
            && Value.ToString().Length > ColumnDefinition.MaxLength)
         {
            return string.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIELD_TOO_LONG"), ColumnDefinition.Alias.ToUpper());
         }

         return "";
      }

      /// <summary>
      /// Conversion precedence: EnumTranslation on the cell text, then FindNodesInt or
      /// FindNodesDateTime on the matched nodes, then ColumnType. Any failure is rethrown with the
      /// column alias in the message.
      /// </summary>
      public object GetValueFromCell(ColumnDefinition CurrentColumn, object CellValue, XmlNodeList Nodes)
      {
         object _result;

         try
         {
            if (CurrentColumn.EnumTranslation != null)
            {
               _result = CurrentColumn.EnumTranslation(CellValue != null ? CellValue.ToString() : "");
            }
            else if (CurrentColumn.FindNodesInt != null)
            {
               _result = CurrentColumn.FindNodesInt(Nodes);
            }
            else if (CurrentColumn.FindNodesDateTime != null)
            {
               _result = CurrentColumn.FindNodesDateTime(Nodes);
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
                     // Text columns turn a missing value into "". Numeric and date columns turn it
                     // into DBNull: "42" gives 42 for Int, and null gives DBNull.
                     _result = CellValue ?? "";
                     break;
                  case SqlDbType.SmallInt:
                  case SqlDbType.TinyInt:
                  case SqlDbType.Int:
                     _result = CellValue == null ? (object)DBNull.Value : int.Parse(CellValue.ToString());
                     break;
                  case SqlDbType.BigInt:
                     _result = CellValue == null ? (object)DBNull.Value : long.Parse(CellValue.ToString());
                     break;
                  case SqlDbType.DateTime:
                  case SqlDbType.DateTime2:
                  case SqlDbType.DateTimeOffset:
                     // Import passes InnerText strings or DefaultValue, so a Double can only come
                     // from a default value. It is read as an OLE Automation date.
                     if (CellValue is Double)
                     {
                        _result = DateTime.FromOADate((double)CellValue);
                     }
                     else
                     {
                        _result = CellValue == null ? (object)DBNull.Value : DateTime.Parse((string)CellValue);
                     }
                     break;
                  default:
                     // Other column types are unsupported and end up as the invalid-field message
                     // from the catch below.
                     throw new ArgumentOutOfRangeException();
               }
            }
         }
         catch (Exception _ex)
         {
            throw new Exception(string.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_INVALID_FIELD"), CurrentColumn.Alias.ToUpper(), _ex.Message));
         }

         return _result;
      }

      /// <summary>
      /// Records the error with a 1-based row number. ProcessedOk is reset to 0 because any error
      /// makes Import roll back, so no row stays inserted.
      /// </summary>
      public void CancelImport(ImportEventArgs ImportEventArgs, string MessageError, int RowNumber)
      {
         var _error = new ErrorDetail();
         _error.RowNumber = RowNumber + 1;
         _error.DescriptionError = MessageError;
         ImportEventArgs.ErrorsDetails.Add(_error);
         ImportEventArgs.ProcessedOk = 0;
      }

      /// <summary>
      /// Column names in dictionary order followed by BKLF_ORIGIN. It must keep the same order as
      /// GetSqlParams: columns A and B give "A, B,BKLF_ORIGIN". An empty dictionary gives only
      /// "BKLF_ORIGIN".
      /// </summary>
      private string GetSqlFields()
      {
         string _fields = "";
         foreach (KeyValuePair<string, ColumnDefinition> _column in ColumnMatches)
         {
            _fields += _fields.IsNullOrWhiteSpace() ? _column.Value.ColumnName : ", " + _column.Value.ColumnName;
         }

         _fields = _fields + (_fields.IsNullOrWhiteSpace() ? "" : ",") + "BKLF_ORIGIN";

         return _fields;
      }

      private string GetSqlParams()
      {
         string _params = "";

         foreach (KeyValuePair<string, ColumnDefinition> _column in ColumnMatches)
         {
            _params += _params.IsNullOrWhiteSpace() ? "@" + _column.Value.ColumnName : ", @" + _column.Value.ColumnName;
         }

         // The origin goes into the VALUES list as an integer literal, not a parameter, so every
         // inserted row carries this importer's origin.
         _params = _params + (_params.IsNullOrWhiteSpace() ? "" : ",") + (Int32)Origin;

         return _params;
      }

      public void Import(String xmlPath)
      {
         Int32 _row_num;
         String _error_str;
         String _sql_delete;
         String _sql_insert;
         ColumnDefinition _current_column;
         ImportEventArgs _progress;
         Object _cell;
         Object _value;
         Boolean _delete_rows;
         Boolean _import_error;
         XmlNodeList _rows;
         DateTime _init_time;
         //Init import progress
         _progress = new ImportEventArgs();
         _progress.ProcessedErrors = 0;
         _progress.ProcessedOk = 0;
         _progress.ErrorsList = new List<SqlException>();
         XmlDocument _document = Download(xmlPath);
         if (_document == null) { return; }
         // Each node matched by RootNode under the document element is one row. The count sets
         // RowCount and PendingRows.
         _rows = _document.DocumentElement.SelectNodes(RootNode);
         if (_rows == null) { return; }

         _progress.RowCount = _rows.Count;
         _progress.PendingRows = _rows.Count;

         //Lock all rows
         _init_time = DateTime.Now;
         _error_str = "";
         _sql_delete = "DELETE FROM {0} WHERE {1}";
         // Deletes only rows with this importer's origin, so rows from other origins in the same
         // table survive the import.
         _sql_delete = string.Format(_sql_delete, TableName, " 1=1 " + " AND ( BKLF_ORIGIN= " + (Int32)Origin + ");");
         _sql_insert = "INSERT INTO {0}({1})VALUES({2});";
         _sql_insert = string.Format(_sql_insert, TableName, GetSqlFields(), GetSqlParams());

         _current_column = null;
         _row_num = 0;
         _cell = null;
         _value = null;
         _delete_rows = false;
         _import_error = false;

         //Start transaction
         using (DB_TRX _db_trx = new DB_TRX())
         {
            //Event starting importation
            if (OnRowUpdated != null) { OnRowUpdated(this, _progress); }

            //Delete table content
            using (SqlCommand _command = new SqlCommand(_sql_delete, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
               _command.ExecuteNonQuery();
            }

            //Insert all rows. Create query
            using (SqlCommand _command = new SqlCommand(_sql_insert, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
               foreach (KeyValuePair<string, ColumnDefinition> _pair in ColumnMatches)
               {
                  // One parameter per column is created once and reused. Each row overwrites the
                  // values before the insert runs.
                  _command.Parameters.Add(new SqlParameter(_pair.Value.ColumnName, _pair.Value.ColumnType));
               }
               // MAILBOXES: ROW = PERSON              
               foreach (XmlNode _row in _rows)
               {
                  _progress.PendingRows -= 1;

                  foreach (KeyValuePair<string, ColumnDefinition> _pair in ColumnMatches)
                  {
                     // MAILBOXES: Set default value when NULL & check for required fields 
                     try
                     {
                        _current_column = _pair.Value;
                        _value = null;
                        _cell = null;
                        // The column key is an XPath relative to the row. Only the first match's
                        // InnerText is used, and DefaultValue fills in when nothing matches.
                        XmlNodeList _nodes = _row.SelectNodes(_pair.Key);
                        if (_nodes.Count > 0)
                        {
                           _value = _nodes[0].InnerText;
                        }

                        if (_value == null && _current_column.DefaultValue != null)
                        {
                           _value = _current_column.DefaultValue;
                        }

                        _cell = GetValueFromCell(_current_column, _value, _nodes);

                        // Only NVarChar cells are uppercased, passed through FormatString and cut
                        // to MaxLength. The too-long check in IsValid can therefore only fail for
                        // other types.
                        if (_cell != null && _current_column.ColumnType == SqlDbType.NVarChar)
                        {
                           _cell = _cell.ToString().ToUpperInvariant();

                           if(_current_column.FormatString != null)
                           {
                              _cell = _current_column.FormatString(((String)_cell));
                           }

                           // Cut Values whose are too long
                           if (_current_column.MaxLength > 0
                               && _cell.ToString().Length > _current_column.MaxLength)
                           {
                              _cell = _cell.ToString().Substring(0, _current_column.MaxLength);
                           }
                        }

                        _error_str = IsValid(_current_column, _cell);
                        if (!string.IsNullOrEmpty(_error_str))
                        {
                           _import_error = true;
                           _delete_rows = true;
                           CancelImport(_progress, _error_str, _row_num);
                           // Skips only this column's parameter. The remaining columns are still
                           // checked, so one row can record several error details.
                           continue;
                        }
                        // MAILBOXES: Set Parameters Value
                        _command.Parameters[_current_column.ColumnName].Value = _cell;
                     }
                     catch (Exception _ex)
                     {
                        _import_error = true;
                        _delete_rows = true;
                        CancelImport(_progress, _ex.Message, _row_num);
                     }
                  }

                  // _delete_rows is never reset. After the first failing row, later rows are still
                  // validated and reported but no longer inserted.
                  if (!_delete_rows)
                  {
                     try
                     {
                        _command.ExecuteNonQuery();
                        _progress.ProcessedOk += 1;
                     }
                     catch (SqlException _ex)
                     {
                        _import_error = true;
                        _delete_rows = true;
                        CancelImport(_progress, _ex.Message, _row_num);
                     }
                     catch (Exception _ex)
                     {
                        _import_error = true;
                        _delete_rows = true;
                        CancelImport(_progress, _ex.Message, _row_num);
                     }
                  }

                  // _import_error is per row and reset at the end of each pass. ProcessedErrors
                  // counts failing rows, not error details.
                  if (_import_error)
                  {
                     _progress.ProcessedErrors += 1;
                  }

                  _progress.Elapsed = DateTime.Now - _init_time;

                  if (!string.IsNullOrEmpty(FileOut)) { WriteLog(_progress.ToString()); }
                  if (OnRowUpdated != null) { OnRowUpdated(this, _progress); }

                  _import_error = false;
               }
            }

            //Commit or rollback
            if (_delete_rows)
            {
               _db_trx.Rollback();
            }
            else
            {
               _db_trx.Commit();
            }

            //Event finishing importation
            if (OnRowUpdated != null) { OnRowUpdated(this, _progress); }
         }
      }

   }
}
