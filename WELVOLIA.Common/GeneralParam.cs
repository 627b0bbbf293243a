using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Data;
using System.Xml;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public abstract class ImportFromXml
  {
    #region Class events
    public delegate void RowUpdatedEvent(object Sender, ImportEventArgs E);

    /// <summary>
    ///     The delegate of the executing method in the thread
    /// </summary>
    public event RowUpdatedEvent OnRowUpdated;
    #endregion

    #region Attributes

    private ImportEventArgs _response;

    #endregion

    #region Abstract Members

    /// <summary>
    ///     When inherit the name of the objetive SQLTable must be set
    /// </summary>
    public abstract String TableName { get; }
    /// <summary>
    ///     When inherit the enuminteger describining the tipe of the origin file must be set
    /// </summary>
    public abstract Bralavia.Constants.Legacy.ENUM_BLACKLIST_ORIGIN Origin { get; }

    public abstract int IdType { get; set; }
    /// <summary>
    ///     When inherit a string with the name of the inport root node must be set
    /// </summary>
    public abstract String RootNode { get; }
    /// <summary>
    ///     When inherit a ColumnDictionary with the XML identifier and <see cref="ColumnDefinition"/> must be set
    /// </summary>
    public abstract ColumnDictionary ColumnMatches { get; }
    #endregion
    #region public members
    public ImportEventArgs Response
    {
      get
      {
        return _response;
      } // Response
    }  // Response

    public String FilePath { get; set; }
    public String FileOut { get; set; }

    #endregion
    #region Constructor

    /// <summary>
    ///     Default constructor
    /// </summary>
    protected ImportFromXml()
    {
      FileOut = null;
      _response = new ImportEventArgs();
    } // ImportFromXml

    /// <summary>
    ///     Loged constructor
    /// </summary>
    /// <param name="logFile">The file where all the import log will be redirected</param>
    protected ImportFromXml(String logFile) : this()
    {
      FileOut = logFile;
      // IdType is set only by this constructor; the default constructor leaves it to the subclass.
      IdType = -1;
    } // ImportFromXml

    #endregion
    #region Private/Internal Methods

    /// <summary>
    ///     Safely open a file stream to write the log file
    /// </summary>
    /// <param name="LogLine">Text to write in the log file</param>
    public void WriteLog(String LogLine)
    {
      // Opens in append mode, creating the file if needed; each call reopens the file, once per
      // processed row.
      var fs = new FileStream(FileOut, FileMode.Append, FileAccess.Write);
      var m_streamWriter = new StreamWriter(fs);
      try
      {
        m_streamWriter.WriteLine(LogLine ?? "");
        m_streamWriter.Close();
        fs.Close();
      } // try
      catch
      {
        m_streamWriter.Close();
        fs.Close();
      } // catch
    } // WriteLog

    /// <summary>
    ///     Downloads and parses and XML file
    /// </summary>
    /// <param name="xmlPath">The path to the Xml to parse</param>
    /// <returns>An XmlDocument</returns>
    public XmlDocument Download(String xmlPath)
    {
      try
      {
        // The response is replaced here, so listeners receive a new object and any earlier
        // reference stops updating.
        _response = new ImportEventArgs();
        _response.ProcessedErrors = 0;
        _response.RowCount = 0;
        _response.PendingRows = 0;
        _response.ProcessedOk = 0;
        _response.ProcessedErrors = 0;
        _response.Downloading = true;
        _response.ErrorsList = new List<SqlException>();
        if (OnRowUpdated != null)
        {
          // Listeners are notified before loading so they can show a downloading state for slow or
          // remote paths.
          OnRowUpdated(this, _response);
        }
        var objectXmlDocument = new XmlDocument();
        objectXmlDocument.Load(xmlPath);
        _response.Downloading = false;
        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _response);
        }
        return objectXmlDocument;
      } // try
      catch (Exception Ex)
      {
        _response = new ImportEventArgs();
        _response.ProcessedErrors = 0;
        // A load failure is reported as one failed row, row 1, so listeners see a count of 1 error
        // out of 1.
        _response.RowCount = 1;
        _response.PendingRows = 0;
        _response.ProcessedOk = 0;
        _response.ProcessedErrors = 1;
        _response.ErrorsList = new List<SqlException>();
        ErrorDetail eD = new ErrorDetail();
        eD.DescriptionError = Ex.Message;
        eD.RowNumber = 1;
        _response.ErrorsDetails.Add(eD);
        _response.ProcessedOk = 0;
        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _response);
        }
        // Null tells Import to stop without touching the database.
        return null;
      } // catch
    } // Download

    /// <summary>
    ///     Analize a value to chech if it is valid acording to a set of rules
    /// </summary>
    /// <param name="ColumnDefinition">The rules</param>
    /// <param name="Value">The value to check</param>
    /// <returns>If the value follows the rules string.Empty otherwise returns the descriptive error</returns>
    public String IsValid(ColumnDefinition ColumnDefinition, Object Value)
    {
      // Value.ToString() is called before any null check, so a null value throws here rather than
      // being reported as missing.
      if (String.IsNullOrEmpty(Value.ToString()) && ColumnDefinition.Required)
      {
        return String.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIELD_REQUIRED"), ColumnDefinition.Alias.ToUpper());
      }
      // A limit of 0 or less means no length check.
      if (ColumnDefinition.MaxLength > 0 && Value != null && Value.ToString().Length > ColumnDefinition.MaxLength)
      {
        return String.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_FIELD_TOO_LONG"), ColumnDefinition.Alias.ToUpper());
      }
      return "";
    }

    /// <summary>
    ///   /// Get the  sql field strings concatenated
    /// </summary>
    /// <returns>a string with the SQL fields</returns>
    private String GetSqlFields(int? Type = null)
    {
      String instruction = String.Empty;
      if (Type.HasValue)
      {
        instruction = instruction + (String.IsNullOrWhiteSpace(instruction) ? "" : ",") + ("BLKF_ID_TYPE");
      }

      foreach (KeyValuePair<String, ColumnDefinition> entry in ColumnMatches)
      {
        instruction += String.IsNullOrWhiteSpace(instruction) ? entry.Value.ColumnName : ", " + entry.Value.ColumnName;
      }

      // The column list always ends with origin and, unless Type is given, id type, which must
      // match the order of values produced by GetSqlParams.
      instruction = instruction + (String.IsNullOrWhiteSpace(instruction) ? "" : ",") + ("BKLF_ORIGIN");
      // When Type is given, BLKF_ID_TYPE already appears at the start of the field list.
      if (!Type.HasValue)
      {
        instruction = instruction + (String.IsNullOrWhiteSpace(instruction) ? "" : ",") + ("BLKF_ID_TYPE");
      }
      return instruction;
    }

    /// <summary>
    ///  Get the  sql params strings concatenated
    /// </summary>
    /// <returns>a string with the params </returns>
    private String GetSqlParams(int? Type = null)
    {
      var instruction = "";

      if (Type.HasValue)
      {
        // Type, Origin and IdType are written into the SQL text as literals rather than
        // parameters, so the column list and values list must be built in the same order.
        instruction = instruction + (String.IsNullOrWhiteSpace(instruction) ? "" : ",") + Type;
      }

      foreach (KeyValuePair<String, ColumnDefinition> entry in ColumnMatches)
      {
        // Parameter names are the column names prefixed with @, matching the SqlParameter names
        // added in Import.
        instruction += String.IsNullOrWhiteSpace(instruction) ? "@" + entry.Value.ColumnName : ", @" + entry.Value.ColumnName;
      }
      instruction = instruction + (String.IsNullOrWhiteSpace(instruction) ? "" : ",") + ((int)Origin).ToString();
      if (!Type.HasValue)
      {
        instruction = instruction + (String.IsNullOrWhiteSpace(instruction) ? "" : ",") + IdType;
      }

      return instruction;
    }

    /// <summary>
    /// Gets a Value of the same type as the Column From the Excel or the predefined default
    /// </summary>
    /// <param name="CurrentColumn">The Column Definition to recieve the Cell's value</param>
    /// <param name="CellValue">The Value read from the Cell (pass null for default Value)</param>
    /// <returns>A typed Object to use as a parameter</returns>
    public Object GetValueFromCell(ColumnDefinition CurrentColumn, Object CellValue, XmlNodeList Nodes)
    {
      Object returnvalue;
      try
      {
        // The first non-null delegate wins, in the order EnumTranslation, FindNodesInt,
        // FindNodesDateTime, FindWholeName, FindBirthDate; ColumnType is consulted only when none
        // is set.
        if (CurrentColumn.EnumTranslation != null)
        {
          returnvalue = CurrentColumn.EnumTranslation(CellValue != null ? CellValue.ToString() : "");
        } // if
        else if (CurrentColumn.FindNodesInt != null)
        {
          returnvalue = CurrentColumn.FindNodesInt(Nodes);
        } // else if
        else if (CurrentColumn.FindNodesDateTime != null)
        {
          returnvalue = CurrentColumn.FindNodesDateTime(Nodes);
        } // else if
        else if (CurrentColumn.FindWholeName != null)
        {
          returnvalue = CurrentColumn.FindWholeName(Nodes);
        }// else if
        else if (CurrentColumn.FindBirthDate != null)
        {
          returnvalue = CurrentColumn.FindBirthDate(Nodes);
        }// else if
        else
        {
          switch (CurrentColumn.ColumnType)
          {
            case SqlDbType.DateTime:
            case SqlDbType.DateTime2:
            case SqlDbType.DateTimeOffset:
              // A double is treated as an OLE Automation date, e.g. 45000.5 becomes noon on that
              // day.
              if (CellValue is Double)
              {
                returnvalue = DateTime.FromOADate((Double)CellValue);
              } // if
              else
              {
                if (CellValue is DateTime || CellValue is SqlDateTime)
                {
                  returnvalue = CellValue;
                } // if
                else
                {
                  // A missing or empty value is stored as NULL. Any other value that is neither a
                  // double nor a date must be a string, or the cast throws and the field is
                  // reported as invalid.
                  returnvalue = (CellValue == null || CellValue.ToString().Length == 0) ? (Object)DBNull.Value : DateTime.Parse((string)CellValue);
                } // else
              }  // else

              break;
            case SqlDbType.Char:
            case SqlDbType.NChar:
            case SqlDbType.NText:
            case SqlDbType.NVarChar:
            case SqlDbType.Text:
            case SqlDbType.VarChar:
              // A missing text value becomes an empty string so the Required check can catch it.
              returnvalue = CellValue ?? "";
              break;
            case SqlDbType.Int:
            case SqlDbType.SmallInt:
            case SqlDbType.TinyInt:
              // SmallInt and TinyInt are parsed as Int32, so out-of-range values are rejected only
              // by the database at insert.
              returnvalue = (CellValue == null || CellValue.ToString().Length == 0) ? (Object)DBNull.Value : Int32.Parse(CellValue.ToString());
              break;
            case SqlDbType.BigInt:
              returnvalue = (CellValue == null || CellValue.ToString().Length == 0) ? (Object)DBNull.Value : Int64.Parse(CellValue.ToString());
              break;
            case SqlDbType.Binary:
            case SqlDbType.Bit:
            case SqlDbType.Decimal:
            case SqlDbType.Float:
            case SqlDbType.Image:
            case SqlDbType.Money:
            case SqlDbType.Real:
            case SqlDbType.SmallMoney:
            case SqlDbType.Timestamp:
            case SqlDbType.UniqueIdentifier:
            case SqlDbType.Variant:
            case SqlDbType.VarBinary:
            case SqlDbType.Xml:
            default:
              // Any other column type cannot be imported and always produces an invalid-field
              // error.
              throw new ArgumentOutOfRangeException();
          }
        }
      } // try
      catch (Exception Ex)
      {
        // Every failure is rewrapped with the column alias; the original exception type is lost.
        throw new Exception(String.Format(Resource.String("STR_FRM_BLACKLIST_IMPORT_INVALID_FIELD"), CurrentColumn.Alias.ToUpper(), Ex.Message));
      } // catch

      return returnvalue;
    }

    /// <summary>
    /// Cancels & log an import of a row
    /// </summary>
    /// <param name="ImportEventArgs">The Cancelling Arguments from the Import</param>
    /// <param name="MessageError">The Error Message to add to the logs</param>
    /// <param name="RowNumber"></param>
    public void CancelImport(ImportEventArgs ImportEventArgs, String MessageError, int RowNumber)
    {
      var err = new ErrorDetail();
      // Stored row numbers are 1-based, while currentRow counts from 0.
      err.RowNumber = RowNumber + 1;
      err.DescriptionError = MessageError;
      ImportEventArgs.ErrorsDetails.Add(err);
      // ProcessedOk is reset to 0 on every error, reflecting that a failed import commits nothing.
      ImportEventArgs.ProcessedOk = 0;
    } // CancelImport
    #endregion
    #region Public Methods
    /// <summary>
    /// Import a xml file in dataBase
    /// </summary>
    /// <param name="xmlPath">The path to the XML file</param>
    public void Import(String xmlPath,int? Type = null)
    {
      _response = new ImportEventArgs();
      _response.ProcessedErrors = 0;
      _response.ProcessedOk = 0;
      _response.ErrorsList = new List<SqlException>();
      var currentRow = 0;
      String error = "", deleteSql, insertSql;
      ColumnDefinition currentColumn = null;
      Object value = null, content = null;
      var zError = false;
      var rowError = false;
      var document = Download(xmlPath);
      // An empty or unreadable document leaves the table untouched.
      if (document == null || document.DocumentElement == null)
        return;
      var nodes = document.DocumentElement.SelectNodes(RootNode);
      // Each node matching RootNode is one row; RowCount and PendingRows start at that count.
      if (nodes == null)
        return;
      _response.RowCount = nodes.Count;
      _response.PendingRows = nodes.Count;
      var start = DateTime.Now;
      // BEGIN

      error = "";
      // The delete is limited to this origin so entries imported from other sources stay in the
      // table.
      deleteSql = "DELETE FROM {0} WHERE {1}";
      deleteSql = String.Format(deleteSql, TableName, " 1=1 ");
      // It runs inside the same transaction as the inserts, so a rollback restores the deleted
      // rows.
      deleteSql = deleteSql + " AND ( BKLF_ORIGIN= " + (int)Origin + ");";
      insertSql = "INSERT INTO {0}({1})VALUES({2});";
      // Built once and reused for every row; only parameter values change between executions.
      insertSql = String.Format(insertSql, TableName, GetSqlFields(Type), GetSqlParams(Type));
      using (var dbTrx = new DB_TRX(null))
      {
        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _response);
        }

        using (var cmd = new SqlCommand(deleteSql, dbTrx.SqlTransaction.Connection, dbTrx.SqlTransaction))
        {
          cmd.ExecuteNonQuery();
        }

        using (var cmd = new SqlCommand(insertSql, dbTrx.SqlTransaction.Connection, dbTrx.SqlTransaction))
        {
          foreach (KeyValuePair<String, ColumnDefinition> entry in ColumnMatches)
          {
            cmd.Parameters.Add(new SqlParameter(entry.Value.ColumnName, entry.Value.ColumnType));
          }

          foreach (XmlNode row in nodes)
          {
            // Decremented before processing, so PendingRows already excludes the row being handled
            // when listeners are notified.
            _response.PendingRows--;

            foreach (KeyValuePair<String, ColumnDefinition> entry in ColumnMatches)
            {
              try
              {
                currentColumn = entry.Value;
                content = null;
                value = null;

                var AuxNodes = row.SelectNodes(entry.Key);
                if (AuxNodes.Count > 0)
                {
                  // Only the first node matching the column key supplies the value; further
                  // matches are ignored here, though the whole list still reaches the node-finder
                  // delegates.
                  content = AuxNodes[0].InnerText;
                }
                // An absent element falls back to DefaultValue, but an element that is present and
                // empty keeps its empty text, so the default is not applied to it.
                if (content == null && currentColumn.DefaultValue != null)
                {
                  content = currentColumn.DefaultValue;
                }
                // Conversion failures surface as an exception carrying the column alias, which the
                // catch below records against this row.
                value = GetValueFromCell(currentColumn, content, AuxNodes);
                // Only NVarChar values are upper-cased, formatted and truncated; VarChar, Char and
                // other text types pass through unchanged.
                if (value != null && currentColumn.ColumnType == SqlDbType.NVarChar)
                {
                  value = value.ToString().ToUpperInvariant();
                  if (currentColumn.FormatString != null)
                  {
                    value = currentColumn.FormatString((String)value);
                  } // if
                  // Truncating here means the too-long check in IsValid can never fire for
                  // NVarChar columns; oversize text is silently cut, e.g. 60 characters with
                  // MaxLength 50 keeps the first 50.
                  if (currentColumn.MaxLength > 0 && value.ToString().Length > currentColumn.MaxLength)
                  {
                    value = value.ToString().Substring(0, currentColumn.MaxLength);
                  } // if
                } // if
                
                error = IsValid(currentColumn, value);
                if (!String.IsNullOrEmpty(error))
                {
                  zError = true;
                  rowError = true;

                  CancelImport(_response, error, currentRow);
                } // if
                else
                {
                  // A parameter that fails validation keeps its value from the previous row, which
                  // is harmless only because the row is not executed once rowError is set.
                  cmd.Parameters[currentColumn.ColumnName].Value = value;
                } //else
              } // try
              catch (Exception ex)
              {
                zError = true;
                rowError = true;

                CancelImport(_response, ex.Message, currentRow);
              } // catch
            }

            // rowError is never reset between rows, so after the first failing row no later row is
            // inserted, although they are still validated and reported.
            if (!rowError)
            {
              try
              {
                cmd.ExecuteNonQuery();

                _response.ProcessedOk++;
              } // try
              catch (SqlException ex)
              {
                zError = true;
                rowError = true;

                CancelImport(_response, ex.Message, currentRow);
              } // catch
              catch (Exception ex)
              {
                zError = true;
                rowError = true;

                CancelImport(_response, ex.Message, currentRow);
              } // catch
            }
            // zError is reset per row, so ProcessedErrors counts failing rows, not failing fields;
            // a row with three bad fields adds one.
            if (zError)
            {
              _response.ProcessedErrors++;
            }
            // Elapsed is measured from after the download, so load time is not included.
            _response.Elapsed = DateTime.Now - start;

            if (!String.IsNullOrEmpty(FileOut))
            {
              WriteLog(_response.ToString());
            } // if

            if (OnRowUpdated != null)
            {
              OnRowUpdated(this, _response);
            }
            zError = false;
            currentRow++;
          }
        }

        // Any failure in any row rolls back the delete and all inserts, so the table keeps its
        // previous entries for this origin unless every row succeeds.
        if (rowError)
        {
          dbTrx.Rollback();
        } // if
        else
        {
          dbTrx.Commit();
          // Only a committed import is written to the application log.
          Log.Message(_response.ToString());
        } // else

        // A final notification is sent after commit or rollback, so listeners see the outcome even
        // when nodes is empty.
        if (OnRowUpdated != null)
        {
          OnRowUpdated(this, _response);
        } // if
      }
    } // Importar

    #endregion

  }
  #region public Classes

  public class ImportEventArgs : EventArgs
  {
    public EnumImportProcesType ProcessType { get; set; }

    public int ProcessedErrors { get; set; }
    public int ProcessedWarnings { get; set; }
    public int RowCount { get; set; }
    public int PendingRows { get; set; }
    public string Message { get; set; }
    public List<SqlException> ErrorsList { get; set; }
    public int ProcessedOk { get; set; }
    public TimeSpan Elapsed { get; set; }
    public List<ErrorDetail> ErrorsDetails { get; set; }
    public List<Warning> WarningList { get; set; }

    public bool Downloading { get; set; }
    public ImportEventArgs()
    {
      ErrorsDetails = new List<ErrorDetail>();
      WarningList = new List<Warning>();
    }

    public enum EnumImportProcesType
    {
      NONE = 0,
      READING = 1,
      IMPORTING = 2
    }

    public override string ToString()
    {


      // Shows hundredths of a second, e.g. 1234 ms becomes 01.23; hours beyond 23 wrap because
      // only the Hours component is used.
      var elapsed = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", Elapsed.Hours, Elapsed.Minutes, Elapsed.Seconds, Elapsed.Milliseconds / 10);
      var now = string.Format("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
      string convertProcessTypeToString = string.Empty;
      switch (ProcessType)
      {
        case EnumImportProcesType.READING:
          convertProcessTypeToString = Resource.String("STR_IMPORT_BLACKLIST_RESUME_ACTION_READING_DATA");
          break;
        case EnumImportProcesType.IMPORTING:
          convertProcessTypeToString = Resource.String("STR_IMPORT_BLACKLIST_RESUME_ACTION_IMPORTING_DATA");
          break;
        case EnumImportProcesType.NONE:
          convertProcessTypeToString = "xResource NOT Defined";
          break;
      }
            
      return convertProcessTypeToString + "... " +  string.Format(Resource.String("STR_IMPORT_BLACKLIST_RESUME"), elapsed, RowCount, PendingRows, ProcessedOk, ProcessedErrors,ProcessedWarnings) + " - " + now;
      
    }

  }
  public class ErrorDetail
  {
    public int RowNumber { get; set; }
    public string DescriptionError { get; set; }
  }

  
  public class Warning
  {
    public int RowNumber
    {
      get;
      set;
    }
    public string Message
    {
      get;
      set;
    }
  } // Warning

  /// <summary>
  ///     Values passed to an <see cref="ImportFromXml" />  instance.
  /// </summary>
  public class ColumnDefinition
  {
    /// <summary>
    ///     SQl's coloumn name
    /// </summary>
    public String ColumnName { get; set; }
    /// <summary>
    ///     Used to identify the column in the error messages
    /// </summary>
    public String Alias { get; set; }
    /// <summary>
    ///     The db coloumn type
    /// </summary>
    public SqlDbType ColumnType { get; set; }
    ///     A function to convert enum-int value of the XML field into the DB enum-int
    /// </summary>
    public Func<String, int> EnumTranslation { get; set; }
    ///     A function to convert enum-int value of the XML field into the DB enum-int
    /// </summary>
    public Func<int, int> EnumIntTranslation { get; set; }
    ///     A function to extract an int floating in the XML hierarchy
    /// </summary>
    public Func<XmlNodeList, int> FindNodesInt { get; set; }
    ///     A function to extract an Datetime floating in the XML hierarchy
    /// </summary>
    public Func<XmlNodeList, DateTime> FindNodesDateTime { get; set; }
    ///     A function to transform a type string in the XML hierarchy
    /// </summary>
    public Func<String, String> FormatString { get; set; }
    ///     A function to extract a floating IdNumber in the XML hierarchy
    /// </summary>
    public Func<XmlNodeList, String> FindWholeName { get; set; }
    ///     A function to extract a floating BirthDate in the XML hierarchy
    /// </summary>
    public Func<XmlNodeList, DateTime> FindBirthDate { get; set; }
    ///     If the data to be imported is mandatory
    /// </summary>
    public bool Required { get; set; }
    ///     A maximum in <b>Characters</b> for the string values, 0 indicates no limit
    /// </summary>
    public int MaxLength { get; set; }
    ///     A value to set in case no value is provided
    /// </summary>
    public object DefaultValue { get; set; }
  }
  /// <summary>
  ///     A dictionary with XML case insensitive keys
  /// </summary>
  public class ColumnDictionary : Dictionary<string, ColumnDefinition>
  {
    public void Add(String Key, ColumnDefinition Value)
    {
      // Keys are trimmed and upper-cased, and Import passes the stored key to SelectNodes as an
      // element name, so source XML element names must be upper-case.
      base.Add(Key.Trim().ToUpper(), Value); // converts de Key to upperCase and avoids redundant spaces
    }
  }

  #endregion

}
