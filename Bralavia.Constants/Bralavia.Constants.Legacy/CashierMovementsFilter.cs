// Which cashier movements a session read takes; joined from 005 WELVOLIA.Common.Enums.cs, whose numbers are kept (they start at 1).
namespace Bralavia.Constants.Legacy
{
  public enum CashierMovementsFilter
  {
    SESSION_ID = 1,
    SESSION_ID_BY_QUERY = 2,
    DATE_RANGE = 3,
    SESSIONS_FROM_MOVEMENTS = 4,
    GAMING_DAY_RANGE = 5,
    CURRENT_SESSION = 6,
    CurrentSession = 7,
    INTERVAL = 8,
    INTERVAL_AND_SESSIONS_QUERY = 9,
    MultipleSessionInList = 10,
    SESSIONS_QUERY = 11,
    TimeInterval = 12,
    TimeIntervalGroupByOther = 13,
    TimeIntervalGroupByOtherAndVendor = 14,
    TodayByLogicalDay = 15
  } // CashierMovementsFilter
}
