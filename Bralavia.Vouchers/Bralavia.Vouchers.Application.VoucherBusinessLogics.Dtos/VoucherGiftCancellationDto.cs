namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gift cancellation: what its factory fills in and its voucher reads.
  public class VoucherGiftCancellationDto : VoucherGiftActionPointsDto
  {
  } // VoucherGiftCancellationDto
}
