// Spreadsheet helpers shared by the importers and exporters: the file format to write (xls before
// Excel 2007, xlsx after) with its extension and row limit, and the conversion of a cell value to
// a date. Partial: the Mailing report writers (DataSetToExcel, ...) are another part.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Office.Interop.Excel;

namespace WELVOLIA.Common
{
  public static partial class ExcelConversion
  {
    public enum EXCEL_VERSION
    {
      BEFORE_2007 = 0,
      AFTER_2007 = 1
    } // EXCEL_VERSION

    private const Int32 MAX_ROWS_BEFORE_2007 = 65536;
    private const Int32 MAX_ROWS_AFTER_2007 = 1048576;

    private static EXCEL_VERSION m_excel_version = EXCEL_VERSION.AFTER_2007;

    // Format of the files written, as the last SetFileExtensionAndMaxRows decided.
    public static EXCEL_VERSION ExcelVersion
    {
      get { return m_excel_version; }
    }

    // Rows a sheet of that format holds.
    public static Int32 MaxRows
    {
      get { return m_excel_version == EXCEL_VERSION.BEFORE_2007 ? MAX_ROWS_BEFORE_2007 : MAX_ROWS_AFTER_2007; }
    }

    /// <summary>
    /// Chooses the format from the installed Excel (version 12.0, Excel 2007, and later write xlsx;
    /// older ones xls) and gives FileName that extension. Without Excel (ExcelApp null, or its
    /// version unreadable) the xlsx format is used, which the spreadsheet writer produces by itself.
    /// </summary>
    public static void SetFileExtensionAndMaxRows(Application ExcelApp, ref String FileName)
    {
      Double _version;

      m_excel_version = EXCEL_VERSION.AFTER_2007;
      if (ExcelApp != null)
      {
        try
        {
          if (Double.TryParse(ExcelApp.Version, NumberStyles.Float, CultureInfo.InvariantCulture, out _version) && _version < 12.0)
          {
            m_excel_version = EXCEL_VERSION.BEFORE_2007;
          }
        }
        catch (Exception)
        {
          m_excel_version = EXCEL_VERSION.AFTER_2007;
        }
      }

      FileName = (FileName ?? String.Empty) + (m_excel_version == EXCEL_VERSION.BEFORE_2007 ? ".xls" : ".xlsx");
    } // SetFileExtensionAndMaxRows

    /// <summary>
    /// A cell value as a date: a date as it is, a number as an Excel serial date (e.g. 45292 is
    /// 2024-01-01), a text as a date of the current culture (or a serial date written as text).
    /// False when the value is empty or none of these.
    /// </summary>
    public static Boolean ConvertDateTime(Object Value, out DateTime Date)
    {
      Double _serial;
      String _text;

      Date = DateTime.MinValue;
      if (Value == null || Value is DBNull)
      {
        return false;
      }

      if (Value is DateTime)
      {
        Date = (DateTime)Value;
        return true;
      }

      try
      {
        if (Value is Double || Value is Single || Value is Decimal || Value is Int32 || Value is Int64 || Value is Int16)
        {
          Date = DateTime.FromOADate(Convert.ToDouble(Value));
          return true;
        }

        _text = Value.ToString().Trim();
        if (_text.Length == 0)
        {
          return false;
        }
        if (DateTime.TryParse(_text, CultureInfo.CurrentCulture, DateTimeStyles.None, out Date))
        {
          return true;
        }
        if (Double.TryParse(_text, NumberStyles.Float, CultureInfo.CurrentCulture, out _serial))
        {
          Date = DateTime.FromOADate(_serial);
          return true;
        }
      }
      catch (ArgumentException)
      {
        // A number outside the serial date range.
      }

      Date = DateTime.MinValue;
      return false;
    } // ConvertDateTime
  } // ExcelConversion
}
