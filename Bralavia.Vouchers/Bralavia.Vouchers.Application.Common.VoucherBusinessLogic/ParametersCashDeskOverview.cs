namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Options of the cash desk overview voucher as the voucher factories take them: the same options as
  // VoucherCashDeskOverview.ParametersCashDeskOverview, which the overview voucher reads.
  public class ParametersCashDeskOverview : WELVOLIA.Common.VoucherCashDeskOverview.ParametersCashDeskOverview
  {
  } // ParametersCashDeskOverview
}
