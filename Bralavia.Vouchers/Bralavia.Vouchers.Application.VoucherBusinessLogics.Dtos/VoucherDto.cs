using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for : what its factory fills in and its voucher reads.
  public class VoucherDto : VoucherInformation
  {
  } // VoucherDto
}
