namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer collector sent: what its factory fills in and its voucher reads.
  public class VoucherTransferCollectorSentDto : VoucherTransferDto
  {
  } // VoucherTransferCollectorSentDto
}
