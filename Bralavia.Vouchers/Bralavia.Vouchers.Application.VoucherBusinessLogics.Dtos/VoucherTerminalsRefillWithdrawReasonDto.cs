namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals refill withdraw reason: what its factory fills in and its voucher reads.
  public class VoucherTerminalsRefillWithdrawReasonDto
  {
  } // VoucherTerminalsRefillWithdrawReasonDto
}
