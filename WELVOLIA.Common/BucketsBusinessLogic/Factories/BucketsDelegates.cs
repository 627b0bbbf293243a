/*
 * Turns buckets DTO requests into account or cashier movement rows and saves them in the caller's
 * transaction. Each method returns false as soon as adding or saving fails. Both use the request's
 * cashier session when it is present with a positive id, and otherwise fall back to the system
 * session of the SYS_TITO user type, so callers need not supply a session.
 */
namespace WELVOLIA.Common.BucketsBusinessLogic.Factories
{
  #region Usings

  using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
  using WELVOLIA.Common.BucketsFactory;
  using System.Data;
  using System.Data.SqlClient;
  using Bralavia.Enums;

  #endregion

  public static class BucketsDelegates
  {
    public static bool CreateMovementAccount(CreateMovementAccountDto request, IDbTransaction transaction)
    {
      // A session id of zero or less counts as absent. For example, CashierSessionId 0 uses the
      // system session even when the info object is not null.
      var cashierSessionInfo = request.CashierSessionInfo != null && request.CashierSessionInfo.CashierSessionId > 0 ?
                                          CommonBucketsMapper.Map(request.CashierSessionInfo) :
                                          Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_TITO);

      var table = new AccountMovementsTable(cashierSessionInfo);

      // The reason stays nullable, so a request without one reaches the table as null rather than
      // as a default enum value.
      BucketsUpdateReason? bucketsUpdateReason = null;
      if (request.BucketsUpdateReason != null)
      { bucketsUpdateReason = (BucketsUpdateReason)request.BucketsUpdateReason; }

      // TerminalId is cast to int inside this call, and a false result from Add stops the method
      // before anything is saved.
      if (!table.Add(
          request.OperationId,
          request.AccountId,
          request.Type,
          request.InitialBalance,
          request.SubAmount,
          request.AddAmount,
          request.FinalBalance,
          request.Details,
          (int)request.TerminalId,
          request.TerminalName,
          request.Reasons,
          request.PlaySessionId,
          bucketsUpdateReason,
          request.DataBefore,
          request.DataAfter,
          request.MovementTypeId))
      {
        return false;
      }

      // Save writes the added row inside the given transaction, and the cast throws if that
      // transaction is not a SqlTransaction.
      if (!table.Save((SqlTransaction)transaction))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Uses the same session choice and add-then-save order as account movements, for a single
    /// cashier movement row.
    /// </summary>
    public static bool CreateMovementCashier(CreateMovementCashierDto request, IDbTransaction transaction)
    {
      var cashierSessionInfo = request.CashierSessionInfo != null && request.CashierSessionInfo.CashierSessionId > 0 ?
                                          CommonBucketsMapper.Map(request.CashierSessionInfo) :
                                          Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_TITO);

      var table = new CashierMovementsTable(cashierSessionInfo);

      if (!table.Add(
          request.OperationId,
          request.MovementType,
          request.Amount,
          request.AccountId,
          request.CardTrackData))
      {
        return false;
      }

      if (!table.Save((SqlTransaction)transaction))
      {
        return false;
      }

      return true;
    }
  }
}
