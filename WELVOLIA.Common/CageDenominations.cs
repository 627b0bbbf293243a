// Special (negative) denominations of the cage and cashier rows that are not cash of one face
// value: the numbers the cage SQL and code use (-1 bank card, -2 check, -100 coins, -200 TITO
// tickets); bank transfer and card replacement, named by no number, follow check in order.
namespace WELVOLIA.Common
{
  public enum CageDenominations
  {
    TITO_VALIDATION_NUMBER = -200,
    COINS = -100,
    CARD_REPLACEMENT = -4,
    BANK_TRANSFER = -3,
    CHECK = -2,
    BANK_CARD = -1
  } // CageDenominations
}
