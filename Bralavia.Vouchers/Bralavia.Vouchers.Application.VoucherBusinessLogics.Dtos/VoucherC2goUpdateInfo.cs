namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Account data of a closed-loop (C2go) holder update that its change voucher prints.
  public class VoucherC2goUpdateInfo : WELVOLIA.Common.VoucherC2goBase
  {
  } // VoucherC2goUpdateInfo
}
