/*
 * Builds a CreateMovementsRequestDto that pairs operation and movement codes, a cashier session
 * and an item list with two callbacks, CreateMovementAccount and CreateMovementCashier. Each
 * callback writes one kind of movement row in a transaction supplied by the caller. Create also
 * captures the current cashier session and its reload by id, the same way the payment factories
 * do. Each callback uses the request's session only when that session is present and has a
 * positive id; otherwise it falls back to the system cashier session. Each callback then calls Add
 * and then Save, and returns false at the first step that fails.
 */
using System;
using System.Collections.Generic;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Database;
using Bralavia.Domain.Services.Application.CoreFramework;
using Bralavia.Enums;
using WELVOLIA.Common.BucketsBusinessLogic;
using WELVOLIA.Common.BucketsFactory;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common.BucketsBusinessLogic.Factories
{
  public static class CreateMovementsRequestDtoFactory
  {
    public static CreateMovementsRequestDto Create(OperationCode operationCode, MovementType accountMovementType, CASHIER_MOVEMENT cashierMovementType, CashierSessionInfo cashierSessionInfo, global::System.Collections.Generic.IList<CreateMovementsItemDto> items)
    {
      // The caller's list is stored by reference, not copied, so items added to it later also
      // appear in the request.
      IList<CreateMovementsItemDto> createMovementsItemDtoItems = items;

      var cashierSessionInfoInput1 = default(Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto);
      var cashierSessionInfoInput2GetById = default(Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto);
      // The transaction exists only to supply a SqlTransaction for the by-id session lookup.
      using (DB_TRX sqlTrx = new DB_TRX())
      {
        CashierSessionInfo sessionInfo1 = CommonCashierInformation.CashierSessionInfo();
        CashierSessionInfo sessionInfo2;
        Cashier.GetCashierSessionById(sessionInfo1.CashierSessionId, out sessionInfo2, sqlTrx.SqlTransaction);
        cashierSessionInfoInput1 = OperationsMapper.Map(sessionInfo1);
        cashierSessionInfoInput2GetById = OperationsMapper.Map(sessionInfo2);
      }

      return new CreateMovementsRequestDto()
      {
        OperationCode = operationCode,
        AccountMovementType = accountMovementType,
        CashierMovementType = cashierMovementType,
        CashierSessionInfo = CommonBucketsMapper.Map(cashierSessionInfo),
        CreateMovementAccount = CreateMovementAccount,
        CreateMovementCashier = CreateMovementCashier,
        Items = createMovementsItemDtoItems,
        CashierSessionInfoInput1 = cashierSessionInfoInput1,
        CashierSessionInfoInput2GetById = cashierSessionInfoInput2GetById
      };
    }

    /// <summary>
    /// Writes one account movement through AccountMovementsTable. Save runs only if Add succeeds.
    /// </summary>
    public static bool CreateMovementAccount(CreateMovementAccountDto request, System.Data.IDbTransaction transaction)
    {
      CashierSessionInfo cashierSessionInfo;
      // Example: if CashierSessionId is 0 or the session is null, the row is written under the
      // system cashier session.
      if (request.CashierSessionInfo != null && request.CashierSessionInfo.CashierSessionId > 0)
      {
        cashierSessionInfo = CommonBucketsMapper.Map(request.CashierSessionInfo);
      }
      else
      {
        cashierSessionInfo = Cashier.GetSystemCashierSessionInfo();
      }

      AccountMovementsTable _mov_2 = new AccountMovementsTable(cashierSessionInfo);
      BucketsUpdateReason? reason = null;
      if (request.BucketsUpdateReason != null)
      {
        // The conversion goes through int, so it relies on the two BucketsUpdateReason enums
        // sharing numeric values. A null reason stays null.
        reason = (BucketsUpdateReason)((int)request.BucketsUpdateReason);
      }

      // TerminalId is cast to Int32 for the table API. If Add returns false, nothing is saved.
      if (!_mov_2.Add(request.OperationId, request.AccountId, request.Type, request.InitialBalance, request.SubAmount, request.AddAmount, request.FinalBalance, request.Details,
                      (Int32)request.TerminalId, request.TerminalName, request.Reasons, request.PlaySessionId, reason, request.DataBefore,
                      request.DataAfter, request.MovementTypeId))
      { return false; }

      // The transaction must be a SqlTransaction, or the cast throws.
      if (!_mov_2.Save((global::System.Data.SqlClient.SqlTransaction)transaction)) { return false; }

      return true;
    }

    /// <summary>
    /// Same session fallback as CreateMovementAccount, but for one cashier movement row.
    /// </summary>
    public static bool CreateMovementCashier(CreateMovementCashierDto request, System.Data.IDbTransaction transaction)
    {
      CashierSessionInfo cashierSessionInfo;
      if (request.CashierSessionInfo != null && request.CashierSessionInfo.CashierSessionId > 0)
      {
        cashierSessionInfo = CommonBucketsMapper.Map(request.CashierSessionInfo);
      }
      else
      {
        cashierSessionInfo = Cashier.GetSystemCashierSessionInfo();
      }

      CashierMovementsTable _mov_4 = new CashierMovementsTable(cashierSessionInfo);

      // The movement carries OperationId, the movement type, the amount, the account and the track
      // data. Save runs only after Add succeeds.
      if (!_mov_4.Add(request.OperationId, request.MovementType, request.Amount, request.AccountId, request.CardTrackData)) { return false; }
      if (!_mov_4.Save((global::System.Data.SqlClient.SqlTransaction)transaction)) { return false; }

      return true;
    }
  }
}
