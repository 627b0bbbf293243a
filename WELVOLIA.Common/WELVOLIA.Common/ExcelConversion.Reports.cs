// The mailing report writers of ExcelConversion (part): each writes the data set of one
// report into a workbook through the SpreadsheetGear replacement: the report's title, the header
// rows the mailing gives (site, generated, ...), its period, then every table of the data set with
// a row of column names above its rows.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Logger;
using SpreadsheetGear;

namespace WELVOLIA.Common
{
  public static partial class ExcelConversion
  {
    // Who asks for the workbook (the mailing is the only caller).
    public enum CalledFrom
    {
      Mailing = 0
    } // CalledFrom

    // Fill of the rows of column names when the workbook is written with styles.
    private static readonly Color m_column_names_color = new Color(217, 214, 214);

    /// <summary>
    /// FileName with the extension of the format written.
    /// </summary>
    public static String GetFullFileName(String FileName)
    {
      String _file_name;

      _file_name = FileName;
      SetFileExtensionAndMaxRows(null, ref _file_name);

      return _file_name;
    } // GetFullFileName

    /// <summary>
    /// Writes the data set to FileName + the extension of the format, given back in Extension.
    /// </summary>
    public static Boolean DataSetToExcel(DataSet Data, String FileName, Dictionary<String, String> HeaderData, out String Extension)
    {
      String _full_name;

      _full_name = GetFullFileName(FileName);
      Extension = _full_name.Substring((FileName ?? String.Empty).Length);

      return WriteReport(Data, _full_name, null, HeaderData, null, false, false);
    } // DataSetToExcel

    /// <summary>
    /// Writes the data set to FileName, which already has its extension.
    /// </summary>
    public static Boolean DataSetToExcel(DataSet Data, String FileName, Dictionary<String, String> HeaderData)
    {
      return WriteReport(Data, FileName, null, HeaderData, null, false, false);
    } // DataSetToExcel

    /// <summary>
    /// As DataSetToExcel, the columns widened to their longest text when AutoFitColumns.
    /// </summary>
    public static Boolean DataSetToExcel(DataSet Data, String FileName, Dictionary<String, String> HeaderData, Boolean AutoFitColumns)
    {
      return WriteReport(Data, FileName, null, HeaderData, null, AutoFitColumns, false);
    } // DataSetToExcel

    /// <summary>
    /// As DataSetToExcel; with WithStyles the rows of column names are filled. IsWithStyles says
    /// whether the workbook was written with styles.
    /// </summary>
    public static Boolean DataSetToExcel(DataSet Data, String FileName, out Boolean IsWithStyles, Dictionary<String, String> HeaderData, Boolean AutoFitColumns, Boolean WithStyles)
    {
      Boolean _written;

      _written = WriteReport(Data, FileName, null, HeaderData, null, AutoFitColumns, WithStyles);
      IsWithStyles = _written && WithStyles;

      return _written;
    } // DataSetToExcel

    public static Boolean GameStatisticsToExcel(DataSet Data, DateTime DateFrom, DateTime DateTo, ref String FileName, Dictionary<String, String> HeaderData)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Game statistics", HeaderData, Period(DateFrom, DateTo), true, true);
    } // GameStatisticsToExcel

