//------------------------------------------------------------------------------
// 
//   MODULE NAME:   PatronSummaryHistorify.cs
// 
//------------------------------------------------------------------------------
using System;
using System.Data.SqlClient;
using System.Threading;
using WELVOLIA.Common;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.TheoWinHistorify
{
  /// <summary>
  /// Runs SP_patron_summary_history repeatedly until it reports SUCCESS, at most once per opening
  /// day, and only while this service is principal for "WCP". Init does nothing, so the work
  /// happens only when PatronSummaryHistorifyExecute is called.
  /// </summary>
  public static class PatronSummaryHistorify
  {
    #region Constants

    /// <summary>
    /// Text pieces for the warning written from the catch block in PatronSummaryHistorifyExecute.
    /// </summary>
    private const string EXCEPTION_WCP_AUTOPRINT_TASK = "Exception into class PatronSummaryHistorify.";
    private const string EXCEPTION_MESSAGE = ". Message: ";
    private const Int32 SLEEP_TIME = 30 * 60 * 1000; // 30 minutes

    #endregion

    #region Members

    private static Thread m_thread_process_init = null;
    /// <summary>
    /// Opening day of the last run that reached SUCCESS. It starts as the default DateTime, so the
    /// first call always runs.
    /// </summary>
    private static DateTime m_last_closed_system_session;

    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE: Init PatronSummaryHistorify thread
    //
    //  PARAMS:
    //     - INPUT: None
    //
    //     - OUTPUT: None
    //
    // RETURNS: None
    //
    public static void Init()
    {
      return;
    } // Init

    //------------------------------------------------------------------------------
    // PURPOSE: Execute SP SP_patron_summary_history
    //
    //  PARAMS:
    //     - INPUT: None
    //
    //     - OUTPUT: None
    //
    // RETURNS: None
    //
    internal static void PatronSummaryHistorifyExecute()
    {
      Int32 _return_value, iRetVal;
      DateTime _today;

      iRetVal = 0;

      _today = WELVOLIA.CommonA.Misc.TodayOpening();

      // The work is already done for this opening day, so no database work is needed.
      if (m_last_closed_system_session == _today)
      {
        return;
      }

      try
      {
        do
        {
          // Checked before every repetition, so losing the principal role stops the loop without
          // recording the day.
          if (!Bralavia.CommonExtended.Services.IsPrincipalNoWait("WCP"))
          {
            return;
          }

          // Give a rest
          if (iRetVal > 0)
          {
            // A positive code pauses one second before the next call; a zero or negative code
            // other than SUCCESS repeats at once.
            iRetVal = 0;
            Thread.Sleep(1000);
          }

          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _sql_cmd = new SqlCommand("SP_patron_summary_history", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;

              SqlParameter _retval = new SqlParameter();
              _retval.Direction = System.Data.ParameterDirection.ReturnValue;

              _sql_cmd.Parameters.Add(_retval);

              // ExecuteNonQuery returns the number of affected rows, not the return value; the
              // commit depends on the procedure having set its return value.
              _return_value = _sql_cmd.ExecuteNonQuery();

              // Commits when the procedure set a return value; that value then decides whether the
              // loop repeats.
              if (_retval.Value != null)
              {
                _db_trx.Commit();
                iRetVal = (int)_retval.Value;
              }
              else
              {
                // Rolled back and left without recording the day, so the next call tries again.
                _db_trx.Rollback();
                Log.Warning(String.Format("SP_patron_summary_history returned: {0}", _return_value));

                return;
              }
            }
          }
        }
        while (iRetVal != (int)ENUM_PATRON_SUMMARY_HISTORY_RETURN_VALUE.SUCCESS);

        // Recorded only after SUCCESS, which makes later calls on the same opening day return at
        // the first check.
        m_last_closed_system_session = _today;
      }
      catch (Exception _ex)
      {
        // An exception also leaves the day unrecorded, so the next call retries.
        Log.Exception(_ex);
        Log.Warning(String.Format(EXCEPTION_WCP_AUTOPRINT_TASK + "PatronSummaryHistorify" + EXCEPTION_MESSAGE + "{0} - {1} .", _ex.Message, WGDB.Now));
      }
    } //PatronSummaryHistorifyExecute
  }
}
