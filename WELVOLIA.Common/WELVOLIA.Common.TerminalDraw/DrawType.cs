using System;

namespace WELVOLIA.Common.TerminalDraw
{
  // DrawType: the draw type values a terminal draw's Buffet.DrawType (an Int32, TRD_DRAW_TYPE)
  // holds before a draw sets it; Undefined is the Buffet's own default (0).
  public static class DrawType
  {
    public const Int32 Undefined = 0;
  } // DrawType
}
