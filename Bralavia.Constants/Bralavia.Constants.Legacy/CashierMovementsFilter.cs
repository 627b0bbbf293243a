// Which cashier movements a session read takes; numbered as in 005 WELVOLIA.Common.Enums.cs (from 1).
// The public reads of Cashier.cs name four filters by their older names; each is the filter of the same read that
// Cashier switches on internally, so it shares its number.
namespace Bralavia.Constants.Legacy
{
  public enum CashierMovementsFilter
  {
    SESSION_ID = 1,
    SESSION_ID_BY_QUERY = 2,
    DATE_RANGE = 3,
    SESSIONS_FROM_MOVEMENTS = 4,
    GAMING_DAY_RANGE = 5,
    CurrentSession = 7,
    CURRENT_SESSION = CurrentSession,
    MultipleSessionInList = 10,
    SESSIONS_QUERY = MultipleSessionInList,
    TimeInterval = 12,
    INTERVAL = TimeInterval,
    TimeIntervalGroupByOther = 13,
    INTERVAL_AND_SESSIONS_QUERY = TimeIntervalGroupByOther,
    TimeIntervalGroupByOtherAndVendor = 14,
    TodayByLogicalDay = 15
  } // CashierMovementsFilter
}
