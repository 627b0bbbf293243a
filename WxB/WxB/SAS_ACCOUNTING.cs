// SAS_ACCOUNTING: the status of a handpay as the SAS accounting reports it (HANDPAYS status column);
// IRS.JackpotTax.UseJackpotTaxes applies no jackpot taxes to a CONFIRMED one.
namespace WxB
{
  public enum SAS_ACCOUNTING
  {
    // 32768: the handpay status that UseJackpotTaxes(handpayType, handpayStatus) excludes.
    CONFIRMED = 32768
  } // SAS_ACCOUNTING
}
