// Replacement for SpreadsheetGear.IRange / IInterior: a rectangle of cells of one worksheet
// (zero-based rows and columns, like SpreadsheetGear), reading and writing the NPOI cells under it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;

namespace SpreadsheetGear
{
  public interface IRange
  {
    IRange this[int Row, int Column] { get; }
    IRange this[String Address] { get; }
    int Row { get; }
    int Column { get; }
    int RowCount { get; }
    int ColumnCount { get; }
    IRange CurrentRegion { get; }
    object Value { get; set; }
    String Text { get; }
    double ColumnWidth { get; set; }
    IInterior Interior { get; }
    String Address { get; }
    String GetAddress(Boolean RowAbsolute, Boolean ColumnAbsolute, ReferenceStyle ReferenceStyle, Boolean External, IRange RelativeTo);
  } // IRange

  public interface IInterior
  {
    Color Color { get; set; }
  } // IInterior

  internal class Range : IRange, IInterior
  {
    private static readonly Regex m_r1c1 = new Regex(@"^R(\[-?\d+\]|\d+)C(\[-?\d+\]|\d+)$", RegexOptions.IgnoreCase);
    private static readonly Regex m_a1 = new Regex(@"^\$?([A-Z]{1,3})\$?(\d+)$", RegexOptions.IgnoreCase);

    private readonly Worksheet m_sheet;
    private readonly int m_row1;
    private readonly int m_col1;
    private readonly int m_row2;
    private readonly int m_col2;

    internal Range(Worksheet Sheet, int Row1, int Column1, int Row2, int Column2)
    {
      m_sheet = Sheet;
      m_row1 = Row1;
      m_col1 = Column1;
      m_row2 = Row2;
      m_col2 = Column2;
    } // Range

    // A cell relative to the top left cell of this range.
    public IRange this[int Row, int Column]
    {
      get { return new Range(m_sheet, m_row1 + Row, m_col1 + Column, m_row1 + Row, m_col1 + Column); }
    }

    // An A1 ("B2", "A1:C10", "$A$1") or R1C1 ("R1C1:R10C5", "R[0]C[0]") address, relative to the
    // top left cell of this range.
    public IRange this[String Address]
    {
      get
      {
        String[] _parts;
        int[] _first;
        int[] _last;

        if (String.IsNullOrWhiteSpace(Address))
        {
          throw new ArgumentException("Empty address.", "Address");
        }
        _parts = Address.Replace(" ", "").Split(':');
        if (_parts.Length > 2)
        {
          throw new ArgumentException("Invalid address: " + Address, "Address");
        }
        _first = ParseCell(_parts[0], Address);
        _last = _parts.Length == 2 ? ParseCell(_parts[1], Address) : _first;

        return new Range(m_sheet,
                         m_row1 + Math.Min(_first[0], _last[0]), m_col1 + Math.Min(_first[1], _last[1]),
                         m_row1 + Math.Max(_first[0], _last[0]), m_col1 + Math.Max(_first[1], _last[1]));
      }
    }

    public int Row
    {
      get { return m_row1; }
    }

    public int Column
    {
      get { return m_col1; }
    }

    public int RowCount
    {
      get { return m_row2 - m_row1 + 1; }
    }

    public int ColumnCount
    {
      get { return m_col2 - m_col1 + 1; }
    }

