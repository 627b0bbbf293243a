/*
 * Changes one progressive jackpot level's amount inside the caller's transaction. A paid handpay
 * takes Amount off the level but never below its base amount, and a cancelled one adds it back.
 * True only when exactly one level row is updated. Otherwise it logs and returns false; TerminalId
 * and HandpayId appear only in that log.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // Progressives: the amount of a progressive jackpot level (PROGRESSIVES_LEVELS.PGL_AMOUNT) when a handpay of
  // the level is paid or the payment is cancelled.
  public static class Progressives
  {
    // Paid: the level gives Amount, down to its base amount (PGL_BASE). Cancelled: Amount goes back to the level.
    public static Boolean ProgressiveJackpotPaid(Int64 ProgressiveId, Int32 Level, Decimal Amount, Int32 TerminalId,
                                                 Int64 HandpayId, Boolean CancelHandpay, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   PROGRESSIVES_LEVELS                                            ");

        if (CancelHandpay)
        {
          // Cancelling adds back the whole Amount, whatever clamp the payment applied.
          _sb.AppendLine("   SET   PGL_AMOUNT = PGL_AMOUNT + @pAmount                             ");
        }
        else
        {
          // Example: amount 500, base 100, paying 450 gives 50, which is below 100, so the level
          // becomes 100; a NULL base counts as 0.
          _sb.AppendLine("   SET   PGL_AMOUNT = CASE WHEN PGL_AMOUNT - @pAmount < ISNULL(PGL_BASE, 0) ");
          _sb.AppendLine("                           THEN ISNULL(PGL_BASE, 0)                     ");
          _sb.AppendLine("                           ELSE PGL_AMOUNT - @pAmount END               ");
        }

        _sb.AppendLine(" WHERE   PGL_PROGRESSIVE_ID = @pProgressiveId                           ");
        _sb.AppendLine("   AND   PGL_LEVEL_ID       = @pLevelId                                 ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount;
          _cmd.Parameters.Add("@pProgressiveId", SqlDbType.BigInt).Value = ProgressiveId;
          _cmd.Parameters.Add("@pLevelId", SqlDbType.Int).Value = Level;

          // No matching row (unknown progressive or level) falls through to the error log, and the
          // caller's Trx decides commit or rollback.
          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("ProgressiveJackpotPaid: level {0} of progressive {1} not found (handpay {2}, terminal {3})",
                                Level, ProgressiveId, HandpayId, TerminalId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ProgressiveJackpotPaid
  } // Progressives
}
