using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals refill: what its factory fills in and its voucher reads.
  public class VoucherTerminalsRefillDto : VoucherInformation
  {
  } // VoucherTerminalsRefillDto
}
