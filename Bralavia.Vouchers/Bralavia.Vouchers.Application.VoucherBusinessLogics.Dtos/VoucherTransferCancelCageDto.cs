namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer cancel cage: what its factory fills in and its voucher reads.
  public class VoucherTransferCancelCageDto : VoucherTransferDto
  {
  } // VoucherTransferCancelCageDto
}
