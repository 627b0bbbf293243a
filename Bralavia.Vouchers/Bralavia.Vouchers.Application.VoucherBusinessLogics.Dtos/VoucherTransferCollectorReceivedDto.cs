namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer collector received: what its factory fills in and its voucher reads.
  public class VoucherTransferCollectorReceivedDto : VoucherTransferDto
  {
  } // VoucherTransferCollectorReceivedDto
}
