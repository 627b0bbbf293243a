namespace Bralavia.Vouchers.Application
{
  // Voucher model: junket information, as the voucher code fills and reads it.
  public class JunketInformation
  {
    public string FlyerCode { get; set; }
    public bool PrintTextPromotion { get; set; }
    public bool PrintVoucher { get; set; }
    public long PromotionId { get; set; }
    public object TextPromotion { get; set; }
    public object TextVoucher { get; set; }
    public object TitleVoucher { get; set; }
  } // JunketInformation
}
