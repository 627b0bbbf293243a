// Helper of the SpreadsheetGear replacement: reads and writes one NPOI cell the way
// SpreadsheetGear shows it (numbers and dates as double, text as string, empty as null).
using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SpreadsheetGear
{
  internal static class CellValues
  {
    private static readonly DataFormatter m_formatter = new DataFormatter();

    public static object Get(ICell Cell)
    {
      if (Cell == null)
      {
        return null;
      }
      return Get(Cell, Cell.CellType);
    } // Get

    private static object Get(ICell Cell, CellType Type)
    {
      switch (Type)
      {
        case CellType.Numeric:
          return Cell.NumericCellValue;
        case CellType.String:
          String _text = Cell.StringCellValue;
          return String.IsNullOrEmpty(_text) ? null : _text;
        case CellType.Boolean:
          return Cell.BooleanCellValue;
        case CellType.Formula:
          return Get(Cell, Cell.CachedFormulaResultType);
        // Here an error cell gives NPOI's error text, such as "#DIV/0!", as a string;
        // SpreadsheetGear's IRange.Value gives a SpreadsheetGear.ValueError value for it instead.
        case CellType.Error:
          return FormulaError.ForInt(Cell.ErrorCellValue).String;
        default:
          return null;
      }
    } // Get

    public static String Text(ICell Cell)
    {
      object _value;

      if (Cell == null)
      {
        return String.Empty;
      }
      _value = Get(Cell);
      if (_value == null)
      {
        return String.Empty;
      }
      if (_value is Double)
      {
        // Numbers and dates are shown with the cell's own number format, as the sheet shows them.
        return m_formatter.FormatRawCellContents((Double)_value, Cell.CellStyle.DataFormat, Cell.CellStyle.GetDataFormatString() ?? "General");
      }
      if (_value is Boolean)
      {
        return ((Boolean)_value) ? "TRUE" : "FALSE";
      }
      return _value.ToString();
    } // Text

    public static Boolean IsEmpty(ICell Cell)
    {
      return Get(Cell) == null;
    } // IsEmpty

    public static void Set(ICell Cell, object Value)
    {
      if (Value == null || Value is DBNull)
      {
        Cell.SetBlank();
        return;
      }
      if (Value is String)
      {
        Cell.SetCellValue((String)Value);
      }
      else if (Value is Boolean)
      {
        Cell.SetCellValue((Boolean)Value);
      }
      else if (Value is DateTime)
      {
        Cell.SetCellValue(DateUtil.GetExcelDate((DateTime)Value));
      }
      else if (Value is Double || Value is Single || Value is Decimal || Value is Int16 || Value is Int32 ||
               Value is Int64 || Value is Byte || Value is UInt16 || Value is UInt32 || Value is UInt64 || Value is SByte)
      {
        Cell.SetCellValue(Convert.ToDouble(Value));
      }
      else
      {
        Cell.SetCellValue(Value.ToString());
      }
    } // Set

    // Gives the cell a solid fill of the colour, reusing one style per (old style, colour).
    public static void ApplyFill(NPOI.SS.UserModel.IWorkbook Book, ICell Cell, Color Color, Dictionary<Tuple<short, int>, ICellStyle> Cache)
    {
      ICellStyle _style;
      Tuple<short, int> _key;

      _key = Tuple.Create(Cell.CellStyle.Index, (Color.R << 16) | (Color.G << 8) | Color.B);
      if (!Cache.TryGetValue(_key, out _style))
      {
        _style = Book.CreateCellStyle();
        _style.CloneStyleFrom(Cell.CellStyle);
        _style.FillPattern = FillPattern.SolidForeground;
        if (_style is XSSFCellStyle)
        {
          ((XSSFCellStyle)_style).SetFillForegroundColor(new XSSFColor(new byte[] { Color.R, Color.G, Color.B }));
        }
        else
        {
          HSSFColor _similar = ((HSSFWorkbook)Book).GetCustomPalette().FindSimilarColor(Color.R, Color.G, Color.B);
          _style.FillForegroundColor = _similar.Indexed;
        }
        Cache[_key] = _style;
      }
      Cell.CellStyle = _style;
    } // ApplyFill
  } // CellValues
}
