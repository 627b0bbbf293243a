using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gift action points: what its factory fills in and its voucher reads.
  public class VoucherGiftActionPointsDto : VoucherGiftActionDto
  {
    public GIFT_TYPE GiftType { get; set; }
    public Points InitialPoints { get; set; }
    public bool IsGiftPromo { get; set; }
    public Currency NotRedeemableCredits { get; set; }
    public Points SpentPoints { get; set; }
  } // VoucherGiftActionPointsDto
}
