namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Gaming tables tournament voucher type values the voucher code names.
  public enum GamingTablesTournamentVoucherType
  {
    VoucherOfPaymentPrize = 0
  } // GamingTablesTournamentVoucherType
}
