namespace WELVOLIA.Common
{
  /// <summary>
  /// Card2Go voucher data for an account information update.
  /// </summary>
  public class VoucherC2GoUpdateInfo : VoucherC2goBase
  {
   public VoucherC2GoUpdateInfo()
      : base()
    {

    }
  }
}
