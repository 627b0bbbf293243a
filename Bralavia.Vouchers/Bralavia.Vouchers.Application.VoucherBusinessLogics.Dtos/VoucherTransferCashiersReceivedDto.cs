namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer cashiers received: what its factory fills in and its voucher reads.
  public class VoucherTransferCashiersReceivedDto : VoucherTransferDto
  {
  } // VoucherTransferCashiersReceivedDto
}
