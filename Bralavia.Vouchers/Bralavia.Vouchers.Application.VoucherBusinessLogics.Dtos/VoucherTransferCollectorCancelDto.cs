namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer collector cancel: what its factory fills in and its voucher reads.
  public class VoucherTransferCollectorCancelDto : VoucherTransferDto
  {
  } // VoucherTransferCollectorCancelDto
}
