namespace Bralavia.Enums
{
  // CageDenominationType: the cage denomination kinds that the cage vouchers compare a denomination key's type
  // with. A cash chip is the chip shown by its name (CHIP_NAME) and counted in units, not amounts (the voucher
  // prints its quantity), as the color chips are (type 1003, counted in units in VoucherGamingTableSessionOverview).
  public static class CageDenominationType
  {
    public const CageCurrencyType CASH_CHIP = CageCurrencyType.ChipsColor;
  } // CageDenominationType
}
