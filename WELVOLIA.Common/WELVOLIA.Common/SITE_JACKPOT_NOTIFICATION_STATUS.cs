namespace WELVOLIA.Common
{
  // SITE_JACKPOT_NOTIFICATION_STATUS: whether the winner of a site jackpot handpay has been notified
  // (HANDPAYS.HP_SITE_JACKPOT_NOTIFIED, a bit)
  public enum SITE_JACKPOT_NOTIFICATION_STATUS
  {
    PENDING_NOTIFICATION = 0,
    NOTIFIED = 1
  } // SITE_JACKPOT_NOTIFICATION_STATUS
}
