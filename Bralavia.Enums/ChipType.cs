// ChipType: the kind of a casino chip; its numbers are those of CageCurrencyType's chip kinds (1001 RE, 1002 NR, 1003 COLOR),
// since callers cast CAGE_CURRENCY_TYPE columns to it (Cage_gui.cs). NR1 and NR2 have no number in the code.
namespace Bralavia.Enums
{
  public enum ChipType
  {
    RE = 1001,
    NR = 1002,
    COLOR = 1003,
    NR1 = 5,
    NR2 = 6
  } // ChipType
}
