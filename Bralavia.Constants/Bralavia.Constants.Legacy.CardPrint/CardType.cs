// Kind of a printed card (from the 005 CardPrintBusinessLogic). Stored as an integer in CI_CARD_TYPE,
// and mapped back by a cast, so the numeric values must not change.
namespace Bralavia.Constants.Legacy.CardPrint
{
  public enum CardType
  {
    STAFF = 0,
    LEVEL = 1,
    ONLY_ENCODE = 2
  } // CardType
}
