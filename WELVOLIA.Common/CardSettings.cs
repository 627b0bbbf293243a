/*
 * Groups card price settings in public fields: Currency prices, an integer refundable setting, and
 * replacement point values that start at zero.
 */
namespace WELVOLIA.Common
{
  public class CardSettings
  {
    public int PersonalCardReplacementPriceInPoints = 0;
    public int PersonalCardReplacementChargeAfterTimes = 0;

    public Currency AnonymCardPrice;
    public Currency PersonalCardPrice;
    public Currency PersonalCardReplacementPrice;
    public int AnonymCardRefundable;

    public Currency C2GoPersonalCardPrice;

    public Currency C2GoReplacementPersonalCardPrice;
  } // CardSettings
}
