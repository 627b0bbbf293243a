// ChipType: the kind of a casino chip; its numbers are those of CageCurrencyType's chip kinds, since callers cast CAGE_CURRENCY_TYPE columns to it.
namespace Bralavia.Enums
{
  public enum ChipType
  {
    RE = 2,
    NR = 3,
    COLOR = 4,
    NR1 = 5,
    NR2 = 6
  } // ChipType
}
