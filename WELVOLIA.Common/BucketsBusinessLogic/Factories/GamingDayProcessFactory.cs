/*
 * Builds the request DTO for the buckets gaming-day process. It packs the target date, today's
 * opening, three cashier session snapshots and callbacks the process can call for currency
 * exchange and for writing account and cashier movements. The movement callbacks are the
 * BucketsDelegates methods, so they run in whatever transaction the process later passes them.
 */
namespace WELVOLIA.Common.BucketsBusinessLogic.Factories
{
  #region Usings

  using System;

  using Bralavia.Buckets.Application.BusinessLayer.BucketGamingDayService.Dto;
  using Bralavia.Database;

  #endregion

  /// <summary>
  /// build the gaming day process request dto
  /// </summary>
  public class GamingDayProcessFactory
  {
    /// <summary>
    /// creates the request
    /// </summary>
    /// <param name="cashierSessionInfo"></param>
    public static GamingDayProcessRequestDto Create(DateTime toDate, CashierSessionInfo cashierSessionInfo)
    {
      Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto cashierSessionInfoInput1;
      Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto cashierSessionInfoInput2GetById;

      // This transaction exists only for the session lookup and is disposed before the DTO is
      // built.
      using (DB_TRX dbTrx = new DB_TRX())
      {
        var input1 = CommonCashierInformation.CashierSessionInfo();
        var inputGetById = input1;

        // If the lookup by id fails, the second snapshot falls back to the current session info,
        // so both inputs then describe the same session.
        if (!Cashier.GetCashierSessionById(input1.CashierSessionId, out inputGetById, dbTrx.SqlTransaction))
        {
          inputGetById = input1;
        }

        cashierSessionInfoInput1 = WELVOLIA.Common.OperationsBusiness.OperationsMapper.Map(input1);
        cashierSessionInfoInput2GetById = WELVOLIA.Common.OperationsBusiness.OperationsMapper.Map(inputGetById);
      }

      return new GamingDayProcessRequestDto
      {
        ToDate = toDate,
        TodayOpening = Bralavia.Database.Misc_Database.TodayOpening(),
        GetExchange = GetExchange,
        CreateMovementAccount = BucketsDelegates.CreateMovementAccount,
        CreateMovementCashier = BucketsDelegates.CreateMovementCashier,
        CashierSessionInfo = BucketsFactory.CommonBucketsMapper.Map(cashierSessionInfo),
        CashierSessionInfoInput1 = cashierSessionInfoInput1,
        CashierSessionInfoInput2GetById = cashierSessionInfoInput2GetById
      };
    }

    /// <summary>
    /// Adapts the exchange call to the delegate's IDbTransaction signature, and the cast requires a
    /// SqlTransaction.
    /// </summary>
    private static Currency GetExchange(Currency amount, string fromISO, string toISO, System.Data.IDbTransaction transaction)
    {
      return WELVOLIA.CommonA.CurrencyExchange.GetExchange(amount, fromISO, toISO, (System.Data.SqlClient.SqlTransaction)transaction);
    }
  }
}
