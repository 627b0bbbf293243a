// Replacement for SpreadsheetGear.IWorksheet: one NPOI sheet, with its cells as an IRange, its
// used range, its window measures and its pictures.
using System;
using NPOI.SS.UserModel;

namespace SpreadsheetGear
{
  public interface IWorksheet
  {
    String Name { get; }
    IRange Cells { get; }
    IRange Range { get; }
    IRange UsedRange { get; }
    IWorksheetWindowInfo WindowInfo { get; }
    IShapes Shapes { get; }
  } // IWorksheet

  internal class Worksheet : IWorksheet
  {
    private readonly Workbook m_workbook;
    private readonly int m_index;

    internal Worksheet(Workbook Workbook, int Index)
    {
      m_workbook = Workbook;
      m_index = Index;
    } // Worksheet

    internal Workbook Workbook
    {
      get { return m_workbook; }
    }

    internal int Index
    {
      get { return m_index; }
    }

    internal ISheet Sheet
    {
      get { return m_workbook.Book.GetSheetAt(m_index); }
    }

    internal int MaxRow
    {
      get { return m_workbook.Book.SpreadsheetVersion.LastRowIndex; }
    }

    internal int MaxColumn
    {
      get { return m_workbook.Book.SpreadsheetVersion.LastColumnIndex; }
    }

    public String Name
    {
      get { return Sheet.SheetName; }
    }

    public IRange Cells
    {
      get { return new Range(this, 0, 0, MaxRow, MaxColumn); }
    }

    public IRange Range
    {
      get { return Cells; }
    }

    // The rectangle from the first to the last used row and column; A1 on an empty sheet.
    public IRange UsedRange
    {
      // Only cells holding a value widen this range, and a cell that is only formatted counts for
      // nothing here, unlike SpreadsheetGear, whose used range also covers formatted cells.
      get
      {
        ISheet _sheet;
        IRow _row;
        int _first_row;
        int _last_row;
        int _first_col;
        int _last_col;

        _sheet = Sheet;
        _first_row = -1;
        _last_row = -1;
        _first_col = int.MaxValue;
        _last_col = -1;
        for (int _r = Math.Max(_sheet.FirstRowNum, 0); _r <= _sheet.LastRowNum; _r++)
        {
          _row = _sheet.GetRow(_r);
          if (_row == null || _row.FirstCellNum < 0)
          {
            continue;
          }
          for (int _c = _row.FirstCellNum; _c < _row.LastCellNum; _c++)
          {
            if (CellValues.IsEmpty(_row.GetCell(_c)))
            {
              continue;
            }
            if (_first_row < 0)
            {
              _first_row = _r;
            }
            _last_row = _r;
            _first_col = Math.Min(_first_col, _c);
            _last_col = Math.Max(_last_col, _c);
          }
        }

        if (_first_row < 0)
        {
          return new Range(this, 0, 0, 0, 0);
        }

        return new Range(this, _first_row, _first_col, _last_row, _last_col);
      }
    }

    public IWorksheetWindowInfo WindowInfo
    {
      get { return new WorksheetWindowInfo(this); }
    }

    public IShapes Shapes
    {
      get { return new Shapes(this); }
    }

    internal ICell GetCell(int Row, int Column, Boolean Create)
    {
      ISheet _sheet;
      IRow _row;
      ICell _cell;

      _sheet = Sheet;
      _row = _sheet.GetRow(Row);
      if (_row == null)
      {
        if (!Create)
        {
          return null;
        }
        _row = _sheet.CreateRow(Row);
      }
      _cell = _row.GetCell(Column);
      if (_cell == null && Create)
      {
        _cell = _row.CreateCell(Column);
      }

      return _cell;
    } // GetCell

    // Width of a column in points (the sheet's character width measure, 96 dpi pixels).
    internal double ColumnPoints(int Column)
    {
      return Sheet.GetColumnWidthInPixels(Column) * 72.0 / 96.0;
    } // ColumnPoints

    internal double RowPoints(int Row)
    {
      IRow _row;

      _row = Sheet.GetRow(Row);
      return _row != null ? _row.HeightInPoints : Sheet.DefaultRowHeightInPoints;
    } // RowPoints
  } // Worksheet
}
