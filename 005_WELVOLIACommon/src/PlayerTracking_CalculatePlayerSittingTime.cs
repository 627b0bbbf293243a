//------------------------------------------------------------------------------
//
// MODULE NAME:   PlayerTracking_CalculatePlayerSittingTime.cs
//
// DESCRIPTION:   Check if someone is sitting at a gambling table for an extended time
//
// -----------------------------------------------------------------------
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Runs a background loop that raises a user alarm for each player whose seated time at an
  /// enabled gaming table has just passed the configured sitting limit. Init records the service
  /// name that forms part of the alarm source and then starts the loop thread. Each pass first
  /// checks that player tracking is enabled and that this host is principal for "WCP", waiting 60 s
  /// or 15 s otherwise. It then queries the qualifying sessions and registers one alarm per
  /// returned row. After an exception the loop logs it and retries in 10 s.
  /// </summary>
  public static class PlayerTracking_CalculatePlayerSittingTime
  {
    // PURPOSE: Initialize thread that checks the sitting time of the players
    //
    //  PARAMS:
    //     - INPUT:
    //        - ServiceName
    //     - OUTPUT:
    //        - none
    //
    // RETURNS:
    //      - none
    //
    private static String m_service_name;
    /// <summary>
    /// The service name is stored before Start, so the thread always sees it when building the
    /// alarm source text.
    /// </summary>
    public static void Init(String ServiceName)
    {
      Thread thread_CheckSeats = new Thread(PlayerTracking_CalculatePlayerSittingTimeThread);
      thread_CheckSeats.Name = "PlayerTracking_CalculatePlayerSittingTimeThread";
      m_service_name = ServiceName;
      thread_CheckSeats.Start();
    } //Init

    private static void PlayerTracking_CalculatePlayerSittingTimeThread()
    {
      StringBuilder _sb;
      Int32 _pause_time;
      DataTable _players;
      // The limit is in minutes and is read once, when the thread starts; later changes to the
      // setting are not seen by this loop.
      Int32 _sitting_time = GamingTableAlarms.GetPlayerSittingTime();

      _sb = new StringBuilder();
      // A zero pause makes the first pass run straight away.
      _pause_time = 0;

      while (true)
      {
        try
        {
          //
          // Frecuency of processing
          //
          Thread.Sleep(_pause_time);

          //
          // Check if the GamingTable module is enabled.
          //
          if (!GamingTableBusinessLogic.IsEnabledGTPlayerTracking())
          {
            _pause_time = 60000;

            continue;
          }

          //
          // Check only principal
          //
          if (!Services.IsPrincipal("WCP"))
          {
            _pause_time = 15000;

            continue;
          }

          // The 60000 ms pause is used both as the next sleep and, converted to 60 s, as the width
          // of the query's time window.
          _pause_time = Int32.Parse(TimeSpan.FromMinutes(1).TotalMilliseconds.ToString());

          _players = new DataTable();

          _sb.Length = 0;

          _sb.AppendLine("SELECT   GTPS_ACCOUNT_ID                                                                                                           ");
          _sb.AppendLine("  FROM   GT_PLAY_SESSIONS                                                                                                          ");
          _sb.AppendLine(" INNER   JOIN GAMING_TABLES  ON GTPS_GAMING_TABLE_ID = GT_GAMING_TABLE_ID                                                          ");
          _sb.AppendLine(" WHERE   GTPS_STATUS         IN (@pStatusOpened, @pStatusClosed, @pStatusAway)                                                     ");
          _sb.AppendLine("   AND   GT_ENABLED          = @pTableEnable                                                                                       ");
          // Sessions whose seated time stopped (walk started or finished) within the last interval are
          // still included, so a session that crossed the limit just before stopping is reported.
          _sb.AppendLine("   AND   ISNULL(ISNULL(GTPS_START_WALK, GTPS_FINISHED), GETDATE()) >= DATEADD(SS, -@pThreadTime, GETDATE())                         ");
          // Seated time is the seconds from start to walk start, finish or now, minus the
          // accumulated walk time. For a 30-minute limit (1800 s) and a 60 s window, a session
          // seated 1830 s passes both bounds and is reported. One pass later it has 1890 s, which
          // is above 1860, so it is not reported again.
          _sb.AppendLine("   AND   DATEDIFF(SS, GTPS_STARTED, ISNULL(ISNULL(GTPS_START_WALK, GTPS_FINISHED), GETDATE())) - ISNULL(GTPS_WALK, 0)  > @pSittingTime        ");
          _sb.AppendLine("   AND   DATEDIFF(SS, GTPS_STARTED, ISNULL(ISNULL(GTPS_START_WALK, GTPS_FINISHED), GETDATE())) - ISNULL(GTPS_WALK, 0)  <= (@pSittingTime + @pThreadTime) ");
          _sb.AppendLine(" ORDER   BY GT_GAMING_TABLE_ID, GTPS_PLAY_SESSION_ID                                                                               ");


          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = GTPlaySessionStatus.Opened;
              _cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = GTPlaySessionStatus.Closed;
              _cmd.Parameters.Add("@pStatusAway", SqlDbType.Int).Value = GTPlaySessionStatus.Away;
              _cmd.Parameters.Add("@pTableEnable", SqlDbType.Bit).Value = 1;
              // 60000 ms becomes 60; the parse works because the result is a whole number of
              // seconds.
              _cmd.Parameters.Add("@pThreadTime", SqlDbType.BigInt).Value = Int32.Parse(TimeSpan.FromMilliseconds(_pause_time).TotalSeconds.ToString());
              _cmd.Parameters.Add("@pSittingTime", SqlDbType.Int).Value = Int32.Parse(TimeSpan.FromMinutes(_sitting_time).TotalSeconds.ToString());

              using (SqlDataAdapter _data_adapter = new SqlDataAdapter(_cmd))
              {
                _data_adapter.Fill(_players);
              }
            }
          }

          foreach (DataRow _datarow in _players.Rows)
          {
            // One alarm per session row; the message carries the limit in minutes and the account
            // id.
            Alarm.Register(AlarmSourceCode.User,
                           0,
                           System.Environment.MachineName + @"\" + m_service_name,
                           AlarmCode.User_GamingTables_PlayerSittingTime,
                           Resource.String("STR_ALARM_GAMBLING_TABLES_PLAYER_SITTING_TIME", _sitting_time, long.Parse(_datarow["GTPS_ACCOUNT_ID"].ToString())));
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          // The shorter retry still uses a 60 s window on the next successful pass, because the
          // pause is reset to 60000 before the query runs.
          _pause_time = 10000;
        }
      }
    } // PlayerTracking_CalculatePlayerSittingTimeThread
  }
}
