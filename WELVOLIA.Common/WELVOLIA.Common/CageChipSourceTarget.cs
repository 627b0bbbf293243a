// Cage chips source/target: the ISO code under which the cage keeps the national-currency chips
// ("X01", the CHIPS_ISO_CODE of the cashier session reports).
using System;

namespace WELVOLIA.Common
{
  public static class CageChipSourceTarget
  {
    public const String Currency_X01_ISO_Code = "X01";
  } // CageChipSourceTarget
}
