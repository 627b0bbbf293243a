namespace WELVOLIA.Common
{
  // Part of a cashier voucher that general params set per voucher type (numbers as in the older WELVOLIA.Common.Enums.cs).
  public enum CashierVoucherField
  {
    Header = 0,
    Footer = 1,
    Title = 2
  } // CashierVoucherField
}
