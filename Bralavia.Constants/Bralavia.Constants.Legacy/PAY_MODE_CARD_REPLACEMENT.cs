// How a card replacement is paid. CASH is the default; the others pick their own movements in
// CardEncodeBusinessLogic.
namespace Bralavia.Constants.Legacy
{
  public enum PAY_MODE_CARD_REPLACEMENT
  {
    CASH = 0,
    CHECK = 1,
    CC = 2,
    DEBIT_CARD = 3,
    TICKET = 4,
    DIGITAL_CREDIT_CARD = 5
  } // PAY_MODE_CARD_REPLACEMENT
}
