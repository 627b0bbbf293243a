// Replacement for SpreadsheetGear.IWorkbook / IWorksheets: a workbook held as an NPOI workbook
// (HSSF for xls, XSSF for xlsx). Save writes back to the file it was opened from; SaveToStream
// writes the format asked, copying the cells into the other NPOI model when needed.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SpreadsheetGear
{
  /// <summary>
  /// Wraps an NPOI workbook behind the SpreadsheetGear workbook and worksheet interfaces; Save and
  /// SaveAs both end in SaveToStream's single NPOI write, and after Close any call that reaches the
  /// book throws.
  /// </summary>
  public interface IWorkbook
  {
    IWorksheets Worksheets { get; }
    String FullName { get; }
    void Save();
    void SaveAs(String FileName, FileFormat FileFormat);
    void SaveToStream(Stream Stream, FileFormat FileFormat);
    void Close();
  } // IWorkbook

  public interface IWorksheets
  {
    IWorksheet this[int Index] { get; }
    int Count { get; }
  } // IWorksheets

  internal class Workbook : IWorkbook, IWorksheets
  {
    private NPOI.SS.UserModel.IWorkbook m_book;
    private String m_file_name;
    private readonly List<Worksheet> m_sheets;
    // Fills set through IInterior.Color, kept so a conversion to the other file format keeps them.
    internal readonly Dictionary<Tuple<int, int, int>, Color> Fills;

    internal Workbook(NPOI.SS.UserModel.IWorkbook Book, String FileName)
    {
      m_book = Book;
      m_file_name = FileName;
      m_sheets = new List<Worksheet>();
      Fills = new Dictionary<Tuple<int, int, int>, Color>();
      for (int _idx = 0; _idx < Book.NumberOfSheets; _idx++)
      {
        m_sheets.Add(new Worksheet(this, _idx));
      }
    } // Workbook

    internal NPOI.SS.UserModel.IWorkbook Book
    {
      get
      {
        if (m_book == null)
        {
          throw new InvalidOperationException("The workbook is closed.");
        }
        return m_book;
      }
    }

    public IWorksheets Worksheets
    {
      get { return this; }
    }

    public String FullName
    {
      get { return m_file_name; }
    }

    public IWorksheet this[int Index]
    {
      get { return m_sheets[Index]; }
    }

    public int Count
    {
      get { return m_sheets.Count; }
    }

    public void Save()
    {
      if (m_file_name == null)
      {
        throw new InvalidOperationException("The workbook has no file name: use SaveAs or SaveToStream.");
      }
      SaveAs(m_file_name, FormatOf(m_file_name));
    } // Save

    public void SaveAs(String FileName, FileFormat FileFormat)
    {
      using (FileStream _fs = new FileStream(FileName, FileMode.Create, FileAccess.Write))
      {
        SaveToStream(_fs, FileFormat);
      }
      m_file_name = FileName;
    } // SaveAs

    public void SaveToStream(Stream Stream, FileFormat FileFormat)
    {
      NPOI.SS.UserModel.IWorkbook _out;

      _out = Book;
      // Saving in the other file format goes through Convert. It copies only sheet names, row
      // heights, the widths of the first 256 columns, the cell values CellValues reads and the
      // recorded fills. SpreadsheetGear itself writes the whole workbook in either format.
      if (FileFormat == FileFormat.Excel8 && !(_out is HSSFWorkbook))
      {
        _out = Convert(new HSSFWorkbook());
      }
      else if (FileFormat == FileFormat.OpenXMLWorkbook && !(_out is XSSFWorkbook))
      {
        _out = Convert(new XSSFWorkbook());
      }

      // NPOI closes the stream it writes to unless told to leave it open; the caller closes it.
      _out.Write(Stream, true);
      Stream.Flush();
    } // SaveToStream

    public void Close()
    {
      if (m_book != null)
      {
        m_book.Close();
        m_book = null;
      }
    } // Close

    private static FileFormat FormatOf(String FileName)
    {
      return String.Equals(Path.GetExtension(FileName), ".xls", StringComparison.OrdinalIgnoreCase)
             ? FileFormat.Excel8 : FileFormat.OpenXMLWorkbook;
    } // FormatOf

    // Copies sheets, cell values, column widths and the fills set here into another NPOI model.
    private NPOI.SS.UserModel.IWorkbook Convert(NPOI.SS.UserModel.IWorkbook Target)
    {
      NPOI.SS.UserModel.ISheet _src;
      NPOI.SS.UserModel.ISheet _dst;
      IRow _src_row;
      IRow _dst_row;
      ICell _dst_cell;
      int _max_col;

      for (int _s = 0; _s < Book.NumberOfSheets; _s++)
      {
        _src = Book.GetSheetAt(_s);
        _dst = Target.CreateSheet(_src.SheetName);
        _max_col = 0;
        for (int _r = _src.FirstRowNum; _r <= _src.LastRowNum; _r++)
        {
          _src_row = _src.GetRow(_r);
          if (_src_row == null)
          {
            continue;
          }
          _dst_row = _dst.CreateRow(_r);
          if (_src_row.IsFormatted || _src_row.Height != _src.DefaultRowHeight)
          {
            _dst_row.HeightInPoints = _src_row.HeightInPoints;
          }
          for (int _c = Math.Max((int)_src_row.FirstCellNum, 0); _c < _src_row.LastCellNum; _c++)
          {
            object _value = CellValues.Get(_src_row.GetCell(_c));
            _max_col = Math.Max(_max_col, _c);
            if (_value == null)
            {
              continue;
            }
            _dst_cell = _dst_row.CreateCell(_c);
            CellValues.Set(_dst_cell, _value);
          }
        }
        for (int _c = 0; _c <= _max_col && _c < 256; _c++)
        {
          _dst.SetColumnWidth(_c, _src.GetColumnWidth(_c));
        }
      }

      foreach (KeyValuePair<Tuple<int, int, int>, Color> _fill in Fills)
      {
        _dst = Target.GetSheetAt(_fill.Key.Item1);
        _dst_row = _dst.GetRow(_fill.Key.Item2) ?? _dst.CreateRow(_fill.Key.Item2);
        _dst_cell = _dst_row.GetCell(_fill.Key.Item3) ?? _dst_row.CreateCell(_fill.Key.Item3);
        CellValues.ApplyFill(Target, _dst_cell, _fill.Value, new Dictionary<Tuple<short, int>, ICellStyle>());
      }

      return Target;
    } // Convert
  } // Workbook
}
