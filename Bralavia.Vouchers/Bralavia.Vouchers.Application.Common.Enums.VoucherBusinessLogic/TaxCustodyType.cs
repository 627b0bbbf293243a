namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Which operations the tax custody applies to; same numbers as WELVOLIA.Common.TaxCustody.TaxCustodyType,
  // which the factories cast into it.
  public enum TaxCustodyType
  {
    Both = 0,
    OnlyMachines = 1,
    OnlyGamingTables = 2
  } // TaxCustodyType
}
