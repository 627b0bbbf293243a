/*
 * Handles request rows in MULTISITE_REQUESTS. AddRequest inserts a pending row in the caller's
 * transaction and returns its identity. WaitRequest polls that row through GetResponse until it
 * leaves PENDING/INPROGRESS or the configured timeout passes. DeleteRequest removes the row in its
 * own committed transaction. In a finally block, every method passes its name, 10000, the affected
 * row count and its start tick to Log.Warning.
 */
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class MultiSiteRequests
  {
    /// <summary>
    /// Does not commit; the row is written only through the caller's Trx. UniqueId stays -1 and the
    /// result is false on an exception or when the output value is null.
    /// </summary>
    public static bool AddRequest(WWP_MultiSiteRequestType RequestType, string InputData, int NumTries, int Priority, out long UniqueId, SqlTransaction Trx)
    {
      int tickCount = System.Environment.TickCount;
      UniqueId = -1L;
      int num = 0;
      try
      {
        System.Text.StringBuilder sqlStrBuilder = new System.Text.StringBuilder();
        sqlStrBuilder.AppendLine(" INSERT INTO   MULTISITE_REQUESTS   ");
        sqlStrBuilder.AppendLine("             ( MR_REQUEST_TYPE      ");
        sqlStrBuilder.AppendLine("             , MR_PRIORITY          ");
        sqlStrBuilder.AppendLine("             , MR_INPUT_DATA        ");
        sqlStrBuilder.AppendLine("             , MR_NUM_TRIES         ");
        sqlStrBuilder.AppendLine("             , MR_STATUS)           ");
        sqlStrBuilder.AppendLine("      VALUES ( @pMrRequestType      ");
        sqlStrBuilder.AppendLine("             , @pMrPriority         ");
        sqlStrBuilder.AppendLine("             , @pMrInputData        ");
        sqlStrBuilder.AppendLine("             , @pMrNumTries         ");
        sqlStrBuilder.AppendLine("             , @pMrStatus)          ");
        sqlStrBuilder.AppendLine(" SET     @pMrUniqueId = SCOPE_IDENTITY() ");
        using (SqlCommand sqlCommand = new SqlCommand(sqlStrBuilder.ToString(), Trx.Connection, Trx))
        {
          sqlCommand.Parameters.Add("@pMrRequestType", SqlDbType.Int).Value = (object) (int) RequestType;
          sqlCommand.Parameters.Add("@pMrPriority", SqlDbType.Int).Value = (object) Priority;
          sqlCommand.Parameters.Add("@pMrInputData", SqlDbType.NVarChar).Value = (object) InputData;
          sqlCommand.Parameters.Add("@pMrNumTries", SqlDbType.Int).Value = (object) NumTries;
          sqlCommand.Parameters.Add("@pMrStatus", SqlDbType.Int).Value = (object) (int) WWP_MSRequestStatus.MS_REQUEST_STATUS_PENDING;
          SqlParameter sqlParameter = sqlCommand.Parameters.Add("@pMrUniqueId", SqlDbType.BigInt);
          sqlParameter.Direction = ParameterDirection.Output;
          num = sqlCommand.ExecuteNonQuery();
          if (sqlParameter.Value != null)
          {
            UniqueId = (long) sqlParameter.Value;
            return true;
          }
        }
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }
      finally
      {
        Log.Warning(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, 10000, num, tickCount);
      }
      return false;
    }

    /// <summary>
    /// With the default 30 the loop polls for up to 30000 ms, sleeping 100 ms after each read, so
    /// there are roughly 300 reads at most. A timeout of 0 or less skips the loop and returns
    /// TIMEOUT at once. A failed read returns ERROR immediately.
    /// </summary>
    public static WWP_MSRequestStatus WaitRequest(long UniqueId, out string OutputData)
    {
      OutputData = "";
      WWP_MSRequestStatus wwpMsRequestStatus = WWP_MSRequestStatus.MS_REQUEST_STATUS_OK;
      int tickCount = System.Environment.TickCount;
      int num = GeneralParam.GetInt32("MultiSite", "RequestTimeOut", 30);
      long elapsedTicks1 = Misc.GetElapsedTicks(tickCount);
      bool flag = true;
      while (elapsedTicks1 < (long) (num * 1000) & flag)
      {
        if (!MultiSiteRequests.GetResponse(UniqueId, out OutputData, out wwpMsRequestStatus))
          return WWP_MSRequestStatus.MS_REQUEST_STATUS_ERROR;
        if (wwpMsRequestStatus != WWP_MSRequestStatus.MS_REQUEST_STATUS_PENDING && wwpMsRequestStatus != WWP_MSRequestStatus.MS_REQUEST_STATUS_INPROGRESS)
          flag = false;
        System.Threading.Thread.Sleep(100);
        elapsedTicks1 = Misc.GetElapsedTicks(tickCount);
      }
      // Still true means no final status was seen within the time limit.
      if (flag)
        wwpMsRequestStatus = WWP_MSRequestStatus.MS_REQUEST_STATUS_TIMEOUT;
      return wwpMsRequestStatus;
    }

    /// <summary>
    /// Returns true after committing even when no row matched, because the deleted count is only
    /// logged. Exceptions return false.
    /// </summary>
    public static bool DeleteRequest(long UniqueId)
    {
      int tickCount = System.Environment.TickCount;
      int num = 0;
      try
      {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.AppendLine(" DELETE FROM    MULTISITE_REQUESTS             ");
        stringBuilder.AppendLine("       WHERE    MR_UNIQUE_ID = @pMrUniqueId    ");
        using (DB_TRX dbTrx = new DB_TRX())
        {
          using (SqlCommand sqlCommand = new SqlCommand(stringBuilder.ToString(), dbTrx.SqlTransaction.Connection, dbTrx.SqlTransaction))
          {
            sqlCommand.Parameters.Add("@pMrUniqueId", SqlDbType.BigInt).Value = (object) UniqueId;
            num = dbTrx.ExecuteNonQuery(sqlCommand);
          }
          dbTrx.Commit();
          return true;
        }
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }
      finally
      {
        Log.Warning(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, 10000, num, tickCount);
      }
      return false;
    }

    /// <summary>
    /// Reads in its own DB_TRX without committing. When no row matches, Rows[0] throws, and the
    /// exception is caught and returned as false with status ERROR. A DBNull output leaves
    /// OutputData as an empty string.
    /// </summary>
    private static bool GetResponse(long UniqueId, out string OutputData, out WWP_MSRequestStatus CodeStatus)
    {
      OutputData = "";
      CodeStatus = WWP_MSRequestStatus.MS_REQUEST_STATUS_ERROR;
      int tickCount = System.Environment.TickCount;
      int num1 = 0;
      DataTable dataTable = new DataTable();
      try
      {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.AppendLine(" SELECT    MR_OUTPUT_DATA                 ");
        stringBuilder.AppendLine("         , MR_STATUS                      ");
        stringBuilder.AppendLine("   FROM    MULTISITE_REQUESTS             ");
        stringBuilder.AppendLine("  WHERE    MR_UNIQUE_ID = @pMrUniqueId    ");
        using (DB_TRX dbTrx = new DB_TRX())
        {
          using (SqlCommand sqlCommand = new SqlCommand(stringBuilder.ToString(), dbTrx.SqlTransaction.Connection, dbTrx.SqlTransaction))
          {
            sqlCommand.Parameters.Add("@pMrUniqueId", SqlDbType.BigInt).Value = (object) UniqueId;
            using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand))
              num1 = sqlDataAdapter.Fill(dataTable);
          }
        }
        if (dataTable.Rows[0]["MR_OUTPUT_DATA"] != (object) System.DBNull.Value)
          OutputData = dataTable.Rows[0]["MR_OUTPUT_DATA"].ToString();
        CodeStatus = (WWP_MSRequestStatus) dataTable.Rows[0]["MR_STATUS"];
        return true;
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }
      finally
      {
        Log.Warning(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, 10000, num1, tickCount);
      }
      OutputData = "";
      CodeStatus = WWP_MSRequestStatus.MS_REQUEST_STATUS_ERROR;
      return false;
    }
  }
}
