//------------------------------------------------------------------------------
// 
//   MODULE NAME:   EGMsImport.cs
// 
//   DESCRIPTION: EGM import from excel/csv files usefull routines
// 
//------------------------------------------------------------------------------

using System;
using System.Data;
using System.Text;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using SpreadsheetGear;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using WELVOLIA.Common.TITO;
using static WELVOLIA.Common.Terminal;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  /// <summary>
  /// EGMsImport reads a terminal spreadsheet into DataTables shaped like the TERMINALS table and
  /// reports progress along the way. ExcelGetEgms is the entry point. It takes the first worksheet
  /// and maps each header to a database column through the localized EGMImportMap_ resources. It
  /// converts each cell with CheckCell, completes the row from the database with CheckRow and
  /// GetTerminalData, and returns accepted rows, warnings and duplicates as one DataSet. Progress
  /// and summaries go to the OnRowUpdated event and, through WriteLog, to the log file given to the
  /// constructor.
  /// </summary>
  public class EGMsImport
  {
    //Definition of managed columns
    public String[] m_Excel_cols;
    public String[] m_DB_cols;

    //Flat constants defined in DB
    public const string PROMO_NR_NAME = "Importación - No Redimible";
    public const string PROMO_RE_NAME = "Importación - Redimible";
    public const string RECYCLED_FLAG_TRACK_DATA = "-RECYCLED-";
    private const string TERMINALS_TABLE_NAME = "TERMINALS";
    private const string SCHEMA_TERMINALS_TABLE_NAME = "TERMINALS";

    //Private values
    private int m_egms_count = 0;
    private int m_egms_clients = 0;
    /// <summary>
    /// Next temporary id for rows that take the CheckRow creation path. It starts at -1000 and
    /// drops by one per created row (-1000, -1001, ...), so these ids stay negative, apart from the
    /// positive ids the update path requires.
    /// </summary>
    private int m_terminal_id = -1000;
    /// <summary>
    /// Catalog used by CheckCell to turn descriptions into ids; ExcelGetEgms replaces it with the
    /// caller's table before any row is read. Rows are matched on CatalogType and Description, and
    /// the id is read from the third column (ItemArray[2]), so the caller's catalog must keep that
    /// column order.
    /// </summary>
    private DataTable m_dt_catalog = new DataTable();

    /// <summary>
    /// m_file_path is set by ExcelGetEgms. m_file_out is the log file that WriteLog opens in append
    /// mode on every call.
    /// </summary>
    public string m_file_path;
    public string m_file_out;
    string m_culture;
    /// <summary>
    /// m_cuim is 1 when the EGM/MachineId.Name general parameter is set, otherwise 0. It is added
    /// to EXCEL_COLUMNS_NUMBER, so in that case every data row must span 51 columns instead of 50.
    /// m_rows holds the number of data rows of the last sheet read and feeds the incorrect-row
    /// count of the final summary.
    /// </summary>
    int m_cuim = 0;
    int m_rows = 0;

    private const int FIRST_DATA_ROW = 1;
    private const int COLUMN_NAMES_ROW = 0;
    private const int NUMBER_RETRIES_BATCH_DECREASE = 2;
    private const double DECREASE_VALUE_BATCH = 0.1;
    private string[] EGM_FIELDS = { "TLC_TERMINAL_ID", "TE_BASE_NAME" };
    /// <summary>
    /// Column count every data row is checked against, plus m_cuim. GetEgmsTable also reuses it as
    /// the maximum length of the pg_game_name column.
    /// </summary>
    private const int EXCEL_COLUMNS_NUMBER = 50;

    /// <summary>
    /// Only stores the log path and decides m_cuim. Because the general parameter is read here, the
    /// expected column count stays fixed for the lifetime of the instance.
    /// </summary>
    public EGMsImport(string LogFile)
    {
      this.m_file_out = LogFile;
      if (!string.IsNullOrEmpty(GeneralParam.GetString("EGM", "MachineId.Name")))
      {
        this.m_cuim = 1;
      }
    }

    #region "NEW CHANGES"

    /// <summary>
    /// Returns false, with Egms null, when the file does not exist or the workbook cannot be opened
    /// or read. Otherwise it returns true, and Egms holds the tables "egms" (rows to write),
    /// "errors" and "duplicate", each with a row number and a message. A row failing any check is
    /// skipped and reported in "errors", so true does not mean every row was accepted. The culture
    /// argument selects the resource language used to map the headers from column 2 onward.
    /// </summary>
    public bool ExcelGetEgms(String FilePath, DataTable Catalog, out DataSet Egms, out DataTable warningsInDocumentType, String culture = "es-ES")
    {
      Egms = null;

      warningsInDocumentType = new DataTable();
      warningsInDocumentType.TableName = "WarningsInDocumentType";
      warningsInDocumentType.Columns.Add("Document", typeof(String));
      warningsInDocumentType.Columns.Add("DocumentType", typeof(String));
      warningsInDocumentType.Columns.Add("DocumentNumber", typeof(String));
      warningsInDocumentType.Columns.Add("Info", typeof(String));
      warningsInDocumentType.Columns.Add("Row", typeof(Int32));

      this.m_file_path = FilePath;

      //Messages
      String nTS = Resource.String("STR_AC_IMPORT_SEPARATOR");
      String nCR = "\r\n";
      String nMsgBegin = Resource.String("STR_TE_IMPORT_START2");

      // The start banner is logged before the file check, so a missing file still leaves this
      // line. WriteLog opens its stream outside its own try, so an unusable log path throws out of
      // this method.
      WriteLog(nTS + nCR + nMsgBegin + WGDB.Now.ToString());

      // CheckCell reads the catalog from the field, so it has to be stored before the row loop
      // starts.
      m_dt_catalog = Catalog;

      //Local variables
      String wMessage;
      SpreadsheetGear.IWorkbook wExcelBook = null;
      SpreadsheetGear.IWorksheet wExcelSheet = null;
      SpreadsheetGear.IRange wExcelRange = null;
      object[,] wExcelValues;

      DataTable wDTEgm;
      DataTable wWarnings;
      DataTable wNoChanges;

      DataRow wRow;
      DataRow wNewRow;
      Int32 wForRows;
      Int32 wForCols;

      // Verifying file exists.
      if (!File.Exists(FilePath))
      {
        // Egms stays null on this exit; warningsInDocumentType has already been created with its
        // columns.
        return false;
      }

      wWarnings = new DataTable("errors");
      wNoChanges = new DataTable("duplicate");

      // Both tables share the (row, message) layout. "errors" collects rejected rows and cell
      // warnings. "duplicate" collects rows whose terminal id was already taken by an earlier row
      // of the same sheet.
      wWarnings.Columns.Add("row", typeof(Int32));
      wWarnings.Columns.Add("message", typeof(String));

      wNoChanges.Columns.Add("row", typeof(Int32));
      wNoChanges.Columns.Add("message", typeof(String));

      CultureInfo wCultureInfo;
      wCultureInfo = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
      this.m_culture = culture;

      try
      {
        //Opening book
        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
        // Only the first worksheet is read. The block of cells is taken from
        // UsedRange.CurrentRegion, turned into an address, and read back as one range.
        wExcelBook = SpreadsheetGear.Factory.GetWorkbook(FilePath);

        wExcelSheet = wExcelBook.Worksheets[0];
        wExcelRange = wExcelSheet.UsedRange.CurrentRegion;
        String wExcleSheetRange = wExcelRange.GetAddress(false, false, 
                                  SpreadsheetGear.ReferenceStyle.R1C1, false, null);
        wExcelRange = wExcelSheet.Range[wExcleSheetRange];

        // The copy is zero-based: row 0 holds the headers and rows 1 to GetLength(0)-1 hold data.
        // Columns 0 and 1 are the terminal id and the external request id. Empty cells come back
        // as null, and CheckCell casts date cells to Double, so it relies on dates arriving as
        // serial numbers.
        wExcelValues = (object[,])wExcelRange.Value;

        // Storing to make more readable the code..
        Int32 ExcelFirstRow = 1; //Fila de títulos
        // ExcelLastRow is the last index, which equals the number of data rows. A sheet with a
        // header and 10 data rows gives GetLength(0) = 11, ExcelLastRow = 10 and m_rows = 10.
        Int32 ExcelLastRow = wExcelValues.GetLength(0) - 1;

        Int32 ExcelFirstColumn = 0;
        Int32 ExcelLastColumn = wExcelValues.GetLength(1) - 1;

        // GetEgmsTable, called next, builds the empty "egms" table from the TERMINALS schema plus
        // extra columns. Every new row comes from it, so columns the sheet does not carry keep the
        // defaults set there.
        this.m_rows = ExcelLastRow;

        //Init Dataset format
        GetEgmsTable(out wDTEgm);

        //**************************
        //VALIDATION DATA FROM EGM EXCEL
        //**************************

        for (wForRows = ExcelFirstRow; wForRows <= ExcelLastRow; wForRows++)
        {
          // rowNo is the 1-based sheet row shown in messages: data index 1 is sheet row 2, because
          // sheet row 1 holds the headers.
          var rowNo = wForRows + 1;
          //Progress bars
          if (this.OnRowUpdated != null)
          {
            // Progress is reported every 2000 data rows and on the last row. For example, 4500
            // data rows give events at indexes 2000, 4000 and 4500, and the last event leaves out
            // the errors-found-so-far line.
            if (wForRows == ExcelLastRow || (wForRows % 2000) == 0)
            {
              EGMImportEventArgs _arguments = new EGMImportEventArgs();
              _arguments.Message =
                  "\r\n"
                  + Resource.String("STR_AC_IMPORT_PROCESSING")
                  + Resource.String("STR_AC_IMPORT_READ_EGMS")
                  + rowNo;
              if (wForRows != ExcelLastRow)
                _arguments.Message += "\r\n" + Resource.String("STR_AC_IMPORT_PROCESSING") + Resource.String("STR_AC_IMPORT_READ_ERRORS_FOUND") + wWarnings.Rows.Count;

              _arguments.Row_count = ExcelLastRow;
              _arguments.Pending_rows = ExcelLastRow - wForRows;

              if (_arguments.Pending_rows <= 0)
                _arguments.State = IMPORT_STATES.STATE_1;
              else
                _arguments.State = IMPORT_STATES.STATE_1;

              WriteLog(_arguments.Message);
              this.OnRowUpdated(this, _arguments);
            }
          }


          try
          {
            // Each row starts from a fresh NewRow of the egms table with CRUD "I", which
            // GetTerminalData switches to "U". The row is attached to the table only at the end,
            // after every check has passed.
            wNewRow = wDTEgm.NewRow();
            Boolean wEGMIsUpd = false;
            wNewRow["CRUD"] = "I";

            //Preparing default values
            wNewRow["TE_MASTER_ID"] = wNewRow["TE_TERMINAL_ID"];
            // In TITO mode the cashable, promo, redemption and truncate flags start at 0. For
            // existing terminals, GetTerminalData later overwrites redemption and truncate with
            // the stored values whenever those are not null.
            if (TITO.Utils.IsTitoMode())
            {
              wNewRow["TE_ALLOWED_CASHABLE_EMISSION"] = 0;
              wNewRow["TE_ALLOWED_PROMO_EMISSION"] = 0;
              wNewRow["TE_ALLOWED_REDEMPTION"] = 0;
              wNewRow["TE_ALLOW_TRUNCATE"] = 0;
            }

            // The column count is checked per row, so a sheet with a wrong layout reports the same
            // warning on every data row. With m_cuim = 0 the sheet needs exactly 50 columns
            // (ExcelLastColumn = 49), and the message is given the last index rather than the
            // count.
            if (ExcelLastColumn + 1 != EXCEL_COLUMNS_NUMBER + m_cuim)
            {
              wMessage = Resource.String("STR_TE_EXCEL_BAD_FORMATED", ExcelLastColumn, EXCEL_COLUMNS_NUMBER + m_cuim);
              wWarnings.Rows.Add(new object[] { rowNo, wMessage });
              continue;
            }

            Int32 wTE_TERMINAL_ID;
            // When column 0 is not an integer, the id is looked up from column 1. GetTerminalId
            // returns -1 when nothing is found, and that value then fails the existence check.
            // When both columns are given they must point at the same terminal, e.g. id 12
            // together with an external id stored on terminal 15 is rejected.
            Boolean wTE_TERMINAL_ID_Success = Int32.TryParse(wExcelValues[wForRows, 0]?.ToString(), out wTE_TERMINAL_ID);
            String wTE_EXTERNAL_REQUEST_ID = wExcelValues[wForRows, 1]?.ToString();

            if (!wTE_TERMINAL_ID_Success)
            {
              wTE_TERMINAL_ID = GetTerminalId(wTE_EXTERNAL_REQUEST_ID);
            }
            else if (!String.IsNullOrEmpty(wTE_EXTERNAL_REQUEST_ID) && wTE_TERMINAL_ID != GetTerminalId(wTE_EXTERNAL_REQUEST_ID))
            {
              wMessage = Resource.String("STR_TE_TERMINAL_ID_AND_EXTERNAL_REQUEST_ID_DONT_MACH", wTE_TERMINAL_ID, GetTerminalId(wTE_EXTERNAL_REQUEST_ID));
              wWarnings.Rows.Add(new object[] { rowNo, wMessage });
              continue;
            }

            wNewRow["te_terminal_id"] = wTE_TERMINAL_ID;
            // A missing external request id is stored as an empty string rather than DBNull.
            // GetData therefore still fills it from the stored terminal.
            wNewRow["te_external_request_id"] = wTE_EXTERNAL_REQUEST_ID ?? "";

            // Only a positive id that exists in TERMINALS continues; every other row is reported
            // as not existing. From here on wEGMIsUpd is true, so empty cells become DBNull and
            // CheckRow takes its update path. TerminalExists has no try of its own, so a database
            // error lands in the per-row catch below.
            wEGMIsUpd = (wTE_TERMINAL_ID > 0 && TerminalExists(wTE_TERMINAL_ID));

            if (!wEGMIsUpd)
            {
              wMessage = Resource.String("STR_BRALAVIA_BUSINESS_TERMINAL_TERMINAL_NOT_EXIST");
              wWarnings.Rows.Add(new object[] { rowNo, wMessage });
              continue;
            }

            // The first header cell must map through the GUI language's resources, while the other
            // headers map through the culture argument. A sheet whose headers are in another
            // language is therefore rejected on every row.
            if (!ValidateCultureExcel(wExcelValues[0, 0].ToString()))
            {
              wMessage = Resource.String("STR_BRALAVIA_BUSINESS_TERMINAL_DIFFERNT_LANGUAGE_GUI_EXCEL");
              wWarnings.Rows.Add(new object[] { rowNo, wMessage });
              continue;
            }

            //Load of respective columns
            for (wForCols = ExcelFirstColumn + 2; wForCols <= ExcelLastColumn; wForCols++)
            {
              // Columns 0 and 1 were handled above, so mapping starts at index 2. Each header in
              // row 0 is mapped to a database column name by GetEgmsColumName. An empty or
              // unmapped header gives an empty name, and that column is skipped without a warning.
              String _Columname = String.Empty;
              if (wExcelValues[0, wForCols] != null)
              {
                _Columname = GetEgmsColumName(wExcelValues[ExcelFirstRow - 1, wForCols].ToString(), culture);
              }

              if (!String.IsNullOrEmpty(_Columname))
              {
                Object _Value = wExcelValues[wForRows, wForCols];

                // Any mapped column whose name contains "name", such as te_base_name, is
                // upper-cased. This happens before CheckCell, so a name that is too long is
                // truncated after upper-casing.
                if (_Columname.Contains("name") && _Value != null)
                    _Value = _Value.ToString().ToUpper();

                Boolean _ColWarning;
                String _ColMessage;
                // GetTableColumn returns null with a warning when the mapped name is not a column
                // of the egms table. For a found column, CheckCell sets the warning outputs again,
                // so only its result decides whether a warning is added. An empty cell becomes
                // DBNull here, which GetTerminalData later reads as "take the stored value".
                System.Data.DataColumn _CurrentCol = GetTableColumn(wDTEgm, "Egms", _Columname, out _ColWarning, out _ColMessage);
                if (_CurrentCol != null)
                {
                  if (wEGMIsUpd && _Value == null)
                    wNewRow[_Columname] = DBNull.Value;
                  else
                    wNewRow[_Columname] = CheckCell(_Value, _CurrentCol, out _ColWarning, out _ColMessage);
                }

                // A warned cell keeps the value CheckCell returned (truncated text, -1000,
                // WGDB.MinDate or 0), so the row can still be accepted. Each warning is logged and
                // raised as its own event.
                if (_ColWarning)
                {
                  wWarnings.Rows.Add(new object[] { rowNo, _ColMessage });

                  if (this.OnRowUpdated != null)
                  {
                    EGMImportEventArgs _arguments = new EGMImportEventArgs();
                    _arguments.Message = "\r\n" + Resource.String("STR_AC_IMPORT_ROW") + rowNo + " " + _ColMessage;
                    _arguments.Row_count = ExcelLastRow;
                    _arguments.Pending_rows = ExcelLastRow - wForRows;

                    if (_arguments.Pending_rows <= 0)
                      _arguments.State = IMPORT_STATES.STATE_1;
                    else
                      _arguments.State = IMPORT_STATES.STATE_1;

                    WriteLog(_arguments.Message);
                    this.OnRowUpdated(this, _arguments);
                  }
                }
              }
            }

            // For updates CheckRow fills missing data and answers false only when the terminal
            // data cannot be read. The required-field errors are only raised on the creation path.
            if (CheckRow(ref wNewRow, wDTEgm.Columns, rowNo, wWarnings, wEGMIsUpd))
            {
              // Verify Duplicated Data //

              if (wDTEgm.Rows.Count == 0 || !FindEGMDuplicate(wDTEgm, wNewRow["te_terminal_id"].ToString()))
              {
                // Duplicates are decided on te_terminal_id among rows already accepted from this
                // sheet. The first row for a terminal is kept and later ones go to "duplicate",
                // which records the zero-based index wForRows, one less than the rowNo used in
                // "errors".
                wDTEgm.Rows.Add(wNewRow);
              }
              else
              {
                wMessage = Resource.String("STR_TE_IMPORTED_XLS_DUP", wNewRow["te_terminal_id"].ToString());
                wNoChanges.Rows.Add(new object[] { wForRows, wMessage });
              }
            }
            else
            {
              // A false CheckRow result is reported with the same bad-format text as the
              // column-count check. The actual cause, a failed GetTerminalData or a missing
              // required field, appears only in the application log or in earlier "errors" rows.
              wMessage = Resource.String("STR_TE_EXCEL_BAD_FORMATED", ExcelLastColumn, EXCEL_COLUMNS_NUMBER + m_cuim);
              wWarnings.Rows.Add(new object[] { rowNo, wMessage });
            }
          }
          catch (Exception _ex)
          {
            // Any exception inside a row only rejects that row, and the loop goes on. This covers
            // database errors, catalog descriptions without a match rethrown by CheckCell, and
            // values the DataRow cannot store. Messages containing the .NET format-exception text
            // are replaced by the generic data-format resource; all others are shown as they are.
            Log.Error("Error  >> Welvolia.CommonA.EGMsImport  >> ExcelGetEgms");
            Log.Error(_ex.ToString());

            if (_ex.Message.ToUpper().Contains("Input string was not in a correct format".ToUpper()))
            {
              wWarnings.Rows.Add(new object[] { rowNo, Resource.String("STR_AC_IMPORT_DATA_FORMAT") });
            }
            else
            {
              wWarnings.Rows.Add(new object[] { rowNo, _ex.Message });
            }
          }
        }// for(row)

      }// try for open and read workbook excel
      catch (Exception)
      {
        // Release resources
        CloseBookObjects(ref wExcelBook, ref wExcelSheet, ref wExcelRange);

        // This catch covers opening and reading the workbook. The finally block calls
        // CloseBookObjects again, which does nothing the second time because the first call set
        // the references to null. The culture is restored here because the return skips the normal
        // restore below.
        Thread.CurrentThread.CurrentCulture = wCultureInfo;
        return false;
      }
      finally
      {
        // Release resources
        CloseBookObjects(ref wExcelBook, ref wExcelSheet, ref wExcelRange);
      }

      Thread.CurrentThread.CurrentCulture = wCultureInfo;

      // The three tables are added in this order and are read back by name: "egms", "errors" and
      // "duplicate".
      Egms = new DataSet();
      Egms.Tables.Add(wDTEgm);
      Egms.Tables.Add(wWarnings);
      Egms.Tables.Add(wNoChanges);

      Int32 wTERMINALS_ADD = 0;
      Int32 wTERMINALS_EXIST = 0;

      for (int i = 0; i < Egms.Tables["duplicate"].Rows.Count; i++)
      {
        wTERMINALS_EXIST++;
      }

      // Rows added through Rows.Add stay in the Added state, so every accepted row counts as
      // added. The count only runs when OnRowUpdated has a subscriber; without one, wTERMINALS_ADD
      // stays 0 and the logged summary reports every data row as incorrect.
      for (int i = 0; i < Egms.Tables["egms"].Rows.Count; i++)
      {
        wRow = Egms.Tables["egms"].Rows[i];

        if (this.OnRowUpdated != null)
        {
          if (wRow.RowState != DataRowState.Unchanged)
          {
            wTERMINALS_ADD++;
          }
          else
          {
            wTERMINALS_EXIST++;
          }
        }
      }

      EGMImportEventArgs _trx_arguments = new EGMImportEventArgs();
      // "Incorrect" is data rows minus accepted rows, so duplicates count as incorrect. For
      // example, 10 data rows with 7 accepted and 1 duplicate show 7 correct and 3 incorrect. The
      // error count is the row count of "errors", which can exceed the rejected rows because one
      // row can add several cell warnings.
      _trx_arguments.Message = "\r\n" + Resource.String("STR_TE_IMPORT_CORRECT_ROWS") + wTERMINALS_ADD +
                               "\r\n" + Resource.String("STR_TE_IMPORT_INCORRECT_ROWS") + (this.m_rows - wTERMINALS_ADD) +
                               "\r\n" + Resource.String("STR_AC_IMPORT_ERRORS_FOUND") + Egms.Tables["errors"].Rows.Count;
      _trx_arguments.State = IMPORT_STATES.ENDED;
      // Row_count and Pending_rows of the final event carry m_egms_count and m_egms_clients, not
      // the counts computed above.
      _trx_arguments.Row_count = this.m_egms_count;
      _trx_arguments.Pending_rows = this.m_egms_clients;

      WriteLog(_trx_arguments.Message);
      if (this.OnRowUpdated != null)
      {
        this.OnRowUpdated(this, _trx_arguments);
      }

      return true;
    }

    #endregion

    #region "CatalogEnum - Enumerators"
    /// <summary>
    /// Catalog types used to look up descriptions in the catalog table
    /// </summary>
    private enum CatalogEnum
    {
      /// <summary>
      /// These numbers are written into the DataTable.Select filters in CheckCell. They must equal
      /// the CatalogType values of the catalog table passed to ExcelGetEgms, e.g. Banks filters on
      /// CatalogType = 13.
      /// </summary>
      GameTypes = 0,
      Providers = 1,
      Models = 2,
      Vendors = 3,
      ContractTypes = 4,
      Status = 5,
      Currencies = 6,
      SingleDenominations = 7,
      MultiDenominations = 8,
      CommunicationTypes = 9,
      MeterDeltas = 10,
      Aceptor = 11,
      Areas = 12,
      Banks = 13,
      Blocked = 14,
      AFTEnabled = 15,
      GameNames = 16,
      Zones = 17,
      TermialTypes = 18,
      CounterTypes = 19
    }
    #endregion

    #region PRIVATE FUNCTIONS
    /// <summary>
    /// Search GetEgmsColumName from current language or if it fails it is taken from the parent language
    /// Or get excel columname from Ids resources by TerminalsReport.EgmImportMap_ columname
    /// </summary>
    /// <param name="ExcelColName"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    private static string GetEgmsColumName(string ExcelColName, string culture = "es-ES")
    {
      try
      {
        // The search runs over resource values, not keys. The header is trimmed and upper-cased
        // and compared with each upper-cased value, and the first match whose key contains
        // EGMImportMap_ returns the text after that prefix. For example, a header " nombre "
        // matches a resource EGMImportMap_te_base_name whose value is "Nombre" and yields
        // "te_base_name". An invalid culture or failed resource load is logged and gives "".
        string wvalname = ExcelColName.Trim().ToUpper();
        IDictionary<string, string> r = null;
        CultureInfo current = CultureInfo.GetCultureInfo(culture);
        //First the current culture is aggregated to the list
        r = Resource.GetResources(current);
        //Then the neutral culture is aggregated
        if (current.Parent != null)
        {
          // Resources of the requested culture come first, and the parent culture only adds keys
          // that are still missing, so a specific culture overrides its neutral parent. "es" is
          // used only when the merged set is empty.
          foreach (KeyValuePair<string, string> param in Resource.GetResources(current.Parent))
          {
            if (!r.ContainsKey(param.Key))
              r.Add(param);
          }
        }
        //if no resources is found the gui culture is formed by default
        if (r == null || r.Count == 0)
        {
          r = Resource.GetResources(CultureInfo.GetCultureInfo("es"));
        }
        if (r != null)
        {
          foreach (var Resources in r)
          {
            if (Resources.Value.ToUpper() == wvalname)
            {
              // The pattern is unanchored and case-sensitive, so the key must contain
              // "EGMImportMap_" with exactly this casing. A key whose value matches but lacks the
              // prefix is passed over and the search continues. When several keys share the header
              // text, dictionary enumeration order decides which one wins.
              string pattern1 = "EGMImportMap_(?<value>.*)";
              Regex rx = new Regex(pattern1);
              Match m1 = rx.Match(Resources.Key.ToString());
              if (m1.Groups["value"].Success)
              {
                return m1.Groups["value"].Value.ToString();
              }
            }
          }
        }
        else
        {
          return string.Empty;
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("The resources for the language {0} was not found. Exception: {1}", culture, ex.Message));
        return "";
      }
      return "";
    }

    /// <summary>
    /// Get excel columname from Ids resources by TerminalsReport.EgmImportMap_ columname                                   
    /// </summary>
    /// <param name="DBColName"></param>
    /// <returns></returns>
    private String GetExcelColName(string DBColName)
    {
      try
      {
        // This is the reverse lookup, used only to name columns in messages, always in the GUI
        // language. It looks for the key EGMImportMap_ plus the column, compared
        // case-insensitively (e.g. te_bank_id looks for EGMIMPORTMAP_TE_BANK_ID), and returns its
        // value. It returns "" when no key matches, so such messages show no column name.
        string wdbcolname = DBColName.Trim().ToUpper();
        IDictionary<string, string> r = null;
        CultureInfo current = CultureInfo.GetCultureInfo(WELVOLIA.CommonA.Misc.GetGuiLanguage());
        //First the current culture is aggregated to the list
        r = Resource.GetResources(current);
        //Then the neutral culture is aggregated
        if (current.Parent != null)
        {
          foreach (KeyValuePair<string, string> param in Resource.GetResources(current.Parent))
          {
            if (!r.ContainsKey(param.Key))
              r.Add(param);
          }
        }
        //if no resources is found the gui culture is formed by default
        if (r == null || r.Count == 0)
        {
          r = Resource.GetResources(CultureInfo.GetCultureInfo("es"));
        }
        if (r != null)
        {
          foreach (var Resources in r)
          {
            if (Resources.Key.ToString().ToUpper() == "EGMIMPORTMAP_" + wdbcolname)
            {
              return Resources.Value.ToString();
            }
          }
          return "";
        }
        else
        {
          return string.Empty;
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("The resources for the language {0} was not found. Exception: {1}", WELVOLIA.CommonA.Misc.GetGuiLanguage(), ex.Message));
        return "";
      }
    }

    /// <summary>
    /// Return void datatable with with columns format
    /// </summary>
    /// <param name="EgmsTable"></param>
    /// <returns></returns>
    private Boolean GetEgmsTable(out DataTable EgmsTable)
    {
      // The table is built in three steps, each in its own try. FillSchema copies the TERMINALS
      // column structure, INFORMATION_SCHEMA supplies the database defaults, and fixed defaults
      // plus extra columns are added. Failures are only logged, so the caller may get a table with
      // fewer or no columns. The method returns false on every path, and ExcelGetEgms uses only
      // the out table.
      DataTable wDTInfoSchema = new DataTable();
      DataColumn wColumn;

      EgmsTable = new DataTable("egms");

      try
      {
        // SQL Command to get TERMINALS Table
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (var _sql_cmd = new SqlCommand("SELECT * FROM " + TERMINALS_TABLE_NAME, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (var _da = new SqlDataAdapter(_sql_cmd))
            {
              // FillSchema with SchemaType.Source reads column metadata without loading any rows.
              // The MaxLength it sets is the length CheckCell truncates strings to.
              _da.FillSchema(EgmsTable, System.Data.SchemaType.Source);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(" EGMsImport >> GetEgmsTable >> Getting TERMINALS info");
        Log.Error(ex.ToString());
      }

      try
      {
        // SQL Command to get TERMINALS Schema
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // COLUMN_DEFAULT holds the text of each default expression as SQL Server stores it,
          // usually wrapped in parentheses, and NULL for columns without a default.
          using (var _sql_cmd = new SqlCommand("SELECT COLUMN_NAME, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + SCHEMA_TERMINALS_TABLE_NAME + "'", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (var _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(wDTInfoSchema);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(" EGMsImport >> GetEgmsTable >> Getting TERMINALS SCHEMA");
        Log.Error(ex.ToString());
      }

      try
      {
        // Setting Needed Columns
        foreach (System.Data.DataColumn column in EgmsTable.Columns)
        {
          // AUTOINCREMENTS
          if (column.ColumnName.ToUpper() == "TE_TERMINAL_ID")
            column.AutoIncrement = true;

          // NOT NULLABLE BUT NEEDS DEFAULT VALUE
          if (column.ColumnName.ToUpper() == "TE_TYPE")
            column.DefaultValue = (int)1;

          // NOT NULLABLE BUT NEEDS DEFAULT VALUE
          if (column.ColumnName.ToUpper() == "TE_ACTIVE")
            column.DefaultValue = (int)1;

          // TE_TERMINAL_ID is made AutoIncrement above, so new rows get a generated id until
          // ExcelGetEgms writes the sheet's id over it. The fixed defaults in this chain are
          // assigned first. The database default read after them replaces any of them whenever
          // COLUMN_DEFAULT is not null.
          if (column.ColumnName.ToUpper() == "TE_TERMINAL_TYPE")
            column.DefaultValue = (int)(-2);

          if (column.ColumnName.ToUpper() == "TE_ACTIVATION_DATE")
            column.DefaultValue = WGDB.Now;

          if (column.ColumnName.ToUpper() == "TE_WXP_REPORTED")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_WXP_REPORTED_STATUS_DATETIME")
            column.DefaultValue = WGDB.Now;

          if (column.ColumnName.ToUpper() == "TE_WXP_REPORTED_STATUS")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_SAS_FLAGS_USE_SITE_DEFAULT")
            column.DefaultValue = (int)(-1);  // Enabled

          if (column.ColumnName.ToUpper() == "TE_CHANGE_ID")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_TRANSFER_STATUS")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_LAST_GAME_PLAYED_ID")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_COIN_COLLECTION")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_TITO_HOST_ID")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_SAS_FLAGS2")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_SAS_FLAGS2_USE_SITE_DEFAULT")
            column.DefaultValue = (int)(-1); // Enabled

          if (column.ColumnName.ToUpper() == "TE_SAS_FLAGS3")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_SAS_FLAGS3_USE_SITE_DEFAULT")
            column.DefaultValue = (int)(-1); // Enabled

          if (column.ColumnName.ToUpper() == "TE_SAS_FLAGS4")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_SAS_FLAGS4_USE_SITE_DEFAULT")
            column.DefaultValue = (int)(-1); // Enabled

          if (column.ColumnName.ToUpper() == "TE_SEQUENCE_ID")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_EQUITY_PERCENTAGE")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_EQUITY_PERCENTAGE_2")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_EQUITY_FIXED_AMOUNT")
            column.DefaultValue = (int)0;

          if (column.ColumnName.ToUpper() == "TE_COLLECT_TAX")
            column.DefaultValue = (int)1;

          // OTHER DEFAULT VALUES
          Object _value_column = wDTInfoSchema.Select("column_name = '" + column.ColumnName + "'")[0]["column_default"];

          // Datetime columns with a database default get WGDB.Now as of the moment the table is
          // built. Other defaults have parentheses stripped from both ends, e.g. "((0))" becomes
          // "0", and DefaultValue converts that text to the column type. Text it cannot convert
          // throws, is logged, and leaves the earlier default. The [0] above assumes every column
          // has a schema row; otherwise it throws, and the outer catch skips the extra columns.
          if (_value_column != System.DBNull.Value)
          {
            if (column.DataType.ToString() == "System.DateTime")
            {
              column.DefaultValue = WGDB.Now;
            }
            else
            {
              try
              {
                column.DefaultValue = _value_column.ToString().Trim(new char[] { '(' }).Trim(new char[] { ')' });
              }
              catch (Exception ex)
              {
                Log.Error(" EGMsImport >> GetEgmsTable >> Putting columns default values");
                Log.Error(ex.ToString());
              }
            }
          }
        }

        // Pre-Calculated Columns
        EgmsTable.Columns.Add("EXCEL_ROW", System.Type.GetType("System.Int32"));

        // Extra columns not taken from TERMINALS. EXCEL_ROW is filled by CheckRow with the sheet
        // row and CRUD holds "I" or "U". ar_area_id and ar_smoking are converted through the
        // catalog by CheckCell, and bk_shape_code takes one character, so a longer cell is
        // truncated with a warning.
        var _colPG_GAME_NAME = new DataColumn("pg_game_name", typeof(string));
        _colPG_GAME_NAME.MaxLength = EXCEL_COLUMNS_NUMBER;
        EgmsTable.Columns.Add(_colPG_GAME_NAME);
        EgmsTable.Columns.Add("ar_area_id", System.Type.GetType("System.Int32"));
        EgmsTable.Columns.Add("bk_shape_w", System.Type.GetType("System.Int32"));
        EgmsTable.Columns.Add("bk_shape_h", System.Type.GetType("System.Int32"));
        EgmsTable.Columns.Add("ar_smoking", System.Type.GetType("System.Int32"));
        var _colBK_SHAPE_CODE = new DataColumn("bk_shape_code", typeof(string));
        _colBK_SHAPE_CODE.MaxLength = 1;
        EgmsTable.Columns.Add(_colBK_SHAPE_CODE);
        EgmsTable.Columns.Add("CRUD", System.Type.GetType("System.String"));
      }
      catch (Exception ex)
      {
        Log.Error(" EGMsImport >> GetEgmsTable");
        Log.Error(ex.ToString());
      }
      return false;
    }

    /// <summary>
    /// Get a column from a table
    /// </summary>
    /// <param name="Table"></param>
    /// <param name="TableName"></param>
    /// <param name="ColumnName"></param>
    /// <param name="Warning"></param>
    /// <param name="WarningMessage"></param>
    /// <returns></returns>    
    private System.Data.DataColumn GetTableColumn(DataTable Table, String TableName, String ColumnName, out Boolean Warning, out String WarningMessage)
    {
      System.Data.DataColumn wCurrentCol = null;

      // The outputs are reset first so callers can test Warning after any return. The lookup
      // relies on DataColumnCollection, which matches names case-insensitively when no exact match
      // exists, so "te_base_name" finds TE_BASE_NAME.
      Warning = false;
      WarningMessage = String.Empty;

      if (Table == null)
      {
        Warning = true;
        WarningMessage = String.Format("DataTable '{0}' not found", TableName);
        return wCurrentCol;
      }

      wCurrentCol = Table.Columns[ColumnName];
      if (wCurrentCol == null)
      {
        Warning = true;
        WarningMessage = String.Format("Column '{0}' not found in table '{1}'", ColumnName, TableName);
        return wCurrentCol;
      }

      return wCurrentCol;
    }//GetTableColumn

    /// <summary>
    /// Convert a cell value to the column type
    /// </summary>
    /// <param name="CellValue"></param>
    /// <param name="Column"></param>
    /// <param name="Warning"></param>
    /// <param name="WarningMessage"></param>
    /// <returns></returns>
    private Object CheckCell(Object CellValue, System.Data.DataColumn Column, out Boolean Warning, out String WarningMessage)
    {
      // Converts one cell into what its column should receive, and blank cells become DBNull.
      // Recoverable problems set Warning plus a substitute value (truncated text, WGDB.MinDate,
      // -1000 or 0). Any unexpected exception, such as a catalog description with no match, is
      // logged and rethrown as a data-format exception naming the Excel column; ExcelGetEgms then
      // rejects the whole row. Types not handled below are returned unchanged.
      Warning = false;
      WarningMessage = "";

      try
      {
        String _cellvalue = "";
        if (CellValue != null)
        {
          _cellvalue = CellValue.ToString().Trim();
        }

        string _ValueUp;
        _ValueUp = _cellvalue.ToUpper();

        if (String.IsNullOrEmpty(_cellvalue))
        {
          CellValue = System.DBNull.Value;
        }
        else if (CellValue != System.DBNull.Value)
        {
          String _TypeName = Column.DataType.ToString();

          switch (_TypeName)
          {
            case "System.String":
              // Text longer than the schema MaxLength is cut and flagged, e.g. with MaxLength 5
              // "ABCDEFG" becomes "ABCDE" plus a truncation warning. The trimmed text is used
              // either way.
              Warning = (_cellvalue.Length > Column.MaxLength);

              if (Warning)
              {
                CellValue = _cellvalue.Substring(0, Column.MaxLength);
                WarningMessage += "\r\n" + Resource.String("STR_APP_GEN_MSG_WARNING").ToUpper() + ": " + GetExcelColName(Column.ColumnName) + Resource.String("STR_TE_IMPORT_TRUNCATED");
              }
              else
              {
                CellValue = _cellvalue;
              }
              break;

            case "System.DateTime":
              // Dates are read as OLE Automation serial numbers, so the cell value must be a boxed
              // Double; a fractional part of .5, for example, gives noon of that day. A date typed
              // as text fails the cast, is flagged, and becomes WGDB.MinDate.
              try
              {
                // The int part of the double value represents the number of days that have passed since January 1, 1900, 
                // and the fractional part of the double value represents the fraction of a day that has elapsed since midnight
                CellValue = DateTime.FromOADate((Double)CellValue);
              }
              catch (Exception ex)
              {
                Log.Error("EGMsImport  >>  CheckCell  >> Reading Datetime value in column: " + Column.ToString());
                Log.Error(ex.ToString());
                WarningMessage += "\r\nWARNING: " + GetExcelColName(Column.ColumnName) + " " + Resource.String("ERR_FECHA");
                Warning = true;
                CellValue = WGDB.MinDate;
              }

              break;

            case "System.Int":
            case "System.Int16":
            case "System.Int32":
            case "System.Int64":

              // te_status accepts the Spanish or English status names and maps them to 0 through
              // 3. Any other value skips the integer check below, so the DataRow assignment
              // decides whether it is valid. For a numeric cell, "as string" gives null, so
              // numbers always reach the default branch.
              if (Column.ColumnName == "te_status")
              {
                switch (CellValue as string)
                {
                  case "Activo":
                  case "Active":
                    CellValue = 0;
                    break;
                  case "Fuera de servicio":
                  case "Out of service":
                    CellValue = 1;
                    break;
                  case "Retired":
                  case "Retirado":
                    CellValue = 2;
                    break;
                  case "No instalado":
                  case "Not installed":
                    CellValue = 3;
                    break;
                  default:
                    // Nothing to do
                    break;
                }
                break;
              }
              if (Column.ColumnName == "te_bank_id")
              {
                // Catalog columns replace the description with its id: the first catalog row with
                // the matching CatalogType and exact Description supplies ItemArray[2]. A
                // description with no catalog row makes [0] throw, which the outer catch turns
                // into a data-format error that rejects the row. te_area_id and ar_area_id both
                // use the Areas catalog.
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.Banks + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "te_area_id")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.Areas + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "te_game_type")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.GameTypes + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "te_contract_type")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.ContractTypes + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "te_smib2egm_comm_type")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.CommunicationTypes + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "te_meter_delta_id")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.MeterDeltas + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "ar_area_id")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.Areas + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "ar_smoking")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.Zones + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "te_type")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.TermialTypes + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              if (Column.ColumnName == "te_sas_flags")
              {
                CellValue = Convert.ToInt32(m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.CounterTypes + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2]);
              }
              int _int;
              // The integer check runs on the text of the value, whether converted above or read
              // directly, and CellValue is not replaced by the parsed int. Under the en-US thread
              // culture a cell holding 7 gives "7" and passes, while 7.5 gives "7.5" and is
              // flagged and replaced by -1000.
              if (!int.TryParse(CellValue.ToString(), out _int))
              {
                WarningMessage += "\r\nWARNING: " + Resource.String("STR_TE_FORMAT_NO_CORRECT_GET_STRING_WAIT_INT", GetExcelColName(Column.ColumnName));
                Warning = true;
                CellValue = -1000;
              }
              break;

            case "System.Boolean":

              // Yes, Sí and Si map to true and No to false, compared after upper-casing, and a
              // real boolean cell passes the cast unchanged. Anything else, such as the text "1"
              // or a numeric cell, fails the cast, is flagged, and becomes 0.
              switch (CellValue.ToString().ToUpper())
              {
                case "YES":
                case "SI":
                case "SÍ":
                  CellValue = true;
                  break;

                case "NO":
                  CellValue = false;
                  break;
              }

              try
              {
                CellValue = (Boolean)CellValue;
              }
              catch (Exception ex)
              {
                WarningMessage += "\r\nWARNING: " + Resource.String("STR_TE_FORMAT_NO_CORRECT_GET_STRING_WAIT_BOOL", GetExcelColName(Column.ColumnName));
                Warning = true;

                Log.Error(string.Format("EGMsImport  >> CheckCell >> ColumnaName = {0}, Value = {1}", Column, CellValue.ToString()));
                Log.Error(ex.ToString());
                CellValue = 0;
              }
              break;

            case "System.Decimal":
              try
              {
                // Send value as double or decimal depending on value
                if (Column.ColumnName == "te_denomination")
                {
                  CellValue = Convert.ToDouble(CellValue.ToString().Replace(",", "."));
                }

                if (CellValue is System.Double)
                {
                  CellValue = (Double)CellValue;
                }
                else
                {
                  CellValue = (Decimal)CellValue;
                }
              }
              catch (Exception ex)
              {
                Log.Error("EGMsImport  >>  CheckCell  >> Reading Decimal value in column: " + Column.ToString());
                Log.Error(ex.ToString());

                WarningMessage += "\r\nWARNING: " + Resource.String("STR_TE_FORMAT_NO_CORRECT_GET_STRING_WAIT_INT", GetExcelColName(Column.ColumnName));
                Warning = true;
                CellValue = -1000;
              }
              break;

            case "System.Guid":
              // te_model_id treats "---" as no model. Any other text is looked up in the Models
              // catalog, and the id is returned as text. Other Guid columns pass through
              // unchanged.
              if (Column.ColumnName == "te_model_id")
              {
                if (CellValue.ToString() == "---")
                {
                  CellValue = System.DBNull.Value;
                }
                else
                {
                  CellValue = m_dt_catalog.Select("CatalogType = " + (int)CatalogEnum.Models + " and Description = '" + CellValue.ToString() + "'")[0].ItemArray[2].ToString();
                }
              }
              break;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("EGMsImport  >> CheckCell");
        Log.Error(ex.ToString());
        // The new exception carries only the resource text and the Excel column name; the original
        // exception survives only in the log.
        throw (new Exception(Resource.String("STR_AC_IMPORT_DATA_FORMAT") + " - " + GetExcelColName(Column.ColumnName)));
      }

      return CellValue;
    } //CheckCell

    /// <summary>
    /// Check if row contents valid data
    /// </summary>
    /// <param name="Egm"></param>
    /// <param name="Columns"></param>
    /// <param name="RowNumber"></param>
    /// <param name="ErrorsTable"></param>
    /// <param name="isUpdate"></param>
    /// <returns></returns>    
    private Boolean CheckRow(ref DataRow Egm, DataColumnCollection Columns, int RowNumber, DataTable ErrorsTable, Boolean isUpdate)
    {
      // Stamps the sheet row, then completes the row. On the update path it merges stored terminal
      // data through GetTerminalData and returns that result. On the creation path it assigns the
      // next temporary negative id and defaults te_master_id and te_collection_type. It then adds
      // one required-field error per listed column still DBNull. IsOk only moves from true to
      // false, so one missing field rejects the row while all missing fields are reported. Any
      // exception returns false.
      Boolean IsOk = true;
      Egm["EXCEL_ROW"] = RowNumber;

      try
      {
        if (isUpdate)
        {
          //Get the rest of data, if it's missing
          if (!GetTerminalData(ref Egm, (Int32)Egm["te_terminal_id"]))
          {
            Log.Error(String.Format("Error WELVOLIA.CommonA >> EGMsImport >> CheckRow >> Error updating terminals with te_Terminal ID = {0}, ExternalRequest = {1}",
                                    Egm["te_terminal_id"].ToString(),
                                    Egm["te_external_request_id"].ToString()));
            return false;
          }
          return true;
        }

        // Required Fields when creating a terminal
        // Ignore warnings and append required field not attended to error table
        // Cannot create terminals without this data

        Egm["te_terminal_id"] = m_terminal_id;

        if (Egm["te_master_id"] == System.DBNull.Value)
        {
          Egm["te_master_id"] = (Int32)0;
        }

        if (Egm["te_collection_type"] == System.DBNull.Value)
        {
          Egm["te_collection_type"] = (int)TerminalCollectionType.ALL_MACHINES_HAVE_ONE_COUNTER_PER_HOST;
        }

        // The counter drops even when the row later fails the required-field checks, so temporary
        // ids need not be consecutive among accepted rows.
        m_terminal_id--;

        if (Egm["te_status"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_status", out IsOk);
        }

        if (Egm["te_bank_id"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_bank_id", out IsOk);
        }

        if (Egm["te_game_type"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_game_type", out IsOk);
        }

        if (Egm["te_contract_type"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_contract_type", out IsOk);
        }

        if (Egm["te_terminal_type"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_terminal_type", out IsOk);
        }

        if (Egm["te_creation_date"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_creation_date", out IsOk);
        }

        if (Egm["te_base_name"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_base_name", out IsOk);
        }

        if (Egm["te_sas_flags"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_sas_flags", out IsOk);
        }

        if (Egm["te_sas_flags_use_site_default"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_sas_flags_use_site_default", out IsOk);
        }

        if (Egm["te_master_id"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_master_id", out IsOk);
        }

        if (Egm["te_change_id"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_change_id", out IsOk);
        }

        if (Egm["te_transfer_status"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_transfer_status", out IsOk);
        }

        if (Egm["te_last_game_played_id"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_last_game_played_id", out IsOk);
        }

        if (Egm["te_tito_host_id"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_tito_host_id", out IsOk);
        }

        if (Egm["te_sas_flags2"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_sas_flags2", out IsOk);
        }

        if (Egm["te_sas_flags2_use_site_default"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_sas_flags2_use_site_default", out IsOk);
        }

        if (Egm["te_wxp_reported_status"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_wxp_reported_status", out IsOk);
        }

        if (Egm["te_meter_delta_id"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_meter_delta_id", out IsOk);
        }

        if (Egm["te_activation_date"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_activation_date", out IsOk);
        }

        if (Egm["te_wxp_reported"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_wxp_reported", out IsOk);
        }

        if (Egm["te_wxp_reported_status_datetime"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_wxp_reported_status_datetime", out IsOk);
        }

        if (Egm["te_iso_code"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_iso_code", out IsOk);
        }

        if (Egm["te_active"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_active", out IsOk);
        }

        if (Egm["te_coin_collection"] == System.DBNull.Value)
        {
          IsColumnRequiredInformed(RowNumber, ErrorsTable, "te_coin_collection", out IsOk);
        }
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("Error >>  WELVOLIA.Common.EGMsImport >> CheckRow. Exception: {0}", _ex.ToString()));
        return false;
      }
      return IsOk;
    } //CheckRow

    /// <summary>
    /// Add a required field error for the row
    /// </summary>
    /// <param name="RowNumber"></param>
    /// <param name="ErrorsTable"></param>
    /// <param name="ColumnName"></param>
    /// <param name="IsOk"></param>
    private void IsColumnRequiredInformed(int RowNumber, DataTable ErrorsTable, string ColumnName, out Boolean IsOk)
    {
      // Appends the required-field text plus the column's Excel header name to the errors table.
      // IsOk is always set to false here and never back to true.
      ErrorsTable.Rows.Add(new Object[] { RowNumber, Resource.String("STR_AC_IMPORT_REQUIRED_FIELD") + GetExcelColName(ColumnName) });
      IsOk = false;
    }

    /// <summary>
    /// Get the terminal id from its external request id
    /// </summary>
    /// <param name="ExternalRequestId"></param>
    /// <returns></returns>
    private Int32 GetTerminalId(string ExternalRequestId)
    {
      string _query;

      _query = String.Empty;

      // Looks up the terminal by external request id through a parameter, sending null as an empty
      // string. It returns -1 when no row matches, when the value is DBNull, or when the query
      // fails (the error is logged). If several terminals share the external id, ExecuteScalar
      // returns the first row's id.
      Int32 _terminal_id = -1;

      try
      {
        using (SqlConnection _conn = WGDB.Connection())
        {
          using (var _sql_command = new SqlCommand(" SELECT TE_TERMINAL_ID FROM TERMINALS WHERE TE_EXTERNAL_REQUEST_ID = @pExternalRequestId", _conn))
          {
            _sql_command.Parameters.Add("@pExternalRequestId", SqlDbType.NVarChar).Value = ExternalRequestId ?? String.Empty;

            var _obj = _sql_command.ExecuteScalar();
            if (_obj != null && _obj != System.DBNull.Value)
            {
              _terminal_id = (Int32)_obj;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("Error >> WELVOLIA.CommonA.EGMsImport >> GetTerminalId >> ExternalRequest Id = {0}", ExternalRequestId));
        Log.Error(_ex.ToString());
        return _terminal_id;
      }
      return _terminal_id;
    }//GetTerminalId

    /// <summary>
    /// Check whether a terminal with the given id exists in database
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <returns></returns>
    private Boolean TerminalExists(Int32 TerminalId)
    {
      // Counts the terminals with this id. Exceptions are not caught here and reach the per-row
      // catch of ExcelGetEgms.
      using (SqlConnection _conn = WGDB.Connection())
      {
        using (var _sql_command = new SqlCommand(" SELECT COUNT(*) FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", _conn))
        {
          _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          return Convert.ToInt32(_sql_command.ExecuteScalar()) > 0;
        }
      }
    }//TerminalExists


    /// <summary>
    /// Fill the missing data of the row from the terminal in database
    /// </summary>
    /// <param name="Egm"></param>
    /// <param name="TerminalId"></param>
    /// <returns></returns>
    private Boolean GetTerminalData(ref DataRow Egm, Int32 TerminalId)
    {
      // Merges the stored terminal into the imported row. String fields and the "dynamic" fields
      // are copied only where the sheet left the cell empty, since DBNull prints as "". The
      // "static" fields always take the stored value when it is not null, overriding the sheet.
      // Any exception, such as a stored type that differs from the Get method used, makes the
      // method return false, and CheckRow then rejects the row.
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
        using (SqlConnection _conn = WGDB.Connection())
        {
          _sb.AppendLine("SELECT TE_TYPE                                                           ");
          _sb.AppendLine(", TE_STATUS                                                              ");
          _sb.AppendLine(", TE_BANK_ID                                                             ");
          _sb.AppendLine(", TE_GAME_TYPE                                                           ");
          _sb.AppendLine(", TE_SAS_FLAGS                                                           ");
          _sb.AppendLine(", TE_CONTRACT_TYPE                                                       ");
          _sb.AppendLine(", TE_SAS_FLAGS_USE_SITE_DEFAULT                                          ");
          _sb.AppendLine(", TE_MASTER_ID                                                           ");
          _sb.AppendLine(", TE_CHANGE_ID                                                           ");
          _sb.AppendLine(", TE_TRANSFER_STATUS                                                     ");
          _sb.AppendLine(", TE_LAST_GAME_PLAYED_ID                                                 ");
          _sb.AppendLine(", TE_TITO_HOST_ID                                                        ");
          _sb.AppendLine(", TE_SAS_FLAGS2                                                          ");
          _sb.AppendLine(", TE_SAS_FLAGS2_USE_SITE_DEFAULT                                         ");
          _sb.AppendLine(", TE_TERMINAL_TYPE                                                       ");
          _sb.AppendLine(", TE_WXP_REPORTED                                                        ");
          _sb.AppendLine(", TE_WXP_REPORTED_STATUS                                                 ");
          _sb.AppendLine(", TE_METER_DELTA_ID                                                      ");
          _sb.AppendLine(", TE_ACTIVE                                                              ");
          _sb.AppendLine(", TE_COIN_COLLECTION                                                     ");
          _sb.AppendLine(", TE_BLOCKED                                                             ");
          _sb.AppendLine(", TE_ACTIVATION_DATE                                                     ");
          _sb.AppendLine(", TE_WXP_REPORTED_STATUS_DATETIME                                        ");
          _sb.AppendLine(", TE_BASE_NAME                                                           ");
          _sb.AppendLine(", TE_ISO_CODE                                                            ");
          _sb.AppendLine(", TE_ALLOWED_REDEMPTION                                                  ");
          _sb.AppendLine(", TE_ALLOW_TRUNCATE                                                      ");
          _sb.AppendLine(", TE_ASSET_NUMBER                                                        ");
          _sb.AppendLine(", TE_CABINET_TYPE                                                        ");
          _sb.AppendLine(", TE_DENOMINATION                                                        ");
          _sb.AppendLine(", TE_EQUITY_FIXED_AMOUNT                                                 ");
          _sb.AppendLine(", TE_EQUITY_PERCENTAGE                                                   ");
          _sb.AppendLine(", TE_EQUITY_PERCENTAGE_2                                                 ");
          _sb.AppendLine(", TE_EXTERNAL_ID                                                         ");
          _sb.AppendLine(", TE_EXTERNAL_REQUEST_ID                                                 ");
          _sb.AppendLine(", TE_FLOOR_ID                                                            ");
          _sb.AppendLine(", TE_GAME_THEME                                                          ");
          _sb.AppendLine(", TE_JACKPOT_CONTRIBUTION_PCT                                            ");
          _sb.AppendLine(", TE_MACHINE_ID                                                          ");
          _sb.AppendLine(", TE_MACHINE_ASSET_NUMBER                                                ");
          _sb.AppendLine(", TE_MACHINE_SERIAL_NUMBER                                               ");
          _sb.AppendLine(", TE_MAX_ALLOWED_TI                                                      ");
          _sb.AppendLine(", TE_MAX_ALLOWED_TO                                                      ");
          _sb.AppendLine(", TE_MAX_BET                                                             ");
          _sb.AppendLine(", TE_METER_DELTA_ID                                                      ");
          _sb.AppendLine(", TE_MIN_ALLOWED_TI                                                      ");
          _sb.AppendLine(", TE_MIN_DENOMINATION                                                    ");
          _sb.AppendLine(", TE_MULTISEAT_ID                                                        ");
          _sb.AppendLine(", TE_NUMBER_LINES                                                        ");
          _sb.AppendLine(", TE_ORDER_NUMBER                                                        ");
          _sb.AppendLine(", TE_POSITION                                                            ");
          _sb.AppendLine(", TE_PROGRAM                                                             ");
          _sb.AppendLine(", TE_PROVIDER_ID                                                         ");
          _sb.AppendLine(", TE_SERIAL_NUMBER                                                       ");
          _sb.AppendLine(", TE_TERMINAL_TYPE                                                       ");
          // Payout is read multiplied by 100, e.g. a stored 0.95 becomes 95, and an empty payout
          // cell is filled with this scaled value.
          _sb.AppendLine(", TE_THEORETICAL_PAYOUT * 100 as TE_THEORETICAL_PAYOUT                   ");
          _sb.AppendLine(", TE_TOP_AWARD                                                           ");
          _sb.AppendLine(", TE_VENDOR_ID                                                           ");
          _sb.AppendLine(", TE_MODEL_ID                                                            ");
          _sb.AppendLine(", TE_CONTRACT_ID                                                         ");
          _sb.AppendLine(", TE_COLLECTION_TYPE                                                     ");
          _sb.AppendLine(", TE_VEN_ID                                                              ");
          _sb.AppendLine(", TE_MACHINE_ID                                                          ");
          _sb.AppendLine(", TE_REGISTRATION_CODE                                                   ");
          _sb.AppendLine(", TE_SMIB2EGM_COMM_TYPE                                                  ");
          _sb.AppendLine(", TE_MULTI_DENOMINATION                                                  ");
          _sb.AppendLine(", TE_CHK_EQUITY_PERCENTAGE                                               ");
          _sb.AppendLine(", TE_AUTHENTICATION_SIGNATURE                                            ");
          _sb.AppendLine(", TE_SAS_VERSION                                                         ");
          _sb.AppendLine(", TE_SAS_VERSION_EDIT                                                    ");
          _sb.AppendLine(", TE_SAS_AFT_ENABLED_EDIT                                                ");
          _sb.AppendLine(", TE_REPLACEMENT_DATE                                                    ");
          _sb.AppendLine(", TE_RETIREMENT_DATE                                                     ");
          _sb.AppendLine(", TE_RETIREMENT_REQUESTED                                                ");
          _sb.AppendLine("  FROM TERMINALS                                                         ");
          _sb.AppendLine("  WHERE TE_TERMINAL_ID = " + TerminalId);

          using (var _sql_command = new SqlCommand(_sb.ToString(), _conn))
          {
            using (var _reader = _sql_command.ExecuteReader())
            {
              if (_reader.Read())
              {
                // GetData handles the string columns. A cell holding NULL clears the field, while
                // an empty cell takes the stored text.
                GetData("te_external_request_id", ref Egm, _reader);
                GetData("te_base_name", ref Egm, _reader);
                GetData("te_provider_id", ref Egm, _reader);
                GetData("te_vendor_id", ref Egm, _reader);
                GetData("te_program", ref Egm, _reader);
                GetData("te_registration_code", ref Egm, _reader);
                GetData("te_order_number", ref Egm, _reader);
                GetData("te_floor_id", ref Egm, _reader);
                GetData("te_cabinet_type", ref Egm, _reader);
                GetData("te_number_lines", ref Egm, _reader);
                GetData("te_iso_code", ref Egm, _reader);
                GetData("te_multi_denomination", ref Egm, _reader);
                GetData("te_external_id", ref Egm, _reader);
                GetData("te_serial_number", ref Egm, _reader);
                GetData("te_authentication_signature", ref Egm, _reader);
                GetData("te_sas_version", ref Egm, _reader);
                GetData("te_sas_version_edit", ref Egm, _reader);
                GetData("te_contract_id", ref Egm, _reader);

                //Dinamic fields
                if (Egm["te_model_id"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_model_id")] != DBNull.Value)
                  Egm["te_model_id"] = _reader.GetGuid(_reader.GetOrdinal("te_model_id"));

                // Like te_model_id above, each of these fills the field only when the sheet left
                // it empty and the database value is not null. The Get method must match the
                // stored SQL type, e.g. GetInt64 for te_meter_delta_id; otherwise the cast throws
                // and the whole merge returns false.
                if (Egm["te_contract_type"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_contract_type")] != DBNull.Value)
                  Egm["te_contract_type"] = _reader.GetInt32(_reader.GetOrdinal("te_contract_type"));

                if (Egm["te_bank_id"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_bank_id")] != DBNull.Value)
                  Egm["te_bank_id"] = _reader.GetInt32(_reader.GetOrdinal("te_bank_id"));

                if (Egm["te_position"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_position")] != DBNull.Value)
                  Egm["te_position"] = _reader.GetInt32(_reader.GetOrdinal("te_position"));

                if (Egm["te_game_type"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_game_type")] != DBNull.Value)
                  Egm["te_game_type"] = _reader.GetInt32(_reader.GetOrdinal("te_game_type"));

                if (Egm["te_theoretical_payout"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_theoretical_payout")] != DBNull.Value)
                  Egm["te_theoretical_payout"] = _reader.GetDecimal(_reader.GetOrdinal("te_theoretical_payout"));

                if (Egm["te_top_award"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_top_award")] != DBNull.Value)
                  Egm["te_top_award"] = _reader.GetDecimal(_reader.GetOrdinal("te_top_award"));

                if (Egm["te_max_bet"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_max_bet")] != DBNull.Value)
                  Egm["te_max_bet"] = _reader.GetDecimal(_reader.GetOrdinal("te_max_bet"));

                if (Egm["te_jackpot_contribution_pct"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_jackpot_contribution_pct")] != DBNull.Value)
                  Egm["te_jackpot_contribution_pct"] = _reader.GetDecimal(_reader.GetOrdinal("te_jackpot_contribution_pct"));

                if (Egm["te_denomination"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_denomination")] != DBNull.Value)
                  Egm["te_denomination"] = _reader.GetDecimal(_reader.GetOrdinal("te_denomination"));

                if (Egm["te_chk_equity_percentage"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_chk_equity_percentage")] != DBNull.Value)
                  Egm["te_chk_equity_percentage"] = _reader.GetBoolean(_reader.GetOrdinal("te_chk_equity_percentage"));

                if (Egm["te_equity_percentage_2"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_equity_percentage_2")] != DBNull.Value)
                  Egm["te_equity_percentage_2"] = _reader.GetDecimal(_reader.GetOrdinal("te_equity_percentage_2"));

                if (Egm["te_equity_fixed_amount"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_equity_fixed_amount")] != DBNull.Value)
                  Egm["te_equity_fixed_amount"] = _reader.GetDecimal(_reader.GetOrdinal("te_equity_fixed_amount"));

                if (Egm["te_sas_flags"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_sas_flags")] != DBNull.Value)
                  Egm["te_sas_flags"] = _reader.GetInt32(_reader.GetOrdinal("te_sas_flags"));

                if (Egm["te_activation_date"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_activation_date")] != DBNull.Value)
                  Egm["te_activation_date"] = _reader.GetDateTime(_reader.GetOrdinal("te_activation_date"));

                if (Egm["te_replacement_date"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_replacement_date")] != DBNull.Value)
                  Egm["te_replacement_date"] = _reader.GetDateTime(_reader.GetOrdinal("te_replacement_date"));

                if (Egm["te_status"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_status")] != DBNull.Value)
                  Egm["te_status"] = _reader.GetInt32(_reader.GetOrdinal("te_status"));

                if (Egm["te_retirement_date"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_retirement_date")] != DBNull.Value)
                  Egm["te_retirement_date"] = _reader.GetDateTime(_reader.GetOrdinal("te_retirement_date"));

                if (Egm["te_retirement_requested"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_retirement_requested")] != DBNull.Value)
                  Egm["te_retirement_requested"] = _reader.GetDateTime(_reader.GetOrdinal("te_retirement_requested"));

                if (Egm["te_blocked"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_blocked")] != DBNull.Value)
                  Egm["te_blocked"] = _reader.GetBoolean(_reader.GetOrdinal("te_blocked"));

                if (Egm["te_smib2egm_comm_type"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_smib2egm_comm_type")] != DBNull.Value)
                  Egm["te_smib2egm_comm_type"] = _reader.GetInt32(_reader.GetOrdinal("te_smib2egm_comm_type"));

                if (Egm["te_meter_delta_id"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_meter_delta_id")] != DBNull.Value)
                  Egm["te_meter_delta_id"] = _reader.GetInt64(_reader.GetOrdinal("te_meter_delta_id"));

                if (Egm["te_asset_number"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_asset_number")] != DBNull.Value)
                  Egm["te_asset_number"] = _reader.GetInt64(_reader.GetOrdinal("te_asset_number"));

                if (Egm["te_sas_aft_enabled_edit"].ToString() == String.Empty && _reader[_reader.GetOrdinal("te_sas_aft_enabled_edit")] != DBNull.Value)
                  Egm["te_sas_aft_enabled_edit"] = _reader.GetBoolean(_reader.GetOrdinal("te_sas_aft_enabled_edit"));

                //Static fields
                if (_reader[_reader.GetOrdinal("te_type")] != DBNull.Value)
                  Egm["te_type"] = _reader.GetInt32(_reader.GetOrdinal("te_type"));

                // From te_type on, the stored value replaces whatever the sheet held whenever the
                // stored value is not null, so these columns cannot be changed through the import.
                // A DBNull in the database leaves the sheet value in place.
                if (_reader[_reader.GetOrdinal("te_sas_flags_use_site_default")] != DBNull.Value)
                  Egm["te_sas_flags_use_site_default"] = _reader.GetInt32(_reader.GetOrdinal("te_sas_flags_use_site_default"));

                if (_reader[_reader.GetOrdinal("te_master_id")] != DBNull.Value)
                  Egm["te_master_id"] = _reader.GetInt32(_reader.GetOrdinal("te_master_id"));

                if (_reader[_reader.GetOrdinal("te_change_id")] != DBNull.Value)
                  Egm["te_change_id"] = _reader.GetInt32(_reader.GetOrdinal("te_change_id"));

                if (_reader[_reader.GetOrdinal("te_transfer_status")] != DBNull.Value)
                  Egm["te_transfer_status"] = _reader.GetInt32(_reader.GetOrdinal("te_transfer_status"));

                if (_reader[_reader.GetOrdinal("te_last_game_played_id")] != DBNull.Value)
                  Egm["te_last_game_played_id"] = _reader.GetInt32(_reader.GetOrdinal("te_last_game_played_id"));

                if (_reader[_reader.GetOrdinal("te_tito_host_id")] != DBNull.Value)
                  Egm["te_tito_host_id"] = _reader.GetInt32(_reader.GetOrdinal("te_tito_host_id"));

                if (_reader[_reader.GetOrdinal("te_sas_flags2")] != DBNull.Value)
                  Egm["te_sas_flags2"] = _reader.GetInt32(_reader.GetOrdinal("te_sas_flags2"));

                if (_reader[_reader.GetOrdinal("te_sas_flags2_use_site_default")] != DBNull.Value)
                  Egm["te_sas_flags2_use_site_default"] = _reader.GetInt32(_reader.GetOrdinal("te_sas_flags2_use_site_default"));

                if (_reader[_reader.GetOrdinal("te_terminal_type")] != DBNull.Value)
                  Egm["te_terminal_type"] = _reader.GetInt16(_reader.GetOrdinal("te_terminal_type"));

                if (_reader[_reader.GetOrdinal("te_wxp_reported")] != DBNull.Value)
                  Egm["te_wxp_reported"] = _reader.GetBoolean(_reader.GetOrdinal("te_wxp_reported"));

                if (_reader[_reader.GetOrdinal("te_wxp_reported_status")] != DBNull.Value)
                  Egm["te_wxp_reported_status"] = _reader.GetInt64(_reader.GetOrdinal("te_wxp_reported_status"));

                if (_reader[_reader.GetOrdinal("te_active")] != DBNull.Value)
                  Egm["te_active"] = _reader.GetBoolean(_reader.GetOrdinal("te_active"));

                if (_reader[_reader.GetOrdinal("te_coin_collection")] != DBNull.Value)
                  Egm["te_coin_collection"] = _reader.GetBoolean(_reader.GetOrdinal("te_coin_collection"));

                if (_reader[_reader.GetOrdinal("te_wxp_reported_status_datetime")] != DBNull.Value)
                  Egm["te_wxp_reported_status_datetime"] = _reader.GetDateTime(_reader.GetOrdinal("te_wxp_reported_status_datetime"));

                if (_reader[_reader.GetOrdinal("te_allowed_redemption")] != DBNull.Value)
                  Egm["te_allowed_redemption"] = _reader.GetBoolean(_reader.GetOrdinal("te_allowed_redemption"));

                if (_reader[_reader.GetOrdinal("te_allow_truncate")] != DBNull.Value)
                  Egm["te_allow_truncate"] = _reader.GetBoolean(_reader.GetOrdinal("te_allow_truncate"));

                if (_reader[_reader.GetOrdinal("te_equity_percentage")] != DBNull.Value)
                  Egm["te_equity_percentage"] = _reader.GetDecimal(_reader.GetOrdinal("te_equity_percentage"));

                if (_reader[_reader.GetOrdinal("te_game_theme")] != DBNull.Value)
                  Egm["te_game_theme"] = _reader.GetString(_reader.GetOrdinal("te_game_theme"));

                if (_reader[_reader.GetOrdinal("te_machine_id")] != DBNull.Value)
                  Egm["te_machine_id"] = _reader.GetString(_reader.GetOrdinal("te_machine_id"));

                if (_reader[_reader.GetOrdinal("te_machine_asset_number")] != DBNull.Value)
                  Egm["te_machine_asset_number"] = _reader.GetInt64(_reader.GetOrdinal("te_machine_asset_number"));

                if (_reader[_reader.GetOrdinal("te_machine_serial_number")] != DBNull.Value)
                  Egm["te_machine_serial_number"] = _reader.GetString(_reader.GetOrdinal("te_machine_serial_number"));

                if (_reader[_reader.GetOrdinal("te_max_allowed_ti")] != DBNull.Value)
                  Egm["te_max_allowed_ti"] = _reader.GetDecimal(_reader.GetOrdinal("te_max_allowed_ti"));

                if (_reader[_reader.GetOrdinal("te_max_allowed_to")] != DBNull.Value)
                  Egm["te_max_allowed_to"] = _reader.GetDecimal(_reader.GetOrdinal("te_max_allowed_to"));

                if (_reader[_reader.GetOrdinal("te_min_allowed_ti")] != DBNull.Value)
                  Egm["te_min_allowed_ti"] = _reader.GetDecimal(_reader.GetOrdinal("te_min_allowed_ti"));

                if (_reader[_reader.GetOrdinal("te_min_denomination")] != DBNull.Value)
                  Egm["te_min_denomination"] = _reader.GetDecimal(_reader.GetOrdinal("te_min_denomination"));

                if (_reader[_reader.GetOrdinal("te_multiseat_id")] != DBNull.Value)
                  Egm["te_multiseat_id"] = _reader.GetInt32(_reader.GetOrdinal("te_multiseat_id"));

                if (_reader[_reader.GetOrdinal("te_collection_type")] != DBNull.Value)
                  Egm["te_collection_type"] = _reader.GetInt16(_reader.GetOrdinal("te_collection_type"));

                if (_reader[_reader.GetOrdinal("te_ven_id")] != DBNull.Value)
                  Egm["te_ven_id"] = _reader.GetInt32(_reader.GetOrdinal("te_ven_id"));

                {
                  // te_creation_date is overwritten with the local time of the import for every
                  // terminal found, using DateTime.Now rather than WGDB.Now.
                  Egm["te_creation_date"] = DateTime.Now;
                }
              }
              else
              {
                // When the SELECT finds no row, activation and creation dates get the current
                // local time and te_meter_delta_id gets 0. The row is still marked "U".
                Egm["te_activation_date"] = DateTime.Now;
                Egm["te_creation_date"] = DateTime.Now;
                Egm["te_meter_delta_id"] = 0;
              }

              Egm["CRUD"] = "U";
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("Error >> WELVOLIA.CommonA.EGMsImport >> GetTerminalData >> Terminal ID = {0}", TerminalId));
        Log.Error(_ex.ToString());
        return false;
      }
    }//GetTerminalData

    /// <summary>
    /// Fill a string field of the row from the reader when it is empty
    /// </summary>
    /// <param name="field"></param>
    /// <param name="Egm"></param>
    /// <param name="_reader"></param>
    private void GetData(String field, ref DataRow Egm, SqlDataReader _reader)
    {
      // A cell holding the text NULL, exact case after the trimming in CheckCell, clears the field
      // to DBNull instead of keeping the stored value. Columns whose name contains "name" were
      // upper-cased earlier, so "null" counts there too. GetString needs a character column;
      // anything else throws to GetTerminalData, which returns false.
      if (Egm[field].ToString() == "NULL")
      {
        Egm[field] = DBNull.Value;
        return;
      }
      if (Egm[field].ToString() == String.Empty && _reader[_reader.GetOrdinal(field)] != DBNull.Value)
        Egm[field] = _reader.GetString(_reader.GetOrdinal(field));
    }

    /// <summary>
    /// Check that the excel column name belongs to the GUI language
    /// </summary>
    /// <param name="ColumnName_Number"></param>
    /// <returns></returns>
    private static bool ValidateCultureExcel(String ColumnName_Number)
    {
      // True when the header text maps to a column through the GUI language resources. A header in
      // another language fails unless the GUI language or its parent has a resource with the same
      // text.
      return GetEgmsColumName(ColumnName_Number, WELVOLIA.CommonA.Misc.GetGuiLanguage()) != string.Empty;
    }// ValidateCultureExcel

    /// <summary>
    /// Find if row referenced as Array EGMs contains Datatable info
    /// </summary>
    /// <param name="DtEgm"></param>
    /// <param name="TERMINAL_ID"></param>
    /// <returns></returns>
    private static bool FindEGMDuplicate(DataTable DtEgm, String TERMINAL_ID)
    {
      // The id goes into the Select filter as a number, e.g. "te_terminal_id =12", and any
      // matching accepted row makes it a duplicate. A non-numeric string would make the filter
      // throw.
      return DtEgm.Select("te_terminal_id =" + TERMINAL_ID).Length > 0;
    }// FindEGMDuplicate

    /// <summary>
    /// Release workbook objects
    /// </summary>
    /// <param name="_excel_book"></param>
    /// <param name="_excel_sheet"></param>
    /// <param name="_excel_range"></param>
    private static void CloseBookObjects(ref IWorkbook _excel_book, ref IWorksheet _excel_sheet, ref IRange _excel_range)
    {
      // Clears the caller's references through ref and closes the workbook. Each step checks for
      // null, so calling it again after a first call does nothing.
      if (_excel_range != null)
      {
        _excel_range = null;
      }

      if (_excel_sheet != null)
      {
        _excel_sheet = null;
      }

      if (_excel_book != null)
      {
        _excel_book.Close();
        _excel_book = null;
      }
    }// CloseBookObjects
    #endregion // PRIVATE FUNCTIONS

    #region PUBLIC FUNCTIONS
    /// <summary>
    /// Add Egms to DB
    /// Opened to future implementation
    /// </summary>
    /// <param name="EGMs"></param>
    /// <param name="UdateBatchSize"></param>
    /// <param name="User"></param>
    /// <returns></returns>
    public bool AddEGMs(DataTable EGMs, Int32 UdateBatchSize, string User)
    {
      return true;
    }//AddEGMs

    /// <summary>
    /// Handles writing a line to the log file
    /// </summary>
    /// <param name="LogLine"></param>
    /// <returns></returns>
    public Boolean WriteLog(String LogLine)
    {
      FileStream _stream;
      StreamWriter _stream_writer;

      // Opens the log in append mode for each line, creating the file if missing, and closes it
      // right after, so the file stays closed between writes. The stream is opened outside the
      // try, so a bad or locked path throws to the caller. Write errors close the stream and
      // return false, and a null line writes an empty line.
      _stream = new FileStream(m_file_out, FileMode.Append, FileAccess.Write);
      _stream_writer = new StreamWriter(_stream);

      try
      {
        // File next line
        _stream_writer.WriteLine(LogLine ?? "");

        // File close 
        _stream_writer.Close();
        _stream.Close();

        // Return value
        return true;
      }
      catch
      {
        // File close 
        _stream_writer.Close();
        _stream.Close();

        // Return value
        return false;
      }
    } //WriteLog
    #endregion // PUBLIC FUNCTIONS

    #region PROGRESS BAR FUNCTIONS
    /// <summary>
    /// Time hh:mm:ss
    /// </summary>
    /// <param name="Time"></param>
    /// <returns></returns>
    private String FormatTimeSpan(TimeSpan Time)
    {
      string _sRemaining = String.Empty;
      // Builds a coarse remaining-time text from the Hours and Minutes components, not from the
      // totals. For example, 1 h 5 min gives "> 1h 5m ", 3 min 20 s gives "> 3m", and 40 s gives
      // "< 1m".
      if (Time.Hours > 0)
      {
        _sRemaining = "> "
                      + Time.Hours.ToString()
                      + "h "
                      + Time.Minutes + "m ";
      }
      else if (Time.Minutes > 0)
      {
        _sRemaining = "> " + Time.Minutes.ToString() + "m";
      }
      else
      {
        _sRemaining = "< 1m";
      }

      return _sRemaining;
    }//FormatTimeSpan

    /// <summary>
    /// Find if row referenced as Array Accounts contains Datatable info
    /// </summary>
    /// <param name="DtError"></param>
    /// <param name="ACCOUNT_ID"></param>
    /// <returns></returns>
    private static bool FindErrorDuplicate(DataTable DtError, String ACCOUNT_ID)
    {
      // True when any error message, lower-cased and trimmed, contains ACCOUNT_ID as a substring.
      // The id itself is not lower-cased, so it matches only text that is already lower case, and
      // "12" also matches a message mentioning "123".
      foreach (DataRow row in DtError.Rows)
      {
        if (row["message"].ToString().ToLower().Trim().Contains(ACCOUNT_ID))
        {
          return true;
        }
      }
      return false;
    }
    #endregion // PROGRESS BAR FUNCTIONS

    #region EVENT HANDLERS
    /// <summary>
    /// Subscribers get progress every 2000 rows, one event per cell warning and one final summary
    /// with State ENDED. The event is raised on the thread that runs ExcelGetEgms.
    /// </summary>
    public delegate void RowUpdatedEvent(System.Object sender, EGMImportEventArgs e);

    public event RowUpdatedEvent OnRowUpdated;

    private static void ReleaseComObject(Object Obj)
    {
      try
      {
        if (Obj != null)
        {
          int count;
          do
          {
            // Calls Marshal.ReleaseComObject until the returned reference count reaches 0. Any
            // exception, such as one raised for an object that is not a COM object, is swallowed.
            count = System.Runtime.InteropServices.Marshal.ReleaseComObject(Obj);
          }
          while (count > 0);
        }

        Obj = null;
      }
      catch
      {
        Obj = null;
      }
    }//ReleaseComObject

    #endregion // EVENT HANDLERS

    #region COLUMN DICTIONARY
    public class ColumnDictionary : Dictionary<string, string>
    {
      public void Add(string Key, string Value)
      {
        // Keys are stored trimmed and upper-cased and values trimmed, e.g. Add(" te_bank_id ",
        // "Banco ") stores TE_BANK_ID with the value "Banco". This Add hides the base one, so the
        // indexer or a call through a Dictionary reference stores keys unchanged; lookups must use
        // the normalized form.
        base.Add(Key.Trim().ToUpper(), Value.Trim());
      }
    } // ColumnDictionary...
    #endregion // COLUMN DICTIONARY
  }// EGMsImport
}
