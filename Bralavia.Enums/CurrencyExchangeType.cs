// CurrencyExchangeType: the kind of a currency exchange entry (CURRENCY_EXCHANGE.CE_TYPE: 0 is the currency itself), also the kind of a currency/iso pair.
// The chip kinds are 1001 RE, 1002 NR (NRE, the name Cashier pairs with ChipsNoRedimible), 1003 COLOR, the numbers of
// CageCurrencyType's chips: 005 VoucherGamingTableSessionOverview casts a summary header's type ("U.S.D 1001") to this enum
// for FeatureChips.GetChipTypeDescription and counts the 1003 (color chips) column in units.
namespace Bralavia.Enums
{
  public enum CurrencyExchangeType
  {
    CURRENCY = 0,
    CARD = 1,
    CHECK = 2,
    APPLE_PAY = 3,
    BANKCARD = 4,
    BANK_CARD = 5,
    BANK_TRANSFER = 6,
    CARD2GO = 7,
    CARD_REPLACEMENT = 8,
    CASH = 9,
    CASINOCHIP = 10,
    CASINOCHIPS = 11,
    CASINOCHIP_COLOR = CASINO_CHIP_COLOR, // the newer names of the same chips
    CASINOCHIP_NR = CASINO_CHIP_NR,
    CASINOCHIP_RE = CASINO_CHIP_RE,
    CASINO_CHIP = 15,
    CASINO_CHIP_COLOR = 1003,
    CASINO_CHIP_NATIONAL_CURRENCY = 17,
    CASINO_CHIP_NR = 1002,
    CASINO_CHIP_NRE = CASINO_CHIP_NR,
    CASINO_CHIP_RE = 1001,
    CASINO_CHIP_RE_GAMINGTABLE = 21,
    CASINO_CHIP_SALE = 22,
    CASINO_CHIP_SYSTEM = 23,
    CC_COLORS = 24,
    CC_NR = 25,
    CHARITY = 26,
    CHIPS = 27,
    CHIPS_SALE = 28,
    CHIPS_SALE_COLOR = 29,
    CHIPS_SALE_NON_REDEEMABLE = 30,
    CLIENT2CLIENT = 31,
    COUPON = 32,
    CREDITCARD = 33,
    CREDITLINE = CREDIT_LINE, // the credit line entry the CommonExtended CurrencyExchange names CREDIT_LINE (CE_TYPE filter, description)
    CREDIT_CARD = 35,
    CREDIT_LINE = 36,
    ELECTRONIC_TRANSFER = 37,
    ESCUDOS = 38,
    EXTERNAL_VALE = 39,
    FREE = 40,
    GAMING_TABLE_CREDIT = 41,
    OPEN_CLOSE_LOOP = 42,
    ROBO = 43,
    TICKET = 44,
    TICKETS = 45,
    TITO = 46,
    UNKNOWN = 47
  } // CurrencyExchangeType
}
