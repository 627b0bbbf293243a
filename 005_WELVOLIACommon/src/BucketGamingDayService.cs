/*
 * Runs the gaming-day bucket workflow through a validation object and a process object created in
 * the constructor. Validate applies its level checks in a fixed order and returns the first
 * failure. Process does the daily calculation inside one DB_TRX: it loads configurations and
 * sessions, converts each session's CoinIN to national currency, calculates and collects the won
 * buckets, then batch-updates the buckets and creates movements, committing only when every step
 * succeeds. Two helpers turn a level list into XML and back.
 */
using System;
using System.Data;
using System.Collections.Generic;
using WELVOLIA.Common;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common
{
  public class BucketGamingDayService : IBucketGamingDayService
  {
    private IBucketGamingDayValidation m_validation;
    private IBucketGamingDayProcess m_process;

    public BucketGamingDayService()
    {
      m_validation = new BucketGamingDayValidation();
      m_process = new BucketGamingDayProcess();
    }

    public List<BucketGamingDayLevel> GetBucketGamingDayLevels(String xml)
    {
      return XmlSerializationHelper.Deserialize<List<BucketGamingDayLevel>>(xml);
    }
    public String GetXML(List<BucketGamingDayLevel> gamingDayLevels)
    {
      return XmlSerializationHelper.CleanSerialize(gamingDayLevels);
    }

    /// <summary>
    /// The checks run in order (zeros, from/to ranges, ascending percentages, overlaps, gaps) and
    /// stop at the first invalid result, so a later check only sees levels that passed the earlier
    /// ones.
    /// </summary>
    public BucketValidateResult Validate(IList<BucketGamingDayLevel> levels)
    {
      BucketValidateResult _result = m_validation.CheckZeros(levels);
      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      _result = m_validation.CheckFromToRange(levels);

      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      _result = m_validation.CheckPercentageAscendent(levels);

      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      _result = m_validation.CheckOverlapSequence(levels);

      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      _result = m_validation.CheckGapSequence(levels);

      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      return BucketValidateResultFactory.Create(0, BucketValidateType.OK);
    }

    public void Process(DateTime toDate)
    {
      // The calculation only runs when the ExternalLoyaltyProgram Mode general param is 0, which
      // is also its default; any other value makes Process do nothing.
      if (GeneralParam.GetInt32("PlayerTracking.ExternalLoyaltyProgram", "Mode", 0) == 0)
      {
        IList<BucketGamingDay> _buckets;
        WonBucketDict _won_buckets;
        DataTable _table_buckets;
        IList<PlaySessionBucket> _sessions;

        // Every read and write below uses this one transaction, so updates and movements are
        // committed together or not at all.
        DB_TRX _db_trx = new DB_TRX(null);

        try
        {
          _buckets = m_process.GetConfigurations(_db_trx.SqlTransaction);
          // With no configurations, the method returns without committing; the finally block still
          // disposes the transaction.
          if (_buckets.Count == 0)
            return;
            
          _table_buckets = BucketsUpdate.CreateTableStructure();
          _sessions = m_process.GetPlaySessions(toDate, _db_trx.SqlTransaction);

          foreach (PlaySessionBucket _session in _sessions)
          {
            // CoinIN is overwritten in place with its national-currency value before Calculate, so
            // level ranges are compared against national-currency amounts.
            _session.CoinIN = (decimal)CurrencyExchange.GetExchange(_session.CoinIN, _session.CurrencyCode, CurrencyExchange.GetNationalCurrency(), _db_trx.SqlTransaction);
            _won_buckets = m_process.Calculate(CalculateInFactory.Create(_session, _buckets));
            m_process.SetBuckets(_table_buckets, _won_buckets, _session);
          }

          // When the batch update or movement creation reports false, the method returns before
          // Commit.
          if (!Common.BucketsUpdate.BatchUpdateBuckets(_table_buckets, _db_trx.SqlTransaction, BucketCalculationType.GamingDay))
            return;
          
          if (!Common.BucketsUpdate.CreateMovements(OperationCode.MULTIPLE_BUCKETS_ENDSESSION,
                                                    MovementType.MULTIPLE_BUCKETS_EndSession,
                                                    CASHIER_MOVEMENT.MULTIPLE_BUCKETS_END_SESSION,
                                                    _table_buckets,
                                                    _db_trx.SqlTransaction))
            return;
          
          _db_trx.Commit();
        }
        finally
        {
          if (_db_trx != null)
            _db_trx.Dispose();
        }
      }
    }
  }
}
