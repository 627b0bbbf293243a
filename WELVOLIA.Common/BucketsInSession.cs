/*
 * Gathers the inputs for a bucket multiplier tied to one account and one terminal, then computes
 * it. BucketsInSessionInfo loads the terminal record in its own transaction.
 * BucketsInSessionMultiplierParams reads the account level, theoretical payout and the account's
 * buckets through the caller's transaction, takes the provider multiplier from the terminal, and
 * fetches the bucket's own multiplier only when GetCalculatedMultiplier is called.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common
{
  public class BucketsInSessionInfo
  {
    public long AccountId { get; set; }
    public Terminal.TerminalInfo TerminalInfo { get; set; }

    public BucketsInSessionInfo(long AccountId, int TerminalId)
    {
      this.AccountId = AccountId;
      GetTerminalInfo(TerminalId);
    }

    /// <summary>
    /// TerminalInfo is set only when the lookup succeeds; otherwise it stays null, and an exception
    /// also leaves it null. The multiplier class dereferences it without a check, so it must be
    /// loaded before that class is built.
    /// </summary>
    private void GetTerminalInfo(int TerminalId)
    {
      try
      {
        Terminal.TerminalInfo _terminal_info;
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (Terminal.Trx_GetTerminalInfo(TerminalId, out _terminal_info, _db_trx.SqlTransaction))
          {
            TerminalInfo = _terminal_info;
          }
        }
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
        TerminalInfo = null;
      }
    }
  }

  public class BucketsInSessionMultiplierParams
  {
    public BucketsInSessionInfo BucketsInSessionInfo { get; set; }
    public decimal TheoreticalPayout { get; set; }
    public IList<BucketsByAccountDto> BucketsTable { get; set; }
    public decimal ParamA { get; set; }
    public decimal ParamB { get; set; }
    public int ParamK { get; set; }
    public int AccountLevel { get; set; }
    public decimal BucketMultiplier { get; set; }
    public decimal ProviderMultiplier { get; set; }

    private IBucketsController _bucketsController;

    public BucketsInSessionMultiplierParams(BucketsInSessionInfo BucketsInSessionInfo, SqlTransaction SqlTrx)
    {
      var _operations_controller = InsertOperationFactory.GetOperationsController(Log.GetLogger());
      var _operations_factory = new Bralavia.Operations.Application.BusinessLayer.Operations.Factory.InsertOperationsFactory();
      _bucketsController = new BucketsController(Log.GetLogger(), _operations_controller, _operations_factory);

      this.BucketsInSessionInfo = BucketsInSessionInfo;
      AccountLevel = _bucketsController.BucketsBusinessLogic.GetAccountLevel(BucketsInSessionInfo.AccountId, SqlTrx);
      ProviderMultiplier = BucketsInSessionInfo.TerminalInfo.PvPointsMultiplier;
      var _tmp_theoretical_payout = _bucketsController.BucketsBusinessLogic.GetTheoreticalPayout(this.BucketsInSessionInfo.TerminalInfo.TerminalId, SqlTrx).DataOut;
      var _tmp_bucket_by_account = _bucketsController.BucketsBusinessLogic.GetBucketsDataTableByAccount(this.BucketsInSessionInfo.AccountId, SqlTrx).DataOut;
      
      TheoreticalPayout = _tmp_theoretical_payout;
      BucketsTable = _tmp_bucket_by_account;
    }

    /// <summary>
    /// Each call reloads the bucket multiplier in its own transaction and overwrites ParamA, ParamB
    /// and ParamK, so these properties hold the values from the last call.
    /// </summary>
    public decimal GetCalculatedMultiplier(BucketId BucketId, decimal ParamA, decimal ParamB, int ParamK)
    {
      using(DB_TRX _db_trx = new DB_TRX())
      {
        BucketMultiplier = _bucketsController.BucketsBusinessLogic.GetBucketMultiplier(
          new GetBucketMultiplierRequestDto()
          {
            BucketId = BucketId,
            LevelId = AccountLevel,
            TerminalId = BucketsInSessionInfo.TerminalInfo.TerminalId
          }, _db_trx.SqlTransaction);
      }

      this.ParamA = ParamA;
      this.ParamB = ParamB;
      this.ParamK = ParamK;
      return CalculateMultiplier();
    }
    
    private decimal CalculateMultiplier()
    {
      // A ParamB of 0 returns 0 instead of throwing a DivideByZeroException. Otherwise, for
      // example, A 10, B 100, provider 2, K 1, payout 0.9 and bucket multiplier 1 give 0.1 * 2 *
      // 0.1 * 1 = 0.02.
      if (ParamB == 0) return 0;

      return (ParamA / ParamB) * ProviderMultiplier * (1 - (ParamK * TheoreticalPayout)) * BucketMultiplier;
    }
  }
}
