using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for reprint: what its factory fills in and its voucher reads.
  public class VoucherReprintDto : VoucherInformation
  {
    public string VoucherHtml { get; set; }
  } // VoucherReprintDto
}
