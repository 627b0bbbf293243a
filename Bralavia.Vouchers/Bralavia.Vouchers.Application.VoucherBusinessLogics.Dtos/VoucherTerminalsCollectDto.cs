using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals collect: what its factory fills in and its voucher reads.
  public class VoucherTerminalsCollectDto : VoucherInformation
  {
  } // VoucherTerminalsCollectDto
}
