// Kind of payment inside a currency exchange type (card, check, transfer, chips).
namespace WELVOLIA.Common
{
  public enum CurrencyExchangeSubType
  {
    NONE = 0,
    BANKCARD = 1,
    BANK_CHECK = 2,
    BANK_CHECK_NAME_BEARER = 3,
    BANK_CHECK_NAME_NOMINAL = 4,
    BANK_TRANSFER = 5,
    CHECK = 6,
    CHEQUE = 7,
    CHIPS_SALE = 8,
    CHIPS_SALE_DEALER_COPY = 9,
    CREDIT = 10,
    DEBIT = 11,
    LIMIT_CHECK = 12,
    // The names the recharge (Accounts.DB_Recharge) gives the card subtypes.
    CREDIT_CARD = CREDIT,
    DEBIT_CARD = DEBIT
  } // CurrencyExchangeSubType
}