    // The block of filled cells around the top left cell: it grows while a row or column next to
    // it holds a value, so a fully blank row or column ends it.
    public IRange CurrentRegion
    {
      get
      {
        int _r1 = m_row1;
        int _c1 = m_col1;
        int _r2 = m_row1;
        int _c2 = m_col1;
        Boolean _grown = true;

        while (_grown)
        {
          _grown = false;
          if (_r1 > 0 && AnyValue(_r1 - 1, Math.Max(_c1 - 1, 0), _r1 - 1, Math.Min(_c2 + 1, m_sheet.MaxColumn)))
          {
            _r1--;
            _grown = true;
          }
          if (_r2 < m_sheet.MaxRow && AnyValue(_r2 + 1, Math.Max(_c1 - 1, 0), _r2 + 1, Math.Min(_c2 + 1, m_sheet.MaxColumn)))
          {
            _r2++;
            _grown = true;
          }
          if (_c1 > 0 && AnyValue(Math.Max(_r1 - 1, 0), _c1 - 1, Math.Min(_r2 + 1, m_sheet.MaxRow), _c1 - 1))
          {
            _c1--;
            _grown = true;
          }
          if (_c2 < m_sheet.MaxColumn && AnyValue(Math.Max(_r1 - 1, 0), _c2 + 1, Math.Min(_r2 + 1, m_sheet.MaxRow), _c2 + 1))
          {
            _c2++;
            _grown = true;
          }
        }

        return new Range(m_sheet, _r1, _c1, _r2, _c2);
      }
    }

    // One cell: its value (double, string, bool or null). Several cells: a zero-based object[,].
    public object Value
    {
      get
      {
        object[,] _values;

        if (RowCount == 1 && ColumnCount == 1)
        {
          return CellValues.Get(m_sheet.GetCell(m_row1, m_col1, false));
        }
        _values = new object[RowCount, ColumnCount];
        for (int _r = 0; _r < RowCount; _r++)
        {
          for (int _c = 0; _c < ColumnCount; _c++)
          {
            _values[_r, _c] = CellValues.Get(m_sheet.GetCell(m_row1 + _r, m_col1 + _c, false));
          }
        }

        return _values;
      }
      set
      {
        object[,] _values;

        _values = value as object[,];
        for (int _r = 0; _r < RowCount; _r++)
        {
          for (int _c = 0; _c < ColumnCount; _c++)
          {
            object _value = value;
            if (_values != null)
            {
              _value = (_r < _values.GetLength(0) && _c < _values.GetLength(1)) ? _values[_r, _c] : null;
            }
            CellValues.Set(m_sheet.GetCell(m_row1 + _r, m_col1 + _c, true), _value);
          }
        }
      }
    }

    // The formatted text of the top left cell, as the sheet shows it ("" when empty).
    public String Text
    {
      get { return CellValues.Text(m_sheet.GetCell(m_row1, m_col1, false)); }
    }

    // Width of the range's columns in characters.
    public double ColumnWidth
    {
      get { return m_sheet.Sheet.GetColumnWidth(m_col1) / 256.0; }
      set
      {
        for (int _c = m_col1; _c <= m_col2; _c++)
        {
          m_sheet.Sheet.SetColumnWidth(_c, (int)Math.Round(value * 256));
        }
      }
    }

    public IInterior Interior
    {
      get { return this; }
    }

    // The fill colour of the top left cell is the last one set through this replacement (white if none).
    Color IInterior.Color
    {
      // Fills already present in an opened file are not read, so such a cell still reports white
      // here, unlike SpreadsheetGear, which reports the cell's actual interior colour.
      get
      {
        Color _color;
        if (m_sheet.Workbook.Fills.TryGetValue(Tuple.Create(m_sheet.Index, m_row1, m_col1), out _color))
        {
          return _color;
        }
        return new Color(0xFF, 0xFF, 0xFF);
      }
      set
      {
        Dictionary<Tuple<short, int>, ICellStyle> _cache = new Dictionary<Tuple<short, int>, ICellStyle>();
        for (int _r = m_row1; _r <= m_row2; _r++)
        {
          for (int _c = m_col1; _c <= m_col2; _c++)
          {
            CellValues.ApplyFill(m_sheet.Workbook.Book, m_sheet.GetCell(_r, _c, true), value, _cache);
            m_sheet.Workbook.Fills[Tuple.Create(m_sheet.Index, _r, _c)] = value;
          }
        }
      }
    }

    public String Address
    {
      get { return GetAddress(true, true, ReferenceStyle.A1, false, null); }
    }

