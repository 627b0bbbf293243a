// SAS_ACCOUNTING: the status of a handpay as the SAS accounting reports it (HANDPAYS status column);
// IRS.JackpotTax.UseJackpotTaxes applies no jackpot taxes to a CONFIRMED one.
namespace WxB
{
  public enum SAS_ACCOUNTING
  {
    // 32768: the status the 005 copy of UseJackpotTaxes(handpayType, handpayStatus) excludes at this place.
    CONFIRMED = 32768
  } // SAS_ACCOUNTING
}
