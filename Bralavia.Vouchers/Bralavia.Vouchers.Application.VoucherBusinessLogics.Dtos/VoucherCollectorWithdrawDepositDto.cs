using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for collector withdraw deposit: what its factory fills in and its voucher reads.
  public class VoucherCollectorWithdrawDepositDto : VoucherInformation
  {
    public CASHIER_MOVEMENT CashierMovement { get; set; }
  } // VoucherCollectorWithdrawDepositDto
}
