using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk withdraw: what its factory fills in and its voucher reads.
  public class VoucherCashDeskWithdrawDto : VoucherInformation
  {
    public CASHIER_MOVEMENT CashierMovement { get; set; }
  } // VoucherCashDeskWithdrawDto
}
