namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer cashiers sent: what its factory fills in and its voucher reads.
  public class VoucherTransferCashiersSentDto : VoucherTransferDto
  {
  } // VoucherTransferCashiersSentDto
}
