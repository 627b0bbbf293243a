/*
 * National or international card scope. NONE is the zero default.
 */
namespace WELVOLIA.Common.PinPad
{
  public enum CARD_SCOPE
  {
    NONE = 0,
    NATIONAL = 1,
    INTERNATIONAL = 2
  }
}
