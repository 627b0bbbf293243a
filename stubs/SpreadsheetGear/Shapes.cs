// Replacement for SpreadsheetGear.IShapes: adds a picture to the sheet at a position and size in
// points, as an NPOI picture anchored to the cells under it.
using System;
using System.IO;
using NPOI.SS.UserModel;

namespace SpreadsheetGear
{
  public interface IShapes
  {
    /// <summary>
    /// Returns nothing in this stub, unlike SpreadsheetGear, whose AddPicture returns the IShape it
    /// adds. Code that uses that result will not build against this stub.
    /// </summary>
    void AddPicture(Byte[] Picture, double Left, double Top, double Width, double Height);
  } // IShapes

  internal class Shapes : IShapes
  {
    private const int EMU_PER_POINT = 12700;

    private readonly Worksheet m_sheet;

    internal Shapes(Worksheet Sheet)
    {
      m_sheet = Sheet;
    } // Shapes

    public void AddPicture(Byte[] Picture, double Left, double Top, double Width, double Height)
    {
      NPOI.SS.UserModel.IWorkbook _book;
      IClientAnchor _anchor;
      PictureType _type;
      Byte[] _bytes;
      int _index;
      int _col1, _col2, _row1, _row2;
      double _dx1, _dx2, _dy1, _dy2;

      if (Picture == null)
      {
        throw new ArgumentNullException("Picture");
      }

      _bytes = Picture;
      _type = PictureTypeOf(_bytes);
      if (_type == PictureType.None)
      {
        // Other formats (bmp, gif, ...) are stored as png.
        using (MemoryStream _in = new MemoryStream(_bytes))
        using (System.Drawing.Image _image = System.Drawing.Image.FromStream(_in))
        using (MemoryStream _out = new MemoryStream())
        {
          _image.Save(_out, System.Drawing.Imaging.ImageFormat.Png);
          _bytes = _out.ToArray();
        }
        _type = PictureType.PNG;
      }

      _book = m_sheet.Workbook.Book;
      _index = _book.AddPicture(_bytes, _type);

      Locate(Left, true, out _col1, out _dx1);
      Locate(Left + Width, true, out _col2, out _dx2);
      Locate(Top, false, out _row1, out _dy1);
      Locate(Top + Height, false, out _row2, out _dy2);

      _anchor = _book.GetCreationHelper().CreateClientAnchor();
      _anchor.Col1 = _col1;
      _anchor.Row1 = _row1;
      _anchor.Col2 = _col2;
      _anchor.Row2 = _row2;
      if (_book is NPOI.HSSF.UserModel.HSSFWorkbook)
      {
        // xls offsets are fractions of the cell: 1/1024 of its width, 1/256 of its height.
        _anchor.Dx1 = (int)(_dx1 / m_sheet.ColumnPoints(_col1) * 1023);
        _anchor.Dx2 = (int)(_dx2 / m_sheet.ColumnPoints(_col2) * 1023);
        _anchor.Dy1 = (int)(_dy1 / m_sheet.RowPoints(_row1) * 255);
        _anchor.Dy2 = (int)(_dy2 / m_sheet.RowPoints(_row2) * 255);
      }
      else
      {
        _anchor.Dx1 = (int)(_dx1 * EMU_PER_POINT);
        _anchor.Dx2 = (int)(_dx2 * EMU_PER_POINT);
        _anchor.Dy1 = (int)(_dy1 * EMU_PER_POINT);
        _anchor.Dy2 = (int)(_dy2 * EMU_PER_POINT);
      }
      _anchor.AnchorType = AnchorType.MoveDontResize;

      m_sheet.Sheet.CreateDrawingPatriarch().CreatePicture(_anchor, _index);
    } // AddPicture

    // The column (or row) holding the position in points, and the offset into it.
    private void Locate(double Points, Boolean Column, out int Index, out double Offset)
    {
      double _size;

      Index = 0;
      Offset = Math.Max(Points, 0);
      while (true)
      {
        _size = Column ? m_sheet.ColumnPoints(Index) : m_sheet.RowPoints(Index);
        if (_size <= 0 || Offset < _size)
        {
          return;
        }
        Offset -= _size;
        Index++;
      }
    } // Locate

    private static PictureType PictureTypeOf(Byte[] Bytes)
    {
      if (Bytes.Length > 4 && Bytes[0] == 0x89 && Bytes[1] == 0x50 && Bytes[2] == 0x4E && Bytes[3] == 0x47)
      {
        return PictureType.PNG;
      }
      if (Bytes.Length > 2 && Bytes[0] == 0xFF && Bytes[1] == 0xD8)
      {
        return PictureType.JPEG;
      }
      return PictureType.None;
    } // PictureTypeOf
  } // Shapes
}
