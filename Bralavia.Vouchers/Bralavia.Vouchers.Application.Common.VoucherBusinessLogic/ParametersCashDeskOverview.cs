namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Voucher model: parameters cash desk overview, as the voucher code fills and reads it.
  public class ParametersCashDeskOverview
  {
    public object CashDeskView { get; set; }
    public object ModeSummary { get; set; }
  } // ParametersCashDeskOverview
}
