/*
 * Card scope: none, national or international; NONE is zero and the default.
 */
namespace WELVOLIA.Common.PinPad
{
  public enum CARD_SCOPE
  {
    NONE          = 0,
    NATIONAL      = 1,
    INTERNATIONAL = 2
  }
}
