namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer cage: what its factory fills in and its voucher reads.
  public class VoucherTransferCageDto : VoucherTransferDto
  {
  } // VoucherTransferCageDto
}
