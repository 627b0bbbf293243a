/*
 * Debit or credit card type. NONE is the zero default.
 */
namespace WELVOLIA.Common.PinPad
{
  public enum CARD_TYPE
  {
    NONE = 0,
    DEBIT = 1,
    CREDIT = 2
  }
}
