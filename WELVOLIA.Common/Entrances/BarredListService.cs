/*
 * Imports barred-person list files into the database and records the outcome. BlackListImport
 * chooses between two paths by a global setting. The extended path looks up the list type row from
 * GetTypes, maps it to a BlackListFileType, and validates, reads and stores the file through
 * BarredListExtendedService. The other path goes through BlacklistImport. In both cases an Info or
 * Error alarm is then written in its own transaction. GetTypes reads the type table inside a
 * DB_TRX, and WriteLog appends single lines to a text file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.Entrances.BarredListExtended;
using WELVOLIA.CommonA;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.Entrances
{
  public class BarredListService
  {
    #region Constants

    private const string GP_BLACKLIST_SERVICE_GROUP = "BlackListService";
    private const string GP_BLACKLIST_SERVICE_ENDPOINT = "API_Endpoint";
    private const string GP_BLACKLIST_SERVICE_KEY = "API_Key";

    #endregion

    #region Public Methods

    /// <summary>
    /// Return a DataTable with the file types and identifier
    /// </summary>
    /// <returns></returns>
    public static DataTable GetTypes(Boolean showSystemLists)
    {
      // Created before the try, so a query failure still returns an empty table with no columns
      // instead of null.
      DataTable _dt_types = new DataTable();
      StringBuilder _sql_sb;

      try
      {
        _sql_sb = new StringBuilder();

        _sql_sb.AppendLine("   SELECT   BKLT_ID_TYPE                      ");
        _sql_sb.AppendLine("          , BKLT_NAME                         ");
        _sql_sb.AppendLine("          , BKLT_MESSAGE                      ");
        _sql_sb.AppendLine("          , BKLT_ENTRANCE_ALLOWED             ");
        _sql_sb.AppendLine("          , BKLT_LIST_SYSTEM                  ");
        _sql_sb.AppendLine("          , BKLT_LIST_TYPE                    ");
        _sql_sb.AppendLine("          , BKLT_DOCT_TYPE                    ");
        _sql_sb.AppendLine("          , BKLT_XML                          ");
        _sql_sb.AppendLine("          , BKLT_FILE_IDENTIFIER_IMPORT       ");
        _sql_sb.AppendLine("     FROM   BLACKLIST_FILE_IMPORTED_TYPE      ");

        // A true value keeps only types whose BKLT_LIST_SYSTEM is null or 0, so system lists are
        // left out; false returns every type, system ones included.
        if (showSystemLists)
        {
          _sql_sb.AppendLine("    WHERE   ISNULL(BKLT_LIST_SYSTEM, 0) = 0   ");
        }

        _sql_sb.AppendLine(" ORDER BY   BKLT_ID_TYPE                      ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlDataAdapter _sql_adap_file_imported_type = new SqlDataAdapter(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection))
          {
            // SqlClient requires a command on a connection with a pending local transaction to be
            // enlisted in that transaction, otherwise Fill throws.
            _sql_adap_file_imported_type.SelectCommand.Transaction = _db_trx.SqlTransaction;
            _sql_adap_file_imported_type.Fill(_dt_types);
          } // using _sql_adap_file_imported
        } // using _db_trx
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _dt_types;
    } // GetTypes

    /// <summary>
    /// Function to map data row to BlackListFileType.
    /// </summary>
    /// <param name="dataRow">The DataRow</param>
    /// <returns>BlackListFileType</returns>
    private static BlackListFileType MapToBlackListFileType(DataRow dataRow)
    {
      // Reads columns by position, so it depends on the SELECT order in GetTypes. DBNull becomes
      // an empty string, so a null entrance flag gives false and a null system or list type gives
      // null. For example, an entrance value of 1 gives true and 0 gives false.
      if (dataRow != null)
      {
        return new BlackListFileType()
        {
          Id = int.TryParse(dataRow.ItemArray[0].ToString(), out var id) ? id : 0,
          Name = dataRow.ItemArray[1].ToString(),
          Description = dataRow.ItemArray[2].ToString(),
          EntranceAllowed = int.TryParse(dataRow.ItemArray[3].ToString(), out var entranceAllowed) ? entranceAllowed == 1 : false,
          ListSystem = int.TryParse(dataRow.ItemArray[4].ToString(), out var listSystem) ? (int?)listSystem : null,
          ListType = int.TryParse(dataRow.ItemArray[5].ToString(), out var listType) ? (int?)listType : null,
          DocType = dataRow.ItemArray[6].ToString(),
          XmlTemplate = dataRow.ItemArray[7].ToString(),
          FileIdentifier = dataRow.ItemArray[8].ToString()
        };
      }

      // A null row gives a null result, and ProcessBarredListExtended then processes nothing.
      return null;
    } // MapToBlackListFileType

    /// <summary>
    /// Process the blacklist import file.
    /// </summary>
    /// <param name="logFiles"></param>
    /// <param name="pathFile"></param>
    /// <param name="typeList"></param>
    /// <param name="origin"></param>
    /// <returns></returns>
    public static bool ProcessBlacklistImport(String logFiles, String pathFile, Int32 typeList, ENUM_BLACKLIST_ORIGIN origin)
    {
      // Any exception from construction or import is swallowed and reported as false, with no
      // logging here.
      try
      {
        BlacklistImport _blackList = new BlacklistImport(logFiles);

        return _blackList.Import(pathFile, typeList, origin.ToString());
      }
      catch
      {
        return false;
      } // try
    } // ProcessBlacklistImport

    /// <summary>
    /// Import the UEBlacklist from the extended layout files.
    /// </summary>
    /// <param name="logFiles"></param>
    /// <param name="pathFile"></param>
    /// <param name="typeList"></param>
    public static void ProcessUEBlacklist(String logFiles, String pathFile, Int32 typeList)
    {
      // Unlike ProcessBlacklistImport, this has no try block, so import exceptions reach the
      // caller.
      ImportFromXml _un_blacklist = new UEBlackListImport(logFiles, typeList);
      _un_blacklist.Import(pathFile);
    }

    /// <summary>
    /// Import the ONU blacklist from the extended layout files.
    /// </summary>
    /// <param name="logFiles"></param>
    /// <param name="pathFile"></param>
    /// <param name="typeList"></param>
    public static void ProcessONUBlacklist(String logFiles, String pathFile, Int32 typeList)
    {
      // Same shape as ProcessUEBlacklist, but with the ONU column mapping.
      ImportFromXml _on_blacklist = new OnuBlackListImport(logFiles, typeList);
      _on_blacklist.Import(pathFile);
    }

    /// <summary>
    /// Process the barred list import file with the extended structure.
    /// It imports the data in the tables blacklist_imported and blacklist_file_imported.
    /// </summary>
    /// <param name="pathFiles"></param>
    /// <param name="typeList"></param>
    /// <returns></returns>
    public static Boolean ProcessBarredListExtended(String pathFiles, Int32 typeList, String logFiles)
    {
      BarredListResult<ValidLayoutResult> _valid_layout_result;
      IList<BarredList> _data;

      Boolean _is_processed;
      DataTable _types;
      DataRow[] _rows;
      DataRow _row_type;
      BlackListFileType _black_list_file_type;

      _is_processed = false;

      // Passing false includes system lists, so any type id can be matched.
      _types = WELVOLIA.Common.Entrances.BarredListService.GetTypes(false);
      // For example, typeList 4 gives the filter "BKLT_ID_TYPE = 4". Only the first matching row
      // is used, and no match leaves the result false.
      _rows = _types.Select(string.Format("BKLT_ID_TYPE = {0}", typeList));
      _row_type = (_rows != null && _rows.Length > 0) ? _rows[0] : null;

      if (_row_type != null)
      {
        _black_list_file_type = MapToBlackListFileType(_row_type);

        if (_black_list_file_type != null)
        {
          if (!string.IsNullOrEmpty(_black_list_file_type.DocType))
          {
            // DocType must be a name of ENUM_BLACKLIST_ORIGIN. Enum.Parse throws for any other
            // text, and with no try here the exception leaves the method.
            if ((ENUM_BLACKLIST_ORIGIN)Enum.Parse(typeof(ENUM_BLACKLIST_ORIGIN), _black_list_file_type.DocType) == ENUM_BLACKLIST_ORIGIN.XML)
            {
              // An XML type without a template is skipped and returns false; it does not fall back
              // to the non-XML path.
              if (!string.IsNullOrEmpty(_black_list_file_type.XmlTemplate))
              {
                using (var _extended_service = new BarredListExtendedService(_black_list_file_type))
                {
                  // GetData and Process run only when the layout check on the same instance
                  // returns Ok; any other result leaves false.
                  _valid_layout_result = _extended_service.IsValidLayoutFromXml(pathFiles, typeList, logFiles);
                  if (_valid_layout_result.Result == ValidLayoutResult.Ok)
                  {
                    //Get data to import 
                    _data = _extended_service.GetData();
                    //Process import into database
                    _is_processed = _extended_service.Process(_data);
                  }
                }
              } 
            }
            else 
            {
              // Non-XML types use the parameterless service and the plain layout check, with the
              // same order of validate, read, store.
              using (var _extended_service = new BarredListExtendedService())
              {
                _valid_layout_result = _extended_service.IsValidLayout(pathFiles, typeList, logFiles);
                if (_valid_layout_result.Result == ValidLayoutResult.Ok)
                {
                  //Get data to import 
                  _data = _extended_service.GetData();
                  //Process import into database
                  _is_processed = _extended_service.Process(_data);
                }
              }
            }
          }
        }
      }

      // True only when Process ran and reported success.
      return _is_processed;
    } // ProcessBarredListExtended

    /// <summary>
    /// Import the barrer list files.
    /// </summary>
    /// <param name="pathFiles"></param>
    /// <param name="typeList"></param>
    /// <param name="logFiles"></param>
    public static bool BlackListImport ( String pathFiles, Int32 typeList, String logFiles, String serviceName = "Unknown" )
    {
      bool _result = false;
      // The extended path first sets the current thread's culture to the GUI language. It is not
      // reset afterwards, so later culture-dependent parsing and formatting on this thread also
      // use it.
      if (WELVOLIA.CommonA.Misc.IsUseBarredListExtended())
      {
        string _previous_culture = Language.GetBralaviaGUILanguage();
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(_previous_culture, false);

        _result = ProcessBarredListExtended(pathFiles, typeList, logFiles);
      }
      else
      {
        // This path always passes the WS origin, whatever the caller.
        _result = WELVOLIA.Common.Entrances.BarredListService.ProcessBlacklistImport(logFiles, pathFiles, typeList, ENUM_BLACKLIST_ORIGIN.WS);
      }

      // Register Alarm
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // The literal holds two backslash characters, so machine SRV1 with the default service
        // name gives SRV1\\Unknown.
        String source_name = Environment.MachineName + "\\\\" + serviceName;

        // An alarm is written and committed whether or not the import succeeded; only the code,
        // message and severity differ.
        if (_result)
        {
          Alarm.Register(AlarmSourceCode.Service, 0, source_name, 196864u, string.Format(Resource.String("STR_BLACKLIST_AUTOMATIC_SERVICE_IMPORT_OK"), pathFiles), AlarmSeverity.Info, WGDB.Now, _db_trx.SqlTransaction);
        }
        else
        {
          Alarm.Register(AlarmSourceCode.Service, 0, source_name, 196865u, string.Format(Resource.String("STR_BLACKLIST_AUTOMATIC_SERVICE_IMPORT_FAIL"), pathFiles), AlarmSeverity.Error, WGDB.Now, _db_trx.SqlTransaction);
        }
        _db_trx.Commit();
      }

      return _result;
    }

    /// <summary>
    /// Method for writing log file
    /// </summary>
    /// <param name="FileOut"></param>
    /// <param name="LogLine"></param>
    public static void WriteLog(String FileOut, String LogLine)
    {
      System.IO.FileStream _fileStream;
      System.IO.StreamWriter _streamWriter;

      // Append creates the file if it is missing. The file is opened outside the try, so a bad
      // path or a locked file throws to the caller, while write errors are swallowed after both
      // streams are closed.
      _fileStream = new System.IO.FileStream(FileOut, System.IO.FileMode.Append, System.IO.FileAccess.Write);
      _streamWriter = new System.IO.StreamWriter(_fileStream);

      try
      {
        // A null line still writes an empty line.
        _streamWriter.WriteLine(LogLine == null ? "" : LogLine);
        _streamWriter.Close();
        _fileStream.Close();
      }
      catch
      {
        _streamWriter.Close();
        _fileStream.Close();
      }
    }

    #endregion
  } // BarredListService
}
