using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals withdraw money: what its factory fills in and its voucher reads.
  public class VoucherTerminalsWithdrawMoneyDto : VoucherInformation
  {
  } // VoucherTerminalsWithdrawMoneyDto
}
