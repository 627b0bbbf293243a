namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Account data of a closed-loop (C2go) deposit or withdrawal that its change voucher prints.
  public class VoucherC2goBalance : WELVOLIA.Common.VoucherC2goBase
  {
  } // VoucherC2goBalance
}