    public String GetAddress(Boolean RowAbsolute, Boolean ColumnAbsolute, ReferenceStyle ReferenceStyle, Boolean External, IRange RelativeTo)
    {
      StringBuilder _sb;
      int _base_row;
      int _base_col;

      _base_row = RelativeTo != null ? RelativeTo.Row : 0;
      _base_col = RelativeTo != null ? RelativeTo.Column : 0;
      _sb = new StringBuilder();
      if (External)
      {
        _sb.Append("'").Append(m_sheet.Name).Append("'!");
      }
      _sb.Append(CellAddress(m_row1, m_col1, RowAbsolute, ColumnAbsolute, ReferenceStyle, _base_row, _base_col));
      if (RowCount > 1 || ColumnCount > 1)
      {
        _sb.Append(":").Append(CellAddress(m_row2, m_col2, RowAbsolute, ColumnAbsolute, ReferenceStyle, _base_row, _base_col));
      }

      return _sb.ToString();
    } // GetAddress

    private static String CellAddress(int Row, int Column, Boolean RowAbsolute, Boolean ColumnAbsolute, ReferenceStyle Style, int BaseRow, int BaseColumn)
    {
      if (Style == ReferenceStyle.R1C1)
      {
        return "R" + (RowAbsolute ? (Row + 1).ToString(CultureInfo.InvariantCulture) : "[" + (Row - BaseRow).ToString(CultureInfo.InvariantCulture) + "]")
             + "C" + (ColumnAbsolute ? (Column + 1).ToString(CultureInfo.InvariantCulture) : "[" + (Column - BaseColumn).ToString(CultureInfo.InvariantCulture) + "]");
      }

      return (ColumnAbsolute ? "$" : "") + ColumnName(Column) + (RowAbsolute ? "$" : "") + (Row + 1).ToString(CultureInfo.InvariantCulture);
    } // CellAddress

    private static String ColumnName(int Column)
    {
      String _name = "";
      int _n = Column + 1;

      while (_n > 0)
      {
        int _rem = (_n - 1) % 26;
        _name = (char)('A' + _rem) + _name;
        _n = (_n - 1) / 26;
      }

      return _name;
    } // ColumnName

    // Zero-based {row, column} of one cell address; relative R1C1 parts count from A1.
    private static int[] ParseCell(String Cell, String Address)
    {
      Match _m;
      int _col;

      _m = m_r1c1.Match(Cell);
      if (_m.Success)
      {
        return new int[] { ParseR1C1Part(_m.Groups[1].Value), ParseR1C1Part(_m.Groups[2].Value) };
      }
      _m = m_a1.Match(Cell);
      if (_m.Success)
      {
        _col = 0;
        foreach (char _ch in _m.Groups[1].Value.ToUpperInvariant())
        {
          _col = _col * 26 + (_ch - 'A' + 1);
        }
        return new int[] { int.Parse(_m.Groups[2].Value, CultureInfo.InvariantCulture) - 1, _col - 1 };
      }

      throw new ArgumentException("Invalid address: " + Address, "Address");
    } // ParseCell

    private static int ParseR1C1Part(String Part)
    {
      if (Part.StartsWith("["))
      {
        return int.Parse(Part.Trim('[', ']'), CultureInfo.InvariantCulture);
      }
      return int.Parse(Part, CultureInfo.InvariantCulture) - 1;
    } // ParseR1C1Part

    private Boolean AnyValue(int Row1, int Column1, int Row2, int Column2)
    {
      ISheet _sheet;
      IRow _row;

      _sheet = m_sheet.Sheet;
      for (int _r = Row1; _r <= Row2; _r++)
      {
        _row = _sheet.GetRow(_r);
        if (_row == null || _row.FirstCellNum < 0)
        {
          continue;
        }
        for (int _c = Math.Max(Column1, (int)_row.FirstCellNum); _c <= Column2 && _c < _row.LastCellNum; _c++)
        {
          if (!CellValues.IsEmpty(_row.GetCell(_c)))
          {
            return true;
          }
        }
      }

      return false;
    } // AnyValue
  } // Range
}
