// Replacement for SpreadsheetGear.IWorksheetWindowInfo: converts column and row positions of the
// sheet to points (1/72 inch), from the sheet's column widths and row heights.
using System;

namespace SpreadsheetGear
{
  public interface IWorksheetWindowInfo
  {
    double ColumnToPoints(double Column);
    double RowToPoints(double Row);
  } // IWorksheetWindowInfo

  internal class WorksheetWindowInfo : IWorksheetWindowInfo
  {
    private readonly Worksheet m_sheet;

    internal WorksheetWindowInfo(Worksheet Sheet)
    {
      m_sheet = Sheet;
    } // WorksheetWindowInfo

    // Points from the left edge of the sheet to the (fractional) column position, e.g. 1.5 is the
    // middle of column B.
    public double ColumnToPoints(double Column)
    {
      double _points = 0;
      int _whole = (int)Math.Floor(Column);

      for (int _c = 0; _c < _whole; _c++)
      {
        _points += m_sheet.ColumnPoints(_c);
      }

      return _points + (Column - _whole) * m_sheet.ColumnPoints(_whole);
    } // ColumnToPoints

    public double RowToPoints(double Row)
    {
      double _points = 0;
      int _whole = (int)Math.Floor(Row);

      for (int _r = 0; _r < _whole; _r++)
      {
        _points += m_sheet.RowPoints(_r);
      }

      return _points + (Row - _whole) * m_sheet.RowPoints(_whole);
    } // RowToPoints
  } // WorksheetWindowInfo
}
