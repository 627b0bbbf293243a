namespace Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic
{
  // Gaming tables tournament voucher type values the voucher code names, with the numbers of
  // GamingTablesTournamentVoucher.GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE that its Get(dto) hands them on as.
  public enum GamingTablesTournamentVoucherType
  {
    VoucherOfPaymentPrize = 3 // PRIZEPAYMENT
  } // GamingTablesTournamentVoucherType
}
