using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card transfer points: what its factory fills in and its voucher reads.
  public class VoucherCardTransferPointsDto : VoucherInformation
  {
  } // VoucherCardTransferPointsDto
}
