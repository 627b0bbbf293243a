// Colors: the cashier's named style colours and their HTML form (#RRGGBB), as the printed voucher lists use them.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CashierStyle
{
  public static class Colors
  {
    public enum ENUM_COLORS
    {
      HEX_E3E7E9 = 0,
    }

    public static readonly Dictionary<ENUM_COLORS, Color> m_colors_dic = new Dictionary<ENUM_COLORS, Color>
    {
      { ENUM_COLORS.HEX_E3E7E9, Color.FromArgb(0xE3, 0xE7, 0xE9) },
    };

    /// <summary>
    /// The colour as HTML writes it, e.g. "#E3E7E9".
    /// </summary>
    public static String HexConverter(Color Color)
    {
      return "#" + Color.R.ToString("X2") + Color.G.ToString("X2") + Color.B.ToString("X2");
    } // HexConverter
  } // Colors
}
