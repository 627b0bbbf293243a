// Replacement for SpreadsheetGear.Color and SpreadsheetGear.Colors: an RGB colour given to a
// cell's interior, and the named colour the code uses.
namespace SpreadsheetGear
{
  public struct Color
  {
    public Color(byte R, byte G, byte B)
    {
      this.R = R;
      this.G = G;
      this.B = B;
    } // Color

    public byte R { get; }
    public byte G { get; }
    public byte B { get; }

    public static Color FromArgb(int Red, int Green, int Blue)
    {
      return new Color((byte)Red, (byte)Green, (byte)Blue);
    } // FromArgb
  } // Color

  public static class Colors
  {
    public static Color Aquamarine
    {
      get { return new Color(0x7F, 0xFF, 0xD4); }
    }
  } // Colors
}
