/*
 * Runs an endless worker thread that repeatedly calls a stored procedure to build hourly movement
 * history in batches. The work only happens while Services.IsPrincipal("WCP") is true on this
 * machine. Init starts the thread. Each pass sleeps, reloads the wait from general params, and
 * runs one batch in its own committed transaction. When rows are still pending, the next pass
 * starts without sleeping.
 */
namespace WELVOLIA.Common
{
  public class HistoricalData
  {
    private static System.Threading.Thread m_thread;

    public static void Init()
    {
      HistoricalData.m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(HistoricalData.HistoricalDataThread));
      HistoricalData.m_thread.Name = "HistoricalDataThread";
      HistoricalData.m_thread.Start();
    }

    public static void HistoricalDataThread()
    {
      // The first wait is a fixed 60000 ms; later waits come from the general param, multiplied by
      // 1000 to get milliseconds.
      int num1 = 60000;
      int num2 = 0;
      while (true)
      {
        System.Threading.Thread.Sleep(num1);
        num1 = 1000 * GeneralParam.GetInt32("HistoricalData", "PendingMovementsByHour.Step.WaitSeconds", 60, 10, 120);
        if (Services.IsPrincipal("WCP"))
        {
          try
          {
            int tickCount = System.Environment.TickCount;
            int ItemsUpdated;
            int ItemsPending;
            HistoricalData.GenerateMovementsByHour(out ItemsUpdated, out ItemsPending);
            long elapsedTicks = Misc.GetElapsedTicks(tickCount);
            if (elapsedTicks > 40000L)
              Log.Warning("HistoricalDataThread, Pending: " + ItemsPending.ToString() + " Updated:" + ItemsUpdated.ToString() + " Duration: " + elapsedTicks.ToString() + " ms.");
            // A zero sleep makes the loop run the next batch at once until the procedure reports
            // nothing pending.
            if (ItemsPending > 0)
              num1 = 0;
          }
          catch (System.Data.SqlClient.SqlException ex)
          {
            // SqlClient reports a command timeout as number -2. Only every tenth timeout is
            // logged, and that pass also shortens the next wait to 5000 ms. Other errors reset the
            // counter, but a successful pass does not.
            if (ex.Number == -2)
            {
              ++num2;
              if (num2 % 10 == 0)
              {
                Log.Exception((System.Exception) ex);
                Log.Message("HistoricalDataThread: TimeOut Error Counter " + num2.ToString());
                num1 = 5000;
              }
            }
            else
            {
              Log.Exception((System.Exception) ex);
              num2 = 0;
            }
          }
          catch (System.Exception ex)
          {
            Log.Exception(ex);
            num2 = 0;
          }
        }
      }
    }

    /// <summary>
    /// Reads updated and pending counts from the first result row. The transaction is committed
    /// only when that row exists; with no row the method returns false and the counts stay 0.
    /// </summary>
    private static bool GenerateMovementsByHour(out int ItemsUpdated, out int ItemsPending)
    {
      bool flag = true;
      ItemsUpdated = 0;
      ItemsPending = 0;
      using (DB_TRX dbTrx = new DB_TRX())
      {
        using (System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("SP_GenerateHistoricalMovements_ByHour"))
        {
          sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
          sqlCommand.CommandTimeout = 60;
          sqlCommand.Parameters.Add("@pMaxItemsPerLoop", System.Data.SqlDbType.Int).Value = (object) GeneralParam.GetInt32("HistoricalData", "PendingMovementsByHour.Step.MaxItems", 500);
          sqlCommand.Parameters.Add("@pCurrecyISOCode", System.Data.SqlDbType.VarChar, 20).Value = (object) GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
          using (System.Data.SqlClient.SqlDataReader sqlDataReader = dbTrx.ExecuteReader(sqlCommand))
          {
            if (!sqlDataReader.Read())
            {
              flag = false;
            }
            else
            {
              ItemsUpdated = sqlDataReader.GetInt32(0);
              ItemsPending = sqlDataReader.GetInt32(1);
            }
          }
        }
        if (flag)
          dbTrx.Commit();
      }
      return flag;
    }
  }
}
