/*
 * Card type: NONE is zero and the default, followed by debit and credit.
 */
namespace WELVOLIA.Common.PinPad
{
  public enum CARD_TYPE
  {
    NONE        = 0,
    DEBIT       = 1,
    CREDIT      = 2
  }
}
