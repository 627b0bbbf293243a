namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gift delivery: what its factory fills in and its voucher reads.
  public class VoucherGiftDeliveryDto : VoucherGiftActionDto
  {
  } // VoucherGiftDeliveryDto
}
