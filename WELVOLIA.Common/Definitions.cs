/*
 * Enums for the cash-desk close voucher type, the voucher view and the voucher source, each with
 * explicit numeric values.
 */
namespace WELVOLIA.Common
{
  public enum CashDeskCloseVoucherType
  {
    ALL = 0,
    A = 1,
    B = 2
  }

  public enum VoucherCashDeskView
  {
    ShowDefault = 0,
    ShowCompanyA = 1,
    ShowCompanyB = 2
  }

  public enum VoucherSource
  {
    FROM_OPERATION = 1,
    FROM_VOUCHER = 2
  }
}
