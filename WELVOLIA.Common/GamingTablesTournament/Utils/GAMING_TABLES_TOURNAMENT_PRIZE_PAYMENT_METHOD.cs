/*
 * Ways a tournament prize can be paid. Values run 0 to 10 in declared order, so UNKNOWN is the
 * default.
 */
namespace Bralavia.Constants.Legacy.GamingTablesTournament
{
  public enum GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_METHOD
  {
    UNKNOWN,
    PAYOUT,
    PAYOUT_AND_RECHARGE,
    PAYMENT_ORDER,
    PAYMENT_CHECK,
    PAYMENT_CASH,
    PAYMENT_ACCOUNT,
    PAYMENT_CHIPS,
    PAYMENT_DEBIT,
    PAYMENT_CREDIT,
    PAYMENT_FREE
  }
}