    public static Boolean ConnectedTerminalsToExcel(DataSet Data, DateTime DateFrom, DateTime DateTo, ref String FileName, Dictionary<String, String> HeaderData, CalledFrom Caller)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Connected terminals", HeaderData, Period(DateFrom, DateTo), true, true);
    } // ConnectedTerminalsToExcel

    public static Boolean GamingHallConnectedTerminalsToExcel(DataSet Data, DateTime DateFrom, DateTime DateTo, ref String FileName, Dictionary<String, String> HeaderData, CalledFrom Caller)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Gaming hall connected terminals", HeaderData, Period(DateFrom, DateTo), true, true);
    } // GamingHallConnectedTerminalsToExcel

    public static Boolean TerminalsWithoutActivityToExcel(DataSet Data, ref String FileName, Dictionary<String, String> HeaderData)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Terminals without activity", HeaderData, null, true, true);
    } // TerminalsWithoutActivityToExcel

    public static Boolean WxpMachineMetersToExcel(DataSet Data, ref String FileName, Dictionary<String, String> HeaderData)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Machine meters", HeaderData, null, true, true);
    } // WxpMachineMetersToExcel

    public static Boolean MachineAndGameReportToExcel(DataSet Data, ref String FileName, Dictionary<String, String> HeaderData, DateTime DateFrom)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Machines and games", HeaderData, Period(DateFrom, null), true, true);
    } // MachineAndGameReportToExcel

    public static Boolean HourlyScoreReportToExcel(DataSet Data, DateTime Opening, ref String FileName, Dictionary<String, String> HeaderData)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Hourly score", HeaderData, Period(Opening, null), true, true);
    } // HourlyScoreReportToExcel

    public static Boolean HourlyScoreReportToExcelGeneric(DataSet Data, DateTime Opening, ref String FileName, Dictionary<String, String> HeaderData)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Hourly score", HeaderData, Period(Opening, null), true, true);
    } // HourlyScoreReportToExcelGeneric

    public static Boolean CurrentChipStockOnFloorToExcel(DataSet Data, ref String FileName, Dictionary<String, String> HeaderData)
    {
      FileName = GetFullFileName(FileName);

      return WriteReport(Data, FileName, "Chip stock on floor", HeaderData, null, true, true);
    } // CurrentChipStockOnFloorToExcel

    // The header rows of a period: its start, and its end when given.
    private static Dictionary<String, String> Period(DateTime DateFrom, Nullable<DateTime> DateTo)
    {
      Dictionary<String, String> _period;

      _period = new Dictionary<String, String>();
      _period.Add("From", DateFrom.ToString("yyyy-MM-dd HH:mm"));
      if (DateTo.HasValue)
      {
        _period.Add("To", DateTo.Value.ToString("yyyy-MM-dd HH:mm"));
      }

      return _period;
    } // Period

    /// <summary>
    /// Writes the workbook: the title, the header rows (name, value), the period rows, a blank row,
    /// then each table: its name when there are several, its column names and its rows (up to the
    /// rows the format holds). False (logged) when there is no data or the file can't be written.
    /// </summary>
    private static Boolean WriteReport(DataSet Data, String FileName, String Title, Dictionary<String, String> HeaderData,
                                       Dictionary<String, String> PeriodData, Boolean AutoFitColumns, Boolean WithStyles)
    {
      IWorkbook _book;
      IRange _cells;
      Int32 _row;
      Dictionary<Int32, Int32> _widths;

      if (Data == null || String.IsNullOrEmpty(FileName))
      {
        Log.Error("ExcelConversion: no data or no file name for the report.");

        return false;
      }

      _book = null;
      try
      {
        _book = Factory.GetWorkbook();
        _cells = _book.Worksheets[0].Cells;
        _widths = new Dictionary<Int32, Int32>();
        _row = 0;

        if (!String.IsNullOrEmpty(Title))
        {
          _cells[_row, 0].Value = Title;
          _row++;
        }

        foreach (Dictionary<String, String> _rows in new Dictionary<String, String>[] { HeaderData, PeriodData })
        {
          if (_rows == null)
          {
            continue;
          }
          foreach (KeyValuePair<String, String> _header in _rows)
          {
            _cells[_row, 0].Value = _header.Key;
            _cells[_row, 1].Value = _header.Value;
            _row++;
          }
        }
        if (_row > 0)
        {
          _row++;
        }

        foreach (DataTable _table in Data.Tables)
        {
          if (Data.Tables.Count > 1)
          {
            _cells[_row, 0].Value = _table.TableName;
            _row++;
          }

          for (Int32 _col = 0; _col < _table.Columns.Count; _col++)
          {
            _cells[_row, _col].Value = _table.Columns[_col].ColumnName;
            if (WithStyles)
            {
              _cells[_row, _col].Interior.Color = m_column_names_color;
            }
            Widen(_widths, _col, _table.Columns[_col].ColumnName);
          }
          _row++;

          foreach (DataRow _data_row in _table.Rows)
          {
            if (_row >= MaxRows)
            {
              Log.Warning("ExcelConversion: " + FileName + ": rows beyond " + MaxRows.ToString() + " are left out.");
              break;
            }
            for (Int32 _col = 0; _col < _table.Columns.Count; _col++)
            {
              Object _value = _data_row[_col];
              if (_value is DateTime)
              {
                _value = ((DateTime)_value).ToString("yyyy-MM-dd HH:mm:ss");
              }
              _cells[_row, _col].Value = _value;
              Widen(_widths, _col, _value == null ? String.Empty : _value.ToString());
            }
            _row++;
          }
          _row++;
        }

        if (AutoFitColumns)
        {
          foreach (KeyValuePair<Int32, Int32> _width in _widths)
          {
            _cells[0, _width.Key].ColumnWidth = Math.Min(_width.Value + 2, 255);
          }
        }

        _book.SaveAs(FileName, ExcelVersion == EXCEL_VERSION.BEFORE_2007 || FileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase)
                                 ? FileFormat.Excel8 : FileFormat.OpenXMLWorkbook);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Error("ExcelConversion: error writing " + FileName + ".");

        return false;
      }
      finally
      {
        if (_book != null)
        {
          _book.Close();
        }
      }
    } // WriteReport

    private static void Widen(Dictionary<Int32, Int32> Widths, Int32 Column, String Text)
    {
      Int32 _width;

      if (!Widths.TryGetValue(Column, out _width) || _width < Text.Length)
      {
        Widths[Column] = Text.Length;
      }
    } // Widen
  } // ExcelConversion
}
