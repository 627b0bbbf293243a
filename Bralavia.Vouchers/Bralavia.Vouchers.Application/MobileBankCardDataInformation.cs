namespace Bralavia.Vouchers.Application
{
  // Voucher model: mobile bank card data information, as the voucher code fills and reads it.
  public class MobileBankCardDataInformation
  {
    public MobileBankCardDataInformation(long CardId)
    {
      this.CardId = CardId;
    }

    public long CardId { get; set; }
    public bool HasUserInfo { get; set; }
    public string HolderName { get; set; }
    public string TrackData { get; set; }
    public UserInfo UserInfo { get; set; }
  } // MobileBankCardDataInformation
}
