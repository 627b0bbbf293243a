//------------------------------------------------------------------------------
// 
//   MODULE NAME:   TheoWinCalculation.cs
// 
//------------------------------------------------------------------------------
using System;
using System.Data.SqlClient;
using System.Threading;
using WELVOLIA.Common;
using Bralavia.CommonExtended;
using Bralavia.Utilities;
using Bralavia.Logger;
using Bralavia.Database;

namespace WELVOLIA.Common.TheoWinHistorify
{
  /// <summary>
  /// Keeps calling the theoretical win procedure while this service is principal.
  /// </summary>
  public static class TheoWinCalculation
  {
    // Constants
    private const string EXCEPTION_WCP_AUTOPRINT_TASK = "Exception into class TheoWinCalculation.";
    private const string EXCEPTION_MESSAGE = ". Message: ";
    /// <summary>
    /// SLEEP_TIME is not used; the thread uses its own fixed delays.
    /// </summary>
    private const Int32 SLEEP_TIME = 300000;

    // Members
    private static Thread m_thread_process_init = null;

    public static Int32 GetTheoWinCalculationTimeIteration()
    {
      // Returns the "BralaviaGui"/"TheoWinTimeIteration" parameter, or 5 when it is not set; this
      // class does not use it itself.
      return GeneralParam.GetInt32("BralaviaGui", "TheoWinTimeIteration", 5);
    }
    
    #region  Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Init TheoWinCalculation thread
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
      m_thread_process_init = new Thread(TheoWinCalculationNewThread);
      m_thread_process_init.Name = String.Format("TheoWinCalculationNewThread");
      m_thread_process_init.Start();

    } // Init

    #endregion // Public Methods

    # region Private Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Runs the theoretical win calculation periodically while this service is principal
    //
    //  PARAMS:
    //     - INPUT: None
    //
    //     - OUTPUT: None
    //
    // RETURNS: None
    //
    private static void TheoWinCalculationNewThread()
    {
      Int32 _sleep_time;

      _sleep_time = 0;

      // This loop never ends. The first pass runs at once; the next waits 60 s when this service
      // is not principal, and 10 s after a run.
      while (true)
      {
        Thread.Sleep(_sleep_time);
        _sleep_time = 60000;

        // Calls the waiting form of the principal check; the execute method calls the NoWait form
        // on each pass.
        if (!Services.IsPrincipal("WCP"))
        {
          continue;
        }

        TheoWinCalculationExecute();
        _sleep_time = 10000;
      }
    } // TheoWinCalculationNewThread

    //------------------------------------------------------------------------------
    // PURPOSE: Execute SP SP_theo_win_calculationV2
    //
    //  PARAMS:
    //     - INPUT: None
    //
    //     - OUTPUT: None
    //
    // RETURNS: None
    //
    private static void TheoWinCalculationExecute()
    {
      Int32 _return_value, iRetVal;
      iRetVal = 0;

      try
      {
        // Repeat until no more time slots available
        do
        {
          // Give a rest
          if (iRetVal > 0)
          {
            iRetVal = 0;
            Thread.Sleep(1000);
          }

          if (!Bralavia.CommonExtended.Services.IsPrincipalNoWait("WCP"))
          {
            return;
          }

          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _sql_cmd = new SqlCommand("SP_theo_win_calculationV2", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              Int32 _time_begin;
              _time_begin = Environment.TickCount;
              _sql_cmd.CommandType = System.Data.CommandType.StoredProcedure;

              SqlParameter _retval = new SqlParameter();
              _retval.Direction = System.Data.ParameterDirection.ReturnValue;

              _sql_cmd.Parameters.Add(_retval);

              _return_value = _sql_cmd.ExecuteNonQuery();
              // A positive return value means more time slots are left, so the batch is committed
              // and the loop runs again after a one-second pause.
              iRetVal = (int)_retval.Value;

              // The row count is not looked at: a return value of 0 or more is committed, and only
              // a negative one is rolled back.
              if (iRetVal >= 0)
              {
                _db_trx.Commit();
                Log.Message(String.Format("SP_theo_win_calculationV2 returned: {0}, Elapsed time: {1} ms",
                                          _return_value, (Environment.TickCount - _time_begin)));
              }
              else
              {
                _db_trx.Rollback();
                Log.Warning(String.Format("SP_theo_win_calculationV2 returned: {0}", _return_value));

                return;
              }
            }
          }
        }
        while (iRetVal > 0);
      } // try
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format(EXCEPTION_WCP_AUTOPRINT_TASK + "TheoWinCalculation" + EXCEPTION_MESSAGE + "{0} - {1} .", _ex.Message, WGDB.Now));
      }
    } //TheoWinCalculationExecute
    #endregion // Private Methods
  }// TheoWinCalculation
} // WELVOLIA.Common.TheoWinHistorify
