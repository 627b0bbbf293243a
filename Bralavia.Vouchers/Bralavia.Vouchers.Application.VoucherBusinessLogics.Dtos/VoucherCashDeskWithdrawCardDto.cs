using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk withdraw card: what its factory fills in and its voucher reads.
  public class VoucherCashDeskWithdrawCardDto : VoucherInformation
  {
    public CASHIER_MOVEMENT MovementType { get; set; }
    public bool ResultInSplit { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits TypeSplits { get; set; }
  } // VoucherCashDeskWithdrawCardDto
}
