using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals to collect: what its factory fills in and its voucher reads.
  public class VoucherTerminalsToCollectDto : VoucherInformation
  {
    public string UserName { get; set; }
    public string VenueName { get; set; }
  } // VoucherTerminalsToCollectDto
}
