/*
 * Holds the grid layout, label size, spacing, printer choice, paper size and copy count for
 * printing a sheet of labels, and keeps them as a single fixed-size 2048-byte binary value under
 * the current user's registry hive. DefaultSettings first tries Load and falls back to
 * InitialSettings, which builds a 3-by-2 A4 layout and asks the system default printer for its
 * name and first paper source. Save and Load must use the same field order: a length marker, rows,
 * columns, label width and height, padding, origin X and Y, default copies, three length-prefixed
 * UTF-16 strings, and finally one byte per grid cell in row-major order. SetLayout must run before
 * LabelUsed is used, because it allocates a new grid with every cell false.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace WELVOLIA.Labels
{
  class PrintLabelSettings
  {

    #region "Members"

    public int Rows     { get; private set; }
    public int Colums   { get; private set; }

    /// <summary>
    /// Sized [Rows, Colums]; indexed as [row, column] by both Save and Load.
    /// </summary>
    public bool[,] LabelUsed  { get; internal set; }
    public SizeF LabelSize    { get; internal set; }
    public float Padding      { get; internal set; }
    public string PrinterName   { get; internal set; }
    public string PrinterPaperSource   { get; internal set; }
    public string PaperSize     { get; internal set; }
    public PointF PrintOrigin { get; internal set; }
    public Int32 Copies { get; internal set; }
    public Int32 DefaultCopies { get; internal set; }
    
    #endregion

    #region "Methods"
    /// <summary>
    /// Replaces the grid rather than resizing it, so any marks in the old grid are lost.
    /// </summary>
    internal void SetLayout(int RowCount, int ColumnCount)
    {
      Rows = RowCount;
      Colums = ColumnCount;
      LabelUsed = new bool[Rows, Colums];
    }

    /// <summary>
    /// Builds a fresh instance on every read, so callers never share the returned object.
    /// </summary>
    internal static PrintLabelSettings InitialSettings
    {
      get
      {
        PrintLabelSettings _settings;

        _settings = new PrintLabelSettings();

        _settings.SetLayout(3, 2);
        _settings.LabelSize = new SizeF(105.0f, 99.0f);
        _settings.Padding = 10.0f;
        _settings.PrintOrigin = new PointF(0f, 0f);

        _settings.PrinterName = "";
        _settings.PrinterPaperSource = "";
        _settings.PaperSize = "A4";
        _settings.DefaultCopies = 1;
        _settings.Copies = _settings.DefaultCopies;

        // If reading the default printer or indexing its first paper source throws, the error is
        // swallowed and the empty strings set above remain.
        try
        {
          PrintDocument _doc = new PrintDocument();
          _settings.PrinterName = _doc.PrinterSettings.PrinterName;
          _settings.PrinterPaperSource = _doc.PrinterSettings.PaperSources[0].SourceName;
        }
        catch
        {
        }

        return _settings;
      }
    }

    /// <summary>
    /// A failed Load may leave the first instance partly filled, which is why it is replaced
    /// wholesale rather than patched.
    /// </summary>
    public static PrintLabelSettings DefaultSettings
    {
      get
      {
        PrintLabelSettings _settings;

        _settings = new PrintLabelSettings();
        if (!_settings.Load())
        {
          _settings = InitialSettings;
        }

        return _settings;
      }
    }

    public void Save()
    {
      byte[] _buffer;
      byte[] _aux;
      int _idx;

      // Everything must fit in these 2048 bytes; if the strings and grid overflow it,
      // Buffer.BlockCopy throws and nothing is written. For example, a 3-by-2 grid with empty
      // printer and source names uses 36 + 4 + 4 + 8 + 6 = 58 bytes, and the rest stays zero.
      _buffer = new byte[2048];
      _idx = 0;

      // The buffer length is stored first and acts as the format marker that Load checks against
      // 2048.
      _aux = BitConverter.GetBytes(_buffer.Length);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      _aux = BitConverter.GetBytes(Rows);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      _aux = BitConverter.GetBytes(Colums);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      _aux = BitConverter.GetBytes(LabelSize.Width);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;
      _aux = BitConverter.GetBytes(LabelSize.Height);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      _aux = BitConverter.GetBytes(Padding);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      _aux = BitConverter.GetBytes(PrintOrigin.X);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;
      _aux = BitConverter.GetBytes(PrintOrigin.Y);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      // Only DefaultCopies is stored; Copies is not saved and is reset from DefaultCopies on load.
      _aux = BitConverter.GetBytes(DefaultCopies);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      byte[] _chars;

      // Each string is stored as its UTF-16 byte count, then the bytes; for example, "A4" gives a
      // prefix of 4 followed by 4 bytes.
      _chars = System.Text.Encoding.Unicode.GetBytes(PrinterName);
      _aux = BitConverter.GetBytes(_chars.Length);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;
      _aux = _chars;
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      _chars = System.Text.Encoding.Unicode.GetBytes(PrinterPaperSource);
      _aux = BitConverter.GetBytes(_chars.Length);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;
      _aux = _chars;
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;


      _chars = System.Text.Encoding.Unicode.GetBytes(PaperSize);
      _aux = BitConverter.GetBytes(_chars.Length);
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;
      _aux = _chars;
      Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
      _idx += _aux.Length;

      // BitConverter.GetBytes(bool) yields one byte, so each cell takes one byte, written row by
      // row.
      for (int _x = 0; _x < Rows; _x++)
      {
        for (int _y = 0; _y < Colums; _y++)
        {
          _aux = BitConverter.GetBytes(LabelUsed[_x, _y]);
          Buffer.BlockCopy(_aux, 0, _buffer, _idx, _aux.Length);
          _idx += _aux.Length;
        }
      }

      // The whole buffer, including its unused zero tail, is written as one binary value.
      Microsoft.Win32.Registry.CurrentUser.SetValue("PrintLabelSettings\\000", _buffer, Microsoft.Win32.RegistryValueKind.Binary);
    }  // Save

    /// <summary>
    /// Returns false on a marker mismatch or on any exception, such as a missing value (the null
    /// cast makes ToInt32 throw) or a length prefix that points past the buffer.
    /// </summary>
    private bool Load()
    {
      try
      {
        int _idx;

        byte[] _buffer;
        int _length;
        int _rows;
        int _aux;
        float _aux2;
        float _aux3;

        _buffer = (Byte[])Microsoft.Win32.Registry.CurrentUser.GetValue("PrintLabelSettings\\000");

        _idx = 0;

        // Reserved Length
        _length = System.BitConverter.ToInt32(_buffer, _idx);
        _idx += 4;
        if (_length != 2048) // Change code when increasing _Length
        {
          return false; // Format changed
        }

        // Rows
        _rows = System.BitConverter.ToInt32(_buffer, _idx);
        _idx += 4;

        // Colums
        _aux = System.BitConverter.ToInt32(_buffer, _idx);
        _idx += 4;

        // Allocates a grid of the stored size before the cell bytes at the end are read into it.
        this.SetLayout(_rows, _aux);

        // Label Width
        _aux2 = System.BitConverter.ToSingle(_buffer, _idx);
        _idx += 4;
        // Label Height
        _aux3 = System.BitConverter.ToSingle(_buffer, _idx);
        _idx += 4;
        this.LabelSize = new SizeF(_aux2, _aux3);

        // Padding
        this.Padding = System.BitConverter.ToSingle(_buffer, _idx);
        _idx += 4;

        // Printer X
        _aux2 = System.BitConverter.ToSingle(_buffer, _idx);
        _idx += 4;
        // Printer Y
        _aux3 = System.BitConverter.ToSingle(_buffer, _idx);
        _idx += 4;
        this.PrintOrigin = new PointF(_aux2, _aux3);

        this.DefaultCopies = System.BitConverter.ToInt32(_buffer, _idx);
        _idx += 4;
        // A stored zero or negative count becomes 1, so Copies is always at least 1 after a
        // successful load.
        this.DefaultCopies = Math.Max(1, this.DefaultCopies);
        this.Copies = this.DefaultCopies;

        // PrinterName Length
        _length = System.BitConverter.ToInt32(_buffer, _idx);
        _idx += 4;
        // PrinterName
        this.PrinterName = System.Text.Encoding.Unicode.GetString(_buffer, _idx, _length);
        _idx += _length;

        // PrinterSource Length
        _length = System.BitConverter.ToInt32(_buffer, _idx);
        _idx += 4;
        // PrinterSource
        this.PrinterPaperSource = System.Text.Encoding.Unicode.GetString(_buffer, _idx, _length);
        _idx += _length;


        // Paper Size Length
        _length = System.BitConverter.ToInt32(_buffer, _idx);
        _idx += 4;
        // Paper Size
        this.PaperSize = System.Text.Encoding.Unicode.GetString(_buffer, _idx, _length);
        _idx += _length;

        // Check old registry
        if (WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.PaperSize))
        {
          // An empty or whitespace-only stored paper size falls back to the same A4 default that
          // InitialSettings uses.
          this.PaperSize = "A4";
        }

        // LabelsUsed
        for (int _x = 0; _x < this.Rows; _x++)
        {
          for (int _y = 0; _y < this.Colums; _y++)
          {
            // Any nonzero byte reads as true.
            this.LabelUsed[_x, _y] = System.BitConverter.ToBoolean(_buffer, _idx);
            _idx++; // Boolean is one byte
          }
        }
      }
      catch(Exception)
      {
        return false;
      }

      return true;
    } // Load

    #endregion
  }
}
