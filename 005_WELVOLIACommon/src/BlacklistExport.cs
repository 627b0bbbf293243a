/*
 * Writes a DataTable of blacklist entries to a spreadsheet file with SpreadsheetGear, using one of
 * two column layouts chosen when the type is first used. The static constructor reads
 * Misc.IsUseBarredListExtended once and fills m_columns with 11 basic or 16 extended header
 * labels. Export writes the header through SetHeader and then one sheet row per DataRow through
 * SetRows, and SetHeader and SetRows have to agree on the column index of each field. It saves in
 * the format given by ExcelConversion.ExcelVersion and can open the result. Database nulls become
 * empty text, a fixed 1900 DateTime or zero, and document and reason codes are turned into display
 * text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Data;
using System.IO;
using SpreadsheetGear;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public class BlacklistExport
  {
    /// <summary>
    /// Maps each DataRow column name to its localized header label. SetHeader looks labels up by
    /// these keys, so a key missing from the active layout throws KeyNotFoundException. The "bklf_"
    /// spellings must stay as they are, because SetRows reads DataRow columns under the same names.
    /// </summary>
    private static Dictionary<String, String> m_columns;
    /// <summary>
    /// Static, so the layout is fixed after type initialization; a later change to the setting has
    /// no effect until the process restarts.
    /// </summary>
    private static Boolean m_is_extended_list;

    /// <summary>
    /// Runs once, before the first static member is used, so Resource.String is called at that
    /// moment for every label. Both branches start from an empty dictionary, which means no Add can
    /// hit a duplicate key.
    /// </summary>
    static BlacklistExport()
    {
      m_columns = new Dictionary<String, String>();
      m_is_extended_list = Misc.IsUseBarredListExtended();

      if (!m_is_extended_list)
      {
        m_columns.Add("blkf_reference",       Resource.String("STR_FRM_BLACKLIST_IMPORT_REFERENCE"));
        m_columns.Add("blkf_name",            Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"));
        m_columns.Add("blkf_middle_name",     Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLENAME"));
        m_columns.Add("blkf_lastname_1",      Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME1"));
        m_columns.Add("blkf_lastname_2",      Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"));
        m_columns.Add("blkf_document_type",   Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"));
        m_columns.Add("blkf_document",        Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"));
        m_columns.Add("bklf_exclusion_date",  Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DATE"));
        m_columns.Add("bklf_reason_type",     Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_TYPE"));
        m_columns.Add("bklf_reason_description", Resource.String("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION"));
        m_columns.Add("bklf_exclusion_duration", Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DURATION"));
      }
      else
      {
        m_columns.Add("blkf_reference",         Resource.String("STR_FRM_BLACKLIST_IMPORT_BARRED_REFERENCE"));
        m_columns.Add("blkf_name",              Resource.String("STR_FRM_BLACKLIST_IMPORT_FIRST_NAME"));
        m_columns.Add("blkf_middle_name",       Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLE_INITIAL"));
        m_columns.Add("blkf_lastname_1",        Resource.String("STR_FRM_BLACKLIST_IMPORT_LAST_NAME"));
        m_columns.Add("blkf_lastname_2",        Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"));
        m_columns.Add("blkf_document_type",     Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE"));
        m_columns.Add("blkf_document",          Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"));
        m_columns.Add("blkf_address",           Resource.String("STR_FRM_BLACKLIST_IMPORT_ADDRESS"));
        m_columns.Add("blkf_city",              Resource.String("STR_FRM_BLACKLIST_IMPORT_CITY"));
        m_columns.Add("blkf_state",             Resource.String("STR_FRM_BLACKLIST_IMPORT_STATE"));
        m_columns.Add("blkf_zip",               Resource.String("STR_FRM_BLACKLIST_IMPORT_ZIP"));
        m_columns.Add("blkf_birth_date",        Resource.String("STR_FRM_BLACKLIST_IMPORT_BIRTH_DATE"));
        m_columns.Add("blkf_gender",            Resource.String("STR_FRM_BLACKLIST_IMPORT_GENDER"));
        m_columns.Add("bklf_exclusion_date",    Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_START_DATE"));
        m_columns.Add("blkf_exclusion_date_end",Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_END_DATE"));
        m_columns.Add("bklf_reason_type",       Resource.String("STR_FRM_BLACKLIST_IMPORT_BAR_TYPE"));
      }
    }

    /// <summary>
    /// The Table must contain every column that SetRows reads for the active layout. If one is
    /// missing, the DataRow indexer throws and the outer catch wraps the error. Any failure reaches
    /// the caller as a new Exception that keeps the original as InnerException.
    /// </summary>
    public static void Export(DataTable Table, Boolean OpenDocument = false)
    {
      System.Globalization.CultureInfo _current_culture;
      String _file_name;

      _current_culture      = Thread.CurrentThread.CurrentCulture;
      // The name is a fixed prefix plus the local time to the second (14 digits). Two exports
      // within the same second get the same name, and the later File.Create overwrites the earlier
      // file.
      _file_name            = String.Format("{0}{1}", "bralavia_blacklist_export_", DateTime.Now.ToString("yyyyMMddHHmmss"));

      try
      {
        // The thread is switched to en-US, but the caller's date and number formats are copied
        // onto it. Passing true makes the CultureInfo writable, which the two assignments below
        // need; a read-only culture would throw InvalidOperationException.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", true);
        Thread.CurrentThread.CurrentCulture.DateTimeFormat = _current_culture.DateTimeFormat;
        Thread.CurrentThread.CurrentCulture.NumberFormat = _current_culture.NumberFormat;

        // Excel automation is only attempted. Any failure to start it is swallowed and null goes
        // on to ExcelConversion, so the export does not need Excel installed.
        Microsoft.Office.Interop.Excel.Application _excel_application = null;
        try
        {
          _excel_application = new Microsoft.Office.Interop.Excel.ApplicationClass();
          _excel_application.DisplayAlerts = false;
        }
        catch { _excel_application = null; }

        // _file_name is passed by ref, so this call can change it before File.Create uses it.
        ExcelConversion.SetFileExtensionAndMaxRows(_excel_application, ref _file_name);
        // The workbook is built in memory by SpreadsheetGear, whether or not the Excel application
        // above was created.
        SpreadsheetGear.IWorkbook _workbook = SpreadsheetGear.Factory.GetWorkbook();
        SpreadsheetGear.IWorksheet _worksheet;

        _worksheet = _workbook.Worksheets[0];

        // Row 0 holds the header, which is why data rows start at index 1.
        SetHeader(_worksheet);

        int _row_index;
        _row_index = 1;
        // Rows are written in the table's own order, and each sheet row is the DataRow's position
        // plus one. An empty table produces a file with only the header row.
        foreach (DataRow _row_data in Table.Rows)
        {
          SetRows(_worksheet, _row_data, _row_index);
          _row_index++;
        }
        
        // File.Create makes or truncates the file. A name without a directory resolves against the
        // process's current directory.
        using (FileStream _stream = File.Create(_file_name))
        {
          // The format follows ExcelConversion.ExcelVersion: Excel8 is the legacy binary workbook
          // format and OpenXMLWorkbook is the 2007-and-later format.
          switch (ExcelConversion.ExcelVersion)
          {
            case ExcelConversion.EXCEL_VERSION.BEFORE_2007:
              _workbook.SaveToStream(_stream, FileFormat.Excel8);
            break;

            case ExcelConversion.EXCEL_VERSION.AFTER_2007:
              _workbook.SaveToStream(_stream, FileFormat.OpenXMLWorkbook);
            break;
          }

          // The stream is closed before Process.Start so the data is flushed and the file is
          // released for the opening application. The Name property can still be read after Close.
          _stream.Close();

          if (OpenDocument && File.Exists(_stream.Name))
          {
            // Process.Start on a file path opens the file with whatever application the shell
            // associates with its extension.
            System.Diagnostics.Process.Start(_stream.Name);
          }
        }
      }
      catch (Exception _ex)
      {

        // Only the message and the inner exception carry the original failure on to the caller.
        throw new Exception(_ex.Message, _ex);
      }
    } // Export

    /// <summary>
    /// Turns a raw reason value into display text. The value's ToString is parsed as an
    /// ENUM_BLACKLIST_REASON, which accepts a member name or a numeric string, and that member is
    /// then looked up in EnumHelper.ToDictionary2. Every failure falls back to the "other" resource
    /// string: DBNull gives an empty string that Enum.Parse rejects, a name it does not know fails
    /// to parse, and a number with no entry in the dictionary fails the lookup. For example, 2
    /// becomes "2", parses to the member with value 2, and returns that member's text if the
    /// dictionary holds it.
    /// </summary>
    public static string GetBlockReasonType(Object ReasonType)
    {
      Dictionary<Enum, string> _list;
      ENUM_BLACKLIST_REASON _reason_type;

      try
      {
        _list = EnumHelper.ToDictionary2<ENUM_BLACKLIST_REASON>();
        _reason_type = ConvertObjectToEnum<ENUM_BLACKLIST_REASON>(ReasonType);
        return _list[_reason_type];
      }
      catch (Exception)
      {
        return Resource.String("STR_ENUM_BLACKLIST_REASON_OTHER");
      }
    } // GetBlockReasonType

    /// <summary>
    /// Fills row 0 with labels from m_columns in the same column order that SetRows uses, sets
    /// column widths of 20 or 25, and shades the header. Adding a column means changing m_columns,
    /// this method and SetRows together.
    /// </summary>
    private static void SetHeader(IWorksheet Sheet)
    {
      if (!m_is_extended_list)
      {
        IRange _cell;

        _cell = Sheet.Cells[0, 0];
        _cell.Value = m_columns["blkf_reference"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 1];
        _cell.Value = m_columns["blkf_name"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 2];
        _cell.Value = m_columns["blkf_middle_name"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 3];
        _cell.Value = m_columns["blkf_lastname_1"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 4];
        _cell.Value = m_columns["blkf_lastname_2"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 5];
        _cell.Value = m_columns["blkf_document_type"];
        _cell.ColumnWidth = 20;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 6];
        _cell.Value = m_columns["blkf_document"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 7];
        _cell.Value = m_columns["bklf_exclusion_date"];
        _cell.ColumnWidth = 20;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 8];
        _cell.Value = m_columns["bklf_reason_type"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 9];
        _cell.Value = m_columns["bklf_reason_description"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;

        _cell = Sheet.Cells[0, 10];
        _cell.Value = m_columns["bklf_exclusion_duration"];
        _cell.ColumnWidth = 20;
        _cell.Interior.Color = Colors.Aquamarine;
      }
      else
      {
        // Extended layout: columns 0 to 6 match the basic layout, followed by address, city,
        // state, zip, birth date, gender, exclusion start, exclusion end and bar type.
        IRange _cell;
        _cell = Sheet.Cells[0, 0];
        _cell.Value = m_columns["blkf_reference"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 1];
        _cell.Value = m_columns["blkf_name"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 2];
        _cell.Value = m_columns["blkf_middle_name"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 3];
        _cell.Value = m_columns["blkf_lastname_1"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 4];
        _cell.Value = m_columns["blkf_lastname_2"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 5];
        _cell.Value = m_columns["blkf_document_type"];
        _cell.ColumnWidth = 20;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 6];
        _cell.Value = m_columns["blkf_document"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 7];
        _cell.Value = m_columns["blkf_address"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 8];
        _cell.Value = m_columns["blkf_city"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 9];
        _cell.Value = m_columns["blkf_state"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 10];
        _cell.Value = m_columns["blkf_zip"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 11];
        _cell.Value = m_columns["blkf_birth_date"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 12];
        _cell.Value = m_columns["blkf_gender"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 13];
        _cell.Value = m_columns["bklf_exclusion_date"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 14];
        _cell.Value = m_columns["blkf_exclusion_date_end"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
        _cell = Sheet.Cells[0, 15];
        _cell.Value = m_columns["bklf_reason_type"];
        _cell.ColumnWidth = 25;
        _cell.Interior.Color = Colors.Aquamarine;
      }
    } // SetHeader

    /// <summary>
    /// Converts a numeric document type code to its text through
    /// IdentificationTypes.DocIdTypeString. Convert.ToInt32 throws on DBNull or non-numeric text,
    /// and any exception gives an empty string, so a bad value never stops the export.
    /// </summary>
    private static string GetDocumentType(Object DocType)
    {
      try
      {
        return IdentificationTypes.DocIdTypeString((Convert.ToInt32(DocType)));
      }
      catch (Exception)
      {
        return "";
      }
    }

    /// <summary>
    /// Writes one DataRow into sheet row RowIndex. Each column index must match the header written
    /// by SetHeader for the same layout.
    /// </summary>
    private static void SetRows(IWorksheet Sheet, DataRow Row, int RowIndex)
    {
      if (!m_is_extended_list)
      {
        // DBNull values are written as empty strings. Other values go in as their own objects, so
        // numbers and dates keep their cell types.
        Sheet.Cells[RowIndex, 0].Value = (Row["blkf_reference"] == DBNull.Value) ? ("") : (Row["blkf_reference"]);
        Sheet.Cells[RowIndex, 1].Value = (Row["blkf_name"] == DBNull.Value) ? ("") : (Row["blkf_name"]);
        Sheet.Cells[RowIndex, 2].Value = (Row["blkf_middle_name"] == DBNull.Value) ? ("") : (Row["blkf_middle_name"]);
        Sheet.Cells[RowIndex, 3].Value = (Row["blkf_lastname_1"] == DBNull.Value) ? ("") : (Row["blkf_lastname_1"]);
        Sheet.Cells[RowIndex, 4].Value = (Row["blkf_lastname_2"] == DBNull.Value) ? ("") : (Row["blkf_lastname_2"]);
        // The basic layout shows the document type as text. The extended layout (column 5 below)
        // writes the raw stored value.
        Sheet.Cells[RowIndex, 5].Value = GetDocumentType(Row["blkf_document_type"]);
        Sheet.Cells[RowIndex, 6].Value = (Row["blkf_document"] == DBNull.Value) ? ("") : (Row["blkf_document"]);
        // A DBNull exclusion date is written as the fixed DateTime(1900, 1, 1), so the column
        // always holds dates and never empty text.
        Sheet.Cells[RowIndex, 7].Value = (Row["bklf_exclusion_date"] == DBNull.Value) ? (new DateTime(1900, 1, 1)) : (Row["bklf_exclusion_date"]);
        Sheet.Cells[RowIndex, 8].Value = GetBlockReasonType(Row["bklf_reason_type"]);
        Sheet.Cells[RowIndex, 9].Value = (Row["bklf_reason_description"] == DBNull.Value) ? ("") : (Row["bklf_reason_description"]);
        // A DBNull duration is written as the number 0 rather than empty text.
        Sheet.Cells[RowIndex, 10].Value = (Row["bklf_exclusion_duration"] == DBNull.Value) ? (0) : (Row["bklf_exclusion_duration"]);
      }
      else
      {
        Sheet.Cells[RowIndex, 0].Value = (Row["blkf_reference"] == DBNull.Value) ? ("") : (Row["blkf_reference"]);
        Sheet.Cells[RowIndex, 1].Value = (Row["blkf_name"] == DBNull.Value) ? ("") : (Row["blkf_name"]);
        Sheet.Cells[RowIndex, 2].Value = (Row["blkf_middle_name"] == DBNull.Value) ? ("") : (Row["blkf_middle_name"]);
        Sheet.Cells[RowIndex, 3].Value = (Row["blkf_lastname_1"] == DBNull.Value) ? ("") : (Row["blkf_lastname_1"]);
        Sheet.Cells[RowIndex, 4].Value = (Row["blkf_lastname_2"] == DBNull.Value) ? ("") : (Row["blkf_lastname_2"]);
        Sheet.Cells[RowIndex, 5].Value = (Row["blkf_document_type"] == DBNull.Value) ? ("") : (Row["blkf_document_type"]);
        Sheet.Cells[RowIndex, 6].Value = (Row["blkf_document"] == DBNull.Value) ? ("") : (Row["blkf_document"]);
        Sheet.Cells[RowIndex, 7].Value = (Row["blkf_address"] == DBNull.Value) ? ("") : (Row["blkf_address"]);
        Sheet.Cells[RowIndex, 8].Value = (Row["blkf_city"] == DBNull.Value) ? ("") : (Row["blkf_city"]);
        Sheet.Cells[RowIndex, 9].Value = (Row["blkf_state"] == DBNull.Value) ? ("") : (Row["blkf_state"]);
        Sheet.Cells[RowIndex, 10].Value = (Row["blkf_zip"] == DBNull.Value) ? ("") : (Row["blkf_zip"]);
        // The birth date and both exclusion dates use the same fixed 1900 DateTime when they are
        // DBNull.
        Sheet.Cells[RowIndex, 11].Value = (Row["blkf_birth_date"] == DBNull.Value) ? (new DateTime(1900, 1, 1)) : (Row["blkf_birth_date"]);
        Sheet.Cells[RowIndex, 12].Value = (Row["blkf_gender"] == DBNull.Value) ? ("") : (Row["blkf_gender"]);
        Sheet.Cells[RowIndex, 13].Value = (Row["bklf_exclusion_date"] == DBNull.Value) ? (new DateTime(1900, 1, 1)) : (Row["bklf_exclusion_date"]);
        Sheet.Cells[RowIndex, 14].Value = (Row["blkf_exclusion_date_end"] == DBNull.Value) ? (new DateTime(1900, 1, 1)) : (Row["blkf_exclusion_date_end"]);
        // Upper-casing follows the thread's current culture, which is en-US while Export is
        // running.
        Sheet.Cells[RowIndex, 15].Value = GetBlockReasonType(Row["bklf_reason_type"]).ToUpper();
      }
    } // SetRows

    /// <summary>
    /// Convert an object to an enum value
    /// </summary>
    /// <typeparam name="T">Enumeration type</typeparam>
    /// <param name="Value">Value to convert</param>
    /// <returns>Enumerate value</returns>
    private static T ConvertObjectToEnum<T>(object Value)
    {
      // Value.ToString throws NullReferenceException on null, and Enum.Parse throws on text it
      // cannot match. The only caller shown, GetBlockReasonType, catches both.
      return (T)Enum.Parse(typeof(T), Value.ToString());
    }

  }
}
