using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card draw: what its factory fills in and its voucher reads.
  public class VoucherCardDrawDto : VoucherInformation
  {
  } // VoucherCardDrawDto
}
