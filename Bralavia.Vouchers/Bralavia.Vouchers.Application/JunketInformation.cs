namespace Bralavia.Vouchers.Application
{
  // Voucher model: junket information, as the voucher code fills and reads it.
  public class JunketInformation
  {
    public string FlyerCode { get; set; }
    public bool PrintTextPromotion { get; set; }
    public bool PrintVoucher { get; set; }
    public long PromotionId { get; set; }
    public string TextPromotion { get; set; }
    public string TextVoucher { get; set; }
    public string TitleVoucher { get; set; }
  } // JunketInformation
}
