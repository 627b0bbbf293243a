/*
 * Works out gaming-day bucket rewards. It reads the enabled bucket configurations of that
 * calculation type and the play sessions that finished in a one-day window, computes each bucket's
 * reward for a session, and appends the positive results as rows of a DataTable. Both queries run
 * on the caller's transaction and connection, and a query error is logged and rethrown. Calculate
 * gets its per-bucket value from Reward, which walks the bucket's levels assuming they are ordered
 * by FromRange, and SetBuckets turns Calculate's result into table rows.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public class BucketGamingDayProcess : IBucketGamingDayProcess
  {
    /// <summary>
    /// Any database error is logged and rethrown to the caller.
    /// </summary>
    public IList<BucketGamingDay> GetConfigurations(SqlTransaction trx)
    {
      StringBuilder _sb;
      IList<BucketGamingDay> _configurations = new List<BucketGamingDay>();

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT                                                ");
      _sb.AppendLine("   BU_BUCKET_ID                                        ");
      _sb.AppendLine(" , BU_K_FACTOR                                         ");
      _sb.AppendLine(" , BU_GAMING_DAY_LEVELS                                ");
      _sb.AppendLine("FROM BUCKETS                                           ");
      // Only enabled buckets of the gaming-day calculation type are returned, and the two
      // ranking-level-point buckets are excluded by ID.
      _sb.AppendLine("WHERE BU_CALCULATION_TYPE = @pType                     ");
      _sb.AppendLine(" AND BU_ENABLED = @pEnabled                            ");
      _sb.AppendLine(" AND BU_BUCKET_ID NOT IN(@pIDLPG, @pIDLPD)             ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), trx.Connection, trx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = BucketCalculationType.GamingDay;
          _cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = true;
          _cmd.Parameters.Add("@pIDLPG", SqlDbType.BigInt).Value = Buckets.BucketId.RankingLevelPoints_Generated;
          _cmd.Parameters.Add("@pIDLPD", SqlDbType.BigInt).Value = Buckets.BucketId.RankingLevelPoints_Discretional;
          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            using (DataTable _dt = new DataTable())
            {
              _da.Fill(_dt);
              foreach (DataRow _row in _dt.Rows)
              {
                // Each result row becomes one configuration through BucketGamingDayFactory. No
                // matching rows gives an empty list, not null.
                _configurations.Add(BucketGamingDayFactory.Create(_row));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw;
      }

      return _configurations;
    }

    /// <summary>
    /// Returns the sessions that finished in the half-open window [toDate minus one day, toDate).
    /// With toDate at midnight, that is every session finished during the previous 24 hours, and a
    /// session finishing exactly at toDate is left for the next window.
    /// </summary>
    public IList<PlaySessionBucket> GetPlaySessions(DateTime toDate, SqlTransaction trx)
    {
      String _sql;
      IList<PlaySessionBucket> _play_sessions = new List<PlaySessionBucket>();

      // The default payout is the PlayerTracking TerminalDefaultPayout general param divided by
      // 100, or 0 when the param is missing. A terminal's own TE_THEORETICAL_PAYOUT replaces it
      // when that column is not null. Accounts with a null holder level are reported as level 0.
      _sql = @"
                DECLARE @_theoretical_payout  MONEY                                                                 
                SET @_theoretical_payout = ISNULL ((SELECT  CAST (GP_KEY_VALUE AS MONEY)                            
                                                    FROM  GENERAL_PARAMS                                         
                                                    WHERE  GP_GROUP_KEY   = 'PlayerTracking'                     
                                                          AND GP_SUBJECT_KEY = 'TerminalDefaultPayout' ), 0) / 100    
                SELECT   PS_PLAY_SESSION_ID
                       , PS_PLAYED_AMOUNT 
	                     , PS_ACCOUNT_ID
	                     , ISNULL(AC_HOLDER_LEVEL,0) PS_HOLDER_LEVEL
	                     , PS_TERMINAL_ID
	                     , TE_NAME PS_TERMINAL_NAME
	                     , TE_ISO_CODE PS_CURRENCY_CODE
	                     , ISNULL(TE_THEORETICAL_PAYOUT, @_theoretical_payout) PS_TERMINAL_PAYOUT   
                FROM PLAY_SESSIONS
                INNER   JOIN ACCOUNTS ON PS_ACCOUNT_ID  = AC_ACCOUNT_ID 
                INNER   JOIN TERMINALS ON TE_TERMINAL_ID = PS_TERMINAL_ID AND PS_TERMINAL_ID 
                             IN (SELECT TE_TERMINAL_ID FROM TERMINALS WHERE TE_TERMINAL_TYPE IN ( 1, 3, 5, 106, 113, 108, 109, 110))
                WHERE PS_FINISHED >= @pFromDate AND PS_FINISHED < @pToDate AND PS_STATUS IN (1, 2, 3)";


      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sql, trx.Connection, trx))
        {
          // Both bounds come from toDate, so running the process twice with the same toDate reads
          // the same sessions again.
          _cmd.Parameters.Add("@pFromDate", SqlDbType.DateTime).Value = toDate.AddDays(-1);
          _cmd.Parameters.Add("@pToDate", SqlDbType.DateTime).Value = toDate;
          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            using (DataTable _dt = new DataTable())
            {
              _da.Fill(_dt);
              foreach (DataRow _row in _dt.Rows)
              {
                _play_sessions.Add(PlaySessionBucketFactory.Create(_row));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw;
      }

      return _play_sessions;
    }

    /// <summary>
    /// Returns one won entry per configured bucket whose Reward is strictly positive for this
    /// session. A zero or negative reward leaves that bucket out, so the dictionary can be empty.
    /// </summary>
    public WonBucketDict Calculate(CalculateIn dataIn)
    {
      WonBucketDict _won_buckets = new WonBucketDict();
      decimal _won_value;
      foreach (BucketGamingDay _config in dataIn.Buckets)
      {
        _won_value = Reward(_config, dataIn.Session);
        if (_won_value > 0)
        {
          _won_buckets.Add(_config.ID, _won_value, dataIn.Session.PlaySessionID, dataIn.Session.AccountID, dataIn.Session.TerminalID, true);
        }
      }

      return _won_buckets;
    }

    /// <summary>
    /// Appends one row per won bucket, all carrying the same session's account, play session and
    /// terminal. The table must already have these column names, such as the structure from
    /// BucketsUpdate.CreateTableStructure.
    /// </summary>
    public void SetBuckets(DataTable buckets, WonBucketDict wonBuckets, PlaySessionBucket session)
    {
      DataRow _row;
      foreach (KeyValuePair<Buckets.BucketId, WonBucket> _won_bucket in wonBuckets.Dict)
      {
        _row = buckets.NewRow();
        _row["BUCKET_ID"] = _won_bucket.Key;
        _row["WONVALUE"] = _won_bucket.Value.WonValue;
        _row["ACCOUNT_ID"] = session.AccountID;
        _row["PPS_SESSION_ID"] = session.PlaySessionID;
        _row["PPS_TERMINAL_ID"] = session.TerminalID;
        _row["TERMINAL_NAME"] = session.TerminalName;
        buckets.Rows.Add(_row);
      }
    }

    #region private functions
    /// <summary>
    /// Picks the first level whose range holds CoinIN. Every level except the last is bounded by
    /// the next level's FromRange, exclusive, and the last level uses its own ToRange, inclusive.
    /// Example with FromRanges 0, 100 and 500: a CoinIN of 250 misses level 0 (not below 100) and
    /// matches level 1 (at least 100, below 500). When no level matches, _percentage stays 0 and
    /// the reward is still CoinIN times the payout and multiplier terms.
    /// </summary>
    private decimal Reward(BucketGamingDay bucket, PlaySessionBucket session)
    {
      decimal _percentage = 0;
      for (int i = 0; i < bucket.Levels.Count; i++)
      {
        if (i == (bucket.Levels.Count - 1))
        {
          if (session.CoinIN >= bucket.Levels[i].FromRange && session.CoinIN <= bucket.Levels[i].ToRange)
          {
            _percentage = bucket.Levels[i].Percentage / 100;
            break;
          }
        }
        else
        {
          // The level's own ToRange is ignored here, so for every level but the last the next
          // level's start decides the upper bound.
          if (session.CoinIN >= bucket.Levels[i].FromRange && session.CoinIN < bucket.Levels[i + 1].FromRange)
          {
            _percentage = bucket.Levels[i].Percentage / 100;
            break;
          }
        }
      }

      // Example: with _percentage 0.1, FactorK 1 and payout 0.9, a CoinIN of 250 gives 250 × 1.1 ×
      // 0.1 = 27.5 before the multiplier. If FactorK × payout is above 1 the result is negative,
      // and Calculate then drops the bucket.
      return session.CoinIN * (1 + _percentage) * (1 - ((decimal)bucket.FactorK * session.TheoreticalPayout))
             * BucketsUpdate.GetBucketMultiplier(session.TerminalID, bucket.ID, session.AccountLevel.ToString());
    }

    #endregion private functions
    }
}
