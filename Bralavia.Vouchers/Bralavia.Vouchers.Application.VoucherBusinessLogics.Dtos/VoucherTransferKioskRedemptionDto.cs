namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer kiosk redemption: what its factory fills in and its voucher reads.
  public class VoucherTransferKioskRedemptionDto : VoucherTransferDto
  {
  } // VoucherTransferKioskRedemptionDto
}
