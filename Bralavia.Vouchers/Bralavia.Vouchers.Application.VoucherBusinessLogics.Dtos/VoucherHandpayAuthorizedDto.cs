using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for handpay authorized: what its factory fills in and its voucher reads.
  public class VoucherHandpayAuthorizedDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.VoucherHandpayAuthorizedInputParams InputParams { get; set; }
    public string ReportColumnName { get; set; }
    public string TaxesHtml { get; set; }
    public object WorkMode { get; set; }
  } // VoucherHandpayAuthorizedDto
}
