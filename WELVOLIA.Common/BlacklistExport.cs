/*
 * Builds a spreadsheet of blacklist rows from a DataTable, writes it to a Reports folder above the
 * working directory, and can open it afterwards. A static constructor picks one of two column
 * layouts once, from an extended-list setting, and fills a shared map from column name to header
 * label. Export drives the run: it briefly starts Excel only to settle the file name, builds the
 * workbook with SpreadsheetGear, then calls SetHeader for row 0 and SetRows for each data row.
 * SetHeader and SetRows branch on the same mode flag, so their column positions must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SpreadsheetGear;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;
using WELVOLIA.CommonA;
using Application = Microsoft.Office.Interop.Excel.Application;
using Border = Microsoft.Office.Interop.Excel.Border;
using Color = System.Drawing.Color;
using Constants = WELVOLIA.Common.ExcelConversion;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace WELVOLIA.Common
{
  /// <summary>
  /// All members are static; no state is kept between exports beyond the two fields filled by the
  /// static constructor.
  /// </summary>
  public class BlacklistExport
  {
   
    /// <summary>
    /// Maps each DataTable column name to its header label; SetHeader reads labels by key, so a key
    /// absent here throws KeyNotFoundException while the header is written.
    /// </summary>
    private static Dictionary<String, String> m_columns;
    /// <summary>
    /// Selects the 11-column or the 16-column layout in both SetHeader and SetRows; it is read
    /// once, so a changed setting takes effect only in a new process.
    /// </summary>
    private static Boolean m_is_extended_list;
    private const String OUTPUT_FOLDER = "Reports";
    
    //Initialize any helper
    static BlacklistExport()
    {
      m_columns = new System.Collections.Generic.Dictionary<string, string>();
      // The static constructor runs once, before any member is first used, so the labels below are
      // fetched a single time and reused by every later export.
      m_is_extended_list = WELVOLIA.CommonA.Misc.IsUseBarredListExtended();
      if (!m_is_extended_list)
      {
        m_columns.Add("blkf_reference", Resource.String("STR_FRM_BLACKLIST_IMPORT_REFERENCE"));
        m_columns.Add("blkf_name", Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"));
        m_columns.Add("blkf_middle_name", Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLENAME"));
        m_columns.Add("blkf_lastname_1", Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME1"));
        m_columns.Add("blkf_lastname_2", Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"));
        m_columns.Add("blkf_document_type", Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"));
        m_columns.Add("blkf_document", Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"));
        m_columns.Add("bklf_exclusion_date", Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DATE"));
        m_columns.Add("bklf_reason_type", Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_TYPE"));
        m_columns.Add("bklf_reason_description", Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION"));
        m_columns.Add("bklf_exclusion_duration", Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DURATION"));
      }
      else
      {
        // Extended layout: the same first seven keys with partly different labels, then address,
        // city, state, zip, birth date, gender, exclusion start and end dates and the bar type, 16
        // entries in all.
        m_columns.Add("blkf_reference", Resource.String("STR_FRM_BLACKLIST_IMPORT_BARRED_REFERENCE"));
        m_columns.Add("blkf_name", Resource.String("STR_FRM_BLACKLIST_IMPORT_FIRST_NAME"));
        m_columns.Add("blkf_middle_name", Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLE_INITIAL"));
        m_columns.Add("blkf_lastname_1", Resource.String("STR_FRM_BLACKLIST_IMPORT_LAST_NAME"));
        m_columns.Add("blkf_lastname_2", Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"));
        m_columns.Add("blkf_document_type", Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"));
        m_columns.Add("blkf_document", Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"));
        m_columns.Add("blkf_address", Resource.String("STR_FRM_BLACKLIST_IMPORT_ADDRESS"));
        m_columns.Add("blkf_city", Resource.String("STR_FRM_BLACKLIST_IMPORT_CITY"));
        m_columns.Add("blkf_state", Resource.String("STR_FRM_BLACKLIST_IMPORT_STATE"));
        m_columns.Add("blkf_zip", Resource.String("STR_FRM_BLACKLIST_IMPORT_ZIP"));
        m_columns.Add("blkf_birth_date", Resource.String("STR_FRM_BLACKLIST_IMPORT_BIRTH_DATE"));
        m_columns.Add("blkf_gender", Resource.String("STR_FRM_BLACKLIST_IMPORT_GENDER"));
        m_columns.Add("bklf_exclusion_date", Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_START_DATE"));
        m_columns.Add("blkf_exclusion_date_end", Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_END_DATE"));
        m_columns.Add("bklf_reason_type", Resource.String("STR_FRM_BLACKLIST_IMPORT_BAR_TYPE"));
      }
    }

    /// <summary>
    /// Table must contain every column SetRows reads for the active layout; a missing column throws
    /// inside the row loop and surfaces as the wrapped exception from the catch below. An empty
    /// table still produces a file holding only the header row.
    /// </summary>
    public static void Export(DataTable Table, Boolean OpenDocument = false)
    {
      // Kept so its date and number formats can be copied onto the en-US culture set below.
      CultureInfo _save_culture = Thread.CurrentThread.CurrentCulture;
      String _file_name_path;
      Application _excelApp = null;
      IWorkbook _workbook = null;
      IWorksheet _sheet = null;
      
      // The timestamp has a one-second resolution, for example
      // bralavia_blacklist_export_20240131235959. Two exports in the same second get the same name,
      // and File.Create then replaces the first file.
      _file_name_path = String.Format("{0}{1}", "bralavia_blacklist_export_", DateTime.Now.ToString("yyyyMMddHHmmss"));
      
      // The thread culture becomes en-US carrying the previous date and number formats, so text
      // rules such as the ToUpper in SetRows follow en-US while dates and numbers keep their
      // earlier formatting.
      try
      {
        //Set culture
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", true);
        Thread.CurrentThread.CurrentCulture.DateTimeFormat = _save_culture.DateTimeFormat; // revert these changes when using DateTime fields
        Thread.CurrentThread.CurrentCulture.NumberFormat = _save_culture.NumberFormat; // revert these changes when using Numeric fields

        _excelApp = null;
        
        try
        {
          // Creating the Excel COM object throws if Excel cannot be started, for example when it
          // is not installed; that case is tolerated and a null instance is passed on.
          _excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
          _excelApp.DisplayAlerts = false;
        }
        catch (Exception)
        {
          _excelApp = null;
        }
        
        // The Excel instance, or null, is used only by this call, which receives the bare file
        // name by reference and may change it before the folder path is prefixed.
        Constants.SetFileExtensionAndMaxRows(_excelApp, ref _file_name_path);
        if (_excelApp != null)
        {
          // Excel is closed and its COM reference released straight away, because the workbook
          // itself is built with SpreadsheetGear, not with Excel.
          _excelApp.Quit();
          Marshal.ReleaseComObject(_excelApp);
        }

        // Workbook creation.
        _workbook = Factory.GetWorkbook();
        // The first sheet of the new workbook receives the header at row 0 and data from row 1 on.
        _sheet = _workbook.Worksheets[0];
        // Set Header.
        SetHeader(_sheet);

        // Starts at 1 because row 0 holds the header; with three table rows the data lands in
        // sheet rows 1, 2 and 3.
        var _sequence = 1;
        // Insert rows.
        foreach (DataRow _row in Table.Rows)
        {
          SetRows(_sheet, _row, _sequence);
          _sequence++;
        }
        // Resolves against the process working directory, not the executable's folder: with a
        // working directory of C:\App\bin the file goes to C:\App\bin\..\Reports.
        String _root_path = System.Environment.CurrentDirectory +
          Path.DirectorySeparatorChar +
          ".." +
          Path.DirectorySeparatorChar +
          OUTPUT_FOLDER;

        if (!Directory.Exists(_root_path))
        {
          Directory.CreateDirectory(_root_path);
        }

        // Only now does the name become a full path; the earlier extension call saw just the bare
        // name.
        _file_name_path = _root_path + Path.DirectorySeparatorChar + _file_name_path;

        // To create a new file.
        FileStream _file_stream = File.Create(_file_name_path);
        // The save format follows the Excel version setting: Excel8 is the binary .xls format and
        // OpenXMLWorkbook is the .xlsx format.
        switch (Constants.ExcelVersion)
        {
          case Constants.EXCEL_VERSION.BEFORE_2007:
            _workbook.SaveToStream(_file_stream, FileFormat.Excel8);
            break;
          case Constants.EXCEL_VERSION.AFTER_2007:
            _workbook.SaveToStream(_file_stream, FileFormat.OpenXMLWorkbook);
            break;
          default:
            break;
        }

        // Name stays readable after Close, so the check below uses the full path the stream was
        // created with.
        _file_stream.Close();
        
        // Process.Start with a file path hands it to the shell, which opens it in the program
        // associated with its extension.
        if (OpenDocument)
        {
          if (File.Exists(_file_stream.Name))
          {
            System.Diagnostics.Process.Start(_file_stream.Name);
          }
        }
      }
      catch (Exception _ex)
      {
        // Throw.
        throw new Exception(_ex.Message, _ex);
      }
    }
    //! <summary>
    //! //Return the reason type
    //! </summary>
    //! <returns>Returns the reason type</returns> 
    public static String GetBlockReasonType(Object ReasonType)
    {
      // Any failure, whether a null value, text that does not parse as an ENUM_BLACKLIST_REASON
      // member, or a value with no entry in the lookup, returns the "other" reason text instead of
      // throwing, so one bad row does not stop an export.
      try
      {
        // The helper's result is indexed by enum value to get display text; it is rebuilt on every
        // call, that is once per exported row.
        var _enumType = EnumHelper.ToDictionary2<ENUM_BLACKLIST_REASON>();

        // Enum.Parse accepts a member name or a numeric string, so a stored value 2 parses to the
        // member whose value is 2, and a number with no named member also parses and then fails
        // only at the lookup.
        ENUM_BLACKLIST_REASON _flags = ConvertObjectToEnum<ENUM_BLACKLIST_REASON>(ReasonType); 
        return _enumType[_flags]; 
      } 
      catch (Exception)
      {
        return Resource.String("STR_ENUM_BLACKLIST_REASON_OTHER");
      }
    }
    #region " Private  Methods "

    /// <summary>
    /// Writes row 0 with labels from m_columns in the same column order SetRows fills; each header
    /// cell also gets a column width and an aquamarine fill.
    /// </summary>
    private static void SetHeader(IWorksheet Sheet)
    {
      // The standard layout uses width 20 for document type, exclusion date and duration and 25
      // elsewhere; the extended layout uses 20 only for document type.
      if (!m_is_extended_list)
      {
        IRange cellTmp = Sheet.Cells[0, 0];
        cellTmp.Value = m_columns["blkf_reference"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 1];
        cellTmp.Value = m_columns["blkf_name"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 2];
        cellTmp.Value = m_columns["blkf_middle_name"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 3];
        cellTmp.Value = m_columns["blkf_lastname_1"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 4];
        cellTmp.Value = m_columns["blkf_lastname_2"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 5];
        cellTmp.Value = m_columns["blkf_document_type"];
        cellTmp.ColumnWidth = 20.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 6];
        cellTmp.Value = m_columns["blkf_document"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 7];
        cellTmp.Value = m_columns["bklf_exclusion_date"];
        cellTmp.ColumnWidth = 20.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 8];
        cellTmp.Value = m_columns["bklf_reason_type"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 9];
        cellTmp.Value = m_columns["bklf_reason_description"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 10];
        cellTmp.Value = m_columns["bklf_exclusion_duration"];
        cellTmp.ColumnWidth = 20.0;
        cellTmp.Interior.Color = Colors.Aquamarine;
      }
      else
      {
        IRange cellTmp = Sheet.Cells[0, 0];
        cellTmp.Value = m_columns["blkf_reference"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 1];
        cellTmp.Value = m_columns["blkf_name"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 2];
        cellTmp.Value = m_columns["blkf_middle_name"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 3];
        cellTmp.Value = m_columns["blkf_lastname_1"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 4];
        cellTmp.Value = m_columns["blkf_lastname_2"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 5];
        cellTmp.Value = m_columns["blkf_document_type"];
        cellTmp.ColumnWidth = 20.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 6];
        cellTmp.Value = m_columns["blkf_document"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 7];
        cellTmp.Value = m_columns["blkf_address"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 8];
        cellTmp.Value = m_columns["blkf_city"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 9];
        cellTmp.Value = m_columns["blkf_state"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 10];
        cellTmp.Value = m_columns["blkf_zip"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 11];
        cellTmp.Value = m_columns["blkf_birth_date"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 12];
        cellTmp.Value = m_columns["blkf_gender"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 13];
        cellTmp.Value = m_columns["bklf_exclusion_date"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 14];
        cellTmp.Value = m_columns["blkf_exclusion_date_end"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;

        cellTmp = Sheet.Cells[0, 15];
        cellTmp.Value = m_columns["bklf_reason_type"];
        cellTmp.ColumnWidth = 25.0;
        cellTmp.Interior.Color = Colors.Aquamarine;
      }
    }

    /// <summary>
    /// Used only by the standard layout. DBNull or non-numeric text makes Convert.ToInt32 throw,
    /// and any exception from the lookup is treated the same, giving an empty cell.
    /// </summary>
    private static String GetDocumentType(Object DocType)
    {
      try
      {
        return IdentificationTypes.DocIdTypeString(Convert.ToInt32(DocType));
      }
      catch (Exception)
      {
        return "";
      }
    }
    
    /// <summary>
    /// RowIndex is the sheet row, one more than the table row's position. Cell columns must match
    /// SetHeader. DBNull text becomes an empty string, missing dates become 1 January 1900 and a
    /// missing duration becomes 0, so every cell gets a value.
    /// </summary>
    private static void SetRows(IWorksheet Sheet, DataRow Row, Int32 RowIndex)
    {
      if (!m_is_extended_list)
      {
        Sheet.Cells[RowIndex, 0].Value = Row["blkf_reference"] == DBNull.Value ? "" : Row["blkf_reference"];
        Sheet.Cells[RowIndex, 1].Value = Row["blkf_name"] == DBNull.Value ? "" : Row["blkf_name"];
        Sheet.Cells[RowIndex, 2].Value = Row["blkf_middle_name"] == DBNull.Value ? "" : Row["blkf_middle_name"];
        Sheet.Cells[RowIndex, 3].Value = Row["blkf_lastname_1"] == DBNull.Value ? "" : Row["blkf_lastname_1"];
        Sheet.Cells[RowIndex, 4].Value = Row["blkf_lastname_2"] == DBNull.Value ? "" : Row["blkf_lastname_2"];
        // The standard layout turns the document type into text through GetDocumentType, while the
        // extended layout below writes the stored value unchanged.
        Sheet.Cells[RowIndex, 5].Value = GetDocumentType(Row["blkf_document_type"]); 
        Sheet.Cells[RowIndex, 6].Value = Row["blkf_document"] == DBNull.Value ? "" : Row["blkf_document"];
        // A missing exclusion date is written as 1900-01-01 rather than left blank, so the column
        // holds only date values.
        Sheet.Cells[RowIndex, 7].Value = Row["bklf_exclusion_date"] == DBNull.Value ? new DateTime(1900, 1, 1) : Row["bklf_exclusion_date"];
        Sheet.Cells[RowIndex, 8].Value = GetBlockReasonType(Row["bklf_reason_type"]);
        Sheet.Cells[RowIndex, 9].Value = Row["bklf_reason_description"] == DBNull.Value ? "" : Row["bklf_reason_description"];
        Sheet.Cells[RowIndex, 10].Value = Row["bklf_exclusion_duration"] == DBNull.Value ? 0 : Row["bklf_exclusion_duration"];
      }
      else
      {
        Sheet.Cells[RowIndex, 0].Value = Row["blkf_reference"] == DBNull.Value ? "" : Row["blkf_reference"];
        Sheet.Cells[RowIndex, 1].Value = Row["blkf_name"] == DBNull.Value ? "" : Row["blkf_name"];
        Sheet.Cells[RowIndex, 2].Value = Row["blkf_middle_name"] == DBNull.Value ? "" : Row["blkf_middle_name"];
        Sheet.Cells[RowIndex, 3].Value = Row["blkf_lastname_1"] == DBNull.Value ? "" : Row["blkf_lastname_1"];
        Sheet.Cells[RowIndex, 4].Value = Row["blkf_lastname_2"] == DBNull.Value ? "" : Row["blkf_lastname_2"];
        Sheet.Cells[RowIndex, 5].Value = Row["blkf_document_type"] == DBNull.Value ? "" : Row["blkf_document_type"];
        Sheet.Cells[RowIndex, 6].Value = Row["blkf_document"] == DBNull.Value ? "" : Row["blkf_document"];
        Sheet.Cells[RowIndex, 7].Value = Row["blkf_address"] == DBNull.Value ? "" : Row["blkf_address"];
        Sheet.Cells[RowIndex, 8].Value = Row["blkf_city"] == DBNull.Value ? "" : Row["blkf_city"];
        Sheet.Cells[RowIndex, 9].Value = Row["blkf_state"] == DBNull.Value ? "" : Row["blkf_state"];
        Sheet.Cells[RowIndex, 10].Value = Row["blkf_zip"] == DBNull.Value ? "" : Row["blkf_zip"];
        Sheet.Cells[RowIndex, 11].Value = Row["blkf_birth_date"] == DBNull.Value ? new DateTime(1900, 1, 1) : Row["blkf_birth_date"];
        Sheet.Cells[RowIndex, 12].Value = Row["blkf_gender"] == DBNull.Value ? "" : Row["blkf_gender"];
        Sheet.Cells[RowIndex, 13].Value = Row["bklf_exclusion_date"] == DBNull.Value ? new DateTime(1900, 1, 1) : Row["bklf_exclusion_date"];
        Sheet.Cells[RowIndex, 14].Value = Row["blkf_exclusion_date_end"] == DBNull.Value ? new DateTime(1900, 1, 1) : Row["blkf_exclusion_date_end"];
        // The reason text is upper-cased only in the extended layout; ToUpper follows the thread
        // culture, which Export sets to en-US.
        Sheet.Cells[RowIndex, 15].Value = GetBlockReasonType(Row["bklf_reason_type"]).ToUpper();
      }
    }

    /// <summary>
    /// Value.ToString throws on null and Enum.Parse throws on text that is neither a member name
    /// nor a number; GetBlockReasonType relies on both to reach its fallback. Name matching is
    /// case-sensitive.
    /// </summary>
    private static T ConvertObjectToEnum<T>(object Value)
    {
      return (T) Enum.Parse(typeof(T), Value.ToString());
    }

    #endregion
  }
}
