// CageCurrencyType: the kind of money a cage movement or stock row counts (bills, coins, chips, others); CAGE_CURRENCY_TYPE columns hold it. Others is 99, as the cage queries write it ("ELSE 99 ... -- 99: Other").
// The chip kinds are 1001 redeemable, 1002 non redeemable, 1003 color, as the code gives them: the X01 row typed
// "THEN 1001" in the Cage_gui query where Cage_gui.cs writes ChipsRedimible, the resource STR_CURRENCY_TYPE_1002_NON_REDEEMABLE,
// and type 1003 counted in units in VoucherGamingTableSessionOverview. The other names the code gives the same chips are aliases
// (FeatureChips' third chip kind ChipsSaleWithCashIn is the non redeemable one; Cage.cs passes ChipGeneric as @pChipsColor).
namespace Bralavia.Enums
{
  public enum CageCurrencyType
  {
    Bill = 0,
    Coin = 1,
    ChipsRedimible = 1001,
    ChipsNoRedimible = 1002,
    ChipsColor = 1003,
    Change = 5,
    ChipColor = ChipsColor,
    ChipGeneric = ChipsColor,
    ChipNoRedimible = ChipsNoRedimible,
    ChipRedimible = ChipsRedimible,
    Chips = 10,
    ChipsSale = 11,
    ChipsSaleTotal = 12,
    ChipsSaleWithCashIn = ChipsNoRedimible,
    Ticket = 14,
    Others = 99
  } // CageCurrencyType
}
