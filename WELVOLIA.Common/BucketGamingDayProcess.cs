/*
 * Computes gaming-day bucket rewards from the database. It loads the enabled gaming-day bucket
 * configurations and the play sessions that finished in the day before a given date, then turns
 * each session's coin-in into a reward per bucket. GetConfigurations and GetPlaySessions read
 * within the caller's transaction. Calculate runs the private Reward for every bucket against one
 * session and gathers the positive results, keyed by bucket id, through the buckets business
 * logic. SetBuckets flattens that dictionary into bucket items for a batch update. The one buckets
 * controller built in the constructor is shared by Calculate and Reward.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Mappers;

using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;

using Bralavia.CommonExtended.Buckets;

using Bralavia.Database;
using Bralavia.Logger;

using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Buckets;

namespace WELVOLIA.Common
{
  public class BucketGamingDayProcess : IBucketGamingDayProcess
  {
    /// <summary>
    /// Built once in the constructor; its business logic both merges won buckets in Calculate and
    /// supplies the per-bucket multiplier in Reward.
    /// </summary>
    private IBucketsController _bucketsController;

    public BucketGamingDayProcess()
    {
      var _logger = Log.GetLogger();
      var _operationController = OperationsBusiness.InsertOperationFactory.GetOperationsController(_logger);

      using (DB_TRX _trx = new DB_TRX())
      {
        IInsertOperationsFactory _operationsFactory = new InsertOperationsFactory();

        _bucketsController = new BucketsController(_logger, _operationController, _operationsFactory);
      }

    }

    /// <summary>
    /// Reads buckets of the gaming-day calculation type that are enabled, leaving out the two
    /// consumption-point buckets, and maps each row through BucketGamingDayFactory. An empty result
    /// yields an empty list, not null. The command joins the caller's transaction, so it sees that
    /// transaction's own uncommitted writes.
    /// </summary>
    public IList<BucketGamingDay> GetConfigurations(SqlTransaction trx)
    {
      StringBuilder _sb;
      IList<BucketGamingDay> _bucket_gaming_day_list = new List<BucketGamingDay>();

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT                                                ");
      _sb.AppendLine("   BU_BUCKET_ID                                        ");
      _sb.AppendLine(" , BU_K_FACTOR                                         ");
      _sb.AppendLine(" , BU_GAMING_DAY_LEVELS                                ");
      _sb.AppendLine("FROM BUCKETS                                           ");
      _sb.AppendLine("WHERE BU_CALCULATION_TYPE = @pType                     ");
      _sb.AppendLine(" AND BU_ENABLED = @pEnabled                            ");
      _sb.AppendLine(" AND BU_BUCKET_ID NOT IN(@pIDLPG, @pIDLPD)             ");

      try
      {

        using (var _cmd = new SqlCommand(_sb.ToString(), trx.Connection, trx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = BucketCalculationType.GamingDay;
          _cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = true;
          _cmd.Parameters.Add("@pIDLPG", SqlDbType.BigInt).Value = BucketId.LPG_ConsumptionPoints; // LPG bucket
          _cmd.Parameters.Add("@pIDLPD", SqlDbType.BigInt).Value = BucketId.LPD_ConsumptionPoints; // LPD bucket

          using (var _adapter = new SqlDataAdapter(_cmd))
          {
            using (var _data_table = new DataTable())
            {
              _adapter.Fill(_data_table);

              foreach (DataRow _data_row in _data_table.Rows)
              {
                _bucket_gaming_day_list.Add(BucketGamingDayFactory.Create(_data_row));
              }
            }

          }
        }


      }
      catch (Exception _ex)
      {
        // Logs and rethrows with a bare throw so the original stack trace reaches the caller,
        // which owns the transaction.
        Log.Exception(_ex);
        throw;
      }

      return _bucket_gaming_day_list;
    }
    /// <summary>
    /// Returns sessions that finished in the 24 hours before toDate, as a half-open window: a
    /// toDate of 2 a.m. covers from 2 a.m. the previous day up to, but not including, 2 a.m. Only
    /// sessions with the listed statuses on the listed terminal types are read.
    /// </summary>
    public IList<PlaySessionBucket> GetPlaySessions(DateTime toDate, SqlTransaction trx)
    {
      String _sql_str;
      IList<PlaySessionBucket> _play_session_list = new List<PlaySessionBucket>();

      // The default payout parameter is cast to money and divided by 100, so a stored 95 becomes
      // 0.95, and a missing parameter becomes 0. A terminal's own theoretical payout overrides it
      // when not null, and a null holder level is read as 0.
      _sql_str = @"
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

        using (SqlCommand _cmd = new SqlCommand(_sql_str, trx.Connection, trx))
        {
          _cmd.Parameters.Add("@pFromDate", SqlDbType.DateTime).Value = toDate.AddDays(-1);
          _cmd.Parameters.Add("@pToDate", SqlDbType.DateTime).Value = toDate;

          using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
          {
            using (DataTable _data_table = new DataTable())
            {
              _adapter.Fill(_data_table);

              foreach (DataRow _data_row in _data_table.Rows)
              {
                _play_session_list.Add(PlaySessionBucketFactory.Create(_data_row));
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

      return _play_session_list;
    }
    /// <summary>
    /// Starts from an empty dictionary and rewards the session once per configured bucket. Only a
    /// positive reward is passed to AddWonBucketToDict along with the current dictionary, and the
    /// returned response replaces _response, so each bucket adds to the result of the previous one.
    /// A session with no positive reward yields the empty dictionary.
    /// </summary>
    public WonBucketDictResponseDto Calculate(CalculateIn dataIn)
    {
      decimal _wonValue;
      var _response = new WonBucketDictResponseDto();
      _response.Dict = new Dictionary<BucketId, WonBucketDto>();

      foreach (BucketGamingDay _bucket_gaming_day in dataIn.Buckets)
      {
        _wonValue = Reward(_bucket_gaming_day, dataIn.Session);
        if (_wonValue > 0)
        {
          var dto = new WonBucketDictRequestDto()
          {
            Dict = _response.Dict
          };
          _response = _bucketsController.BucketsBusinessLogic.AddWonBucketToDict(dto, new WonBucketDto
          { 
              AccountId = dataIn.Session.AccountID,
              PlaySessionId = dataIn.Session.PlaySessionID,
              TerminalId = (Int64)dataIn.Session.TerminalID,
              ValueHaveToBeAwarded = true,
              WonValue = _wonValue
          },
            _bucket_gaming_day.ID
            );
        }
      }

      return _response;
    }
    /// <summary>
    /// Appends one item per won bucket to the list it is given and returns that same list, so the
    /// caller can keep accumulating items across sessions.
    /// </summary>
    public IList<BucketItemDto> SetBuckets(
      IList<BucketItemDto> buckets, 
      WonBucketDictRequestDto wonBuckets, 
      PlaySessionBucket session)
    {
      foreach (KeyValuePair<BucketId, WonBucketDto> _won_bucket in wonBuckets.Dict)
      {
        buckets.Add(new BucketItemDto()
        {
          BucketId = _won_bucket.Key,
          WonValue = _won_bucket.Value.WonValue,
          AccountId = session.AccountID,
          PpsSessionId = session.PlaySessionID,
          PpsTerminalId = (Int64)session.TerminalID,
          TerminalName = session.TerminalName
        });
      }
      return buckets;
    }
    /// <summary>
    /// Picks the level whose range holds the session's coin-in. It then scales coin-in by that
    /// level, by the bucket's K factor against the terminal payout, and by the bucket multiplier
    /// for the account level and terminal.
    /// </summary>
    private decimal Reward(BucketGamingDay bucket, PlaySessionBucket session)
    {
      decimal _level_multiplier_value;
      decimal _retributionMultiplier;
      decimal _retribution;

      _level_multiplier_value = 0;
      _retribution = 0;


      // Levels are taken in list order. A level covers from its FromRange up to, but not
      // including, the next level's FromRange, and only the last level is bounded by its own
      // ToRange, inclusive. If no level matches, or the list is empty, the level multiplier stays
      // 0 and coin-in counts at factor 1.
      for (int _idx = 0; _idx < bucket.Levels.Count; _idx++)
      {
        if (_idx == bucket.Levels.Count - 1)
        {
          if (session.CoinIN >= bucket.Levels[_idx].FromRange
           && session.CoinIN <= bucket.Levels[_idx].ToRange)
          {
            // A Percentage of 20 gives 0.20, so coin-in is later multiplied by 1.20.
            _level_multiplier_value = bucket.Levels[_idx].Percentage / 100;
            break;
          }

        }
        else
        {
          if (session.CoinIN >= bucket.Levels[_idx].FromRange
           && session.CoinIN < bucket.Levels[_idx + 1].FromRange)
          {
            _level_multiplier_value = bucket.Levels[_idx].Percentage / 100;
            break;
          }
        }
      }

      // The multiplier lookup runs in its own DB_TRX, separate from any transaction the caller has
      // open.
      using (var _db_trx = new DB_TRX())
      {
        Decimal _multiplierBucket = _bucketsController.BucketsBusinessLogic.GetBucketMultiplier(new GetBucketMultiplierRequestDto
        {
            BucketId = bucket.ID,
            LevelId = session.AccountLevel,
            TerminalId = session.TerminalID
        }, _db_trx.SqlTransaction);

        // For example, CoinIN 1500 in a 20% level with K 1, payout 0.95 and bucket multiplier 1
        // gives 1 - 0.95 = 0.05, and 1500 × 1.2 × 0.05 × 1 = 90. If K times payout is 1 or more,
        // the reward is 0 or negative, and Calculate drops it.
        _retributionMultiplier = (1 - (Decimal)bucket.FactorK * session.TheoreticalPayout);
        _retribution = (Decimal)(session.CoinIN * (1 + _level_multiplier_value) * _retributionMultiplier * _multiplierBucket);
      }

      return _retribution;
    }
  }
}
