// Accounts.UpdateHourlyLiabilities: brings the hourly liabilities history up to the current hour before
// the mailing's cash information reads the liabilities of its period.
using System;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Runs the hourly liabilities history (stored procedure LiabilitiesOldHistoryByHour, each call in
    /// its own transaction) until no hour is left to process; false when a call fails.
    /// </summary>
    public static Boolean UpdateHourlyLiabilities()
    {
      Int32 _hours_to_process;

      do
      {
        if (!CashierMovementsGrouped.LiabilitiesOldHistoryByHour(out _hours_to_process))
        {
          Log.Error("UpdateHourlyLiabilities: LiabilitiesOldHistoryByHour failed.");

          return false;
        }
      } while (_hours_to_process != 0);

      return true;
    } // UpdateHourlyLiabilities
  } // Accounts
}
