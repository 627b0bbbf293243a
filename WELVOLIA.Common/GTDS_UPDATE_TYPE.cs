/*
 * Update kinds: values one to three are the chip forms of fill-in, fill-out and drop, and four to
 * six are the plain forms.
 */
namespace WELVOLIA.Common
{
  public enum GTDS_UPDATE_TYPE
  {
    None = 0,
    FillIn_Chips = 1,
    FillOut_Chips = 2,
    Drop_Chips = 3,
    FillIn = 4,
    FillOut = 5,
    Drop = 6,
  }
}
