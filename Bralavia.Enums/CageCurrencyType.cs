// CageCurrencyType: the kind of money a cage movement or stock row counts (bills, coins, chips, others); CAGE_CURRENCY_TYPE columns hold it. Others is 99, as the cage queries write it ("ELSE 99 ... -- 99: Other").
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
    Ticket = 14,
    Others = 99
  } // CageCurrencyType
}
