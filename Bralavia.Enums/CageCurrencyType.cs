// CageCurrencyType: the kind of money a cage movement or stock row counts (bills, coins, chips, others); CAGE_CURRENCY_TYPE columns hold it.
namespace Bralavia.Enums
{
  public enum CageCurrencyType
  {
    Bill = 0,
    Coin = 1,
    ChipsRedimible = 2,
    ChipsNoRedimible = 3,
    ChipsColor = 4,
    Change = 5,
    ChipColor = 6,
    ChipGeneric = 7,
    ChipNoRedimible = 8,
    ChipRedimible = 9,
    Chips = 10,
    ChipsSale = 11,
    ChipsSaleTotal = 12,
    ChipsSaleWithCashIn = 13,
    Others = 14,
    Ticket = 15
  } // CageCurrencyType
}
