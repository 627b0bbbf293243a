/*
 * Records credit line actions: CreateMovements inserts one operation, then writes the cashier,
 * account and credit line movements that carry its id, all in a transaction supplied by the
 * caller. Each step returns false on failure and later steps are skipped. Nothing here commits or
 * rolls back. The static IsC2GO flag is shared by all callers and changes the operation code used
 * for a card replacement. ActionToString and ActionEnumToList serve the display of action types.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy.CreditLines;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Logger;
using WELVOLIA.Common.VoucherBusiness;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace WELVOLIA.Common.CreditLines
{
  public class CreditLinesBusinessLogic
  {
    /// <summary>
    /// A process-wide switch read by InsertCreditLineOperation; when it is true, a card replacement
    /// is recorded with the COMPANY_B operation code.
    /// </summary>
    public static bool IsC2GO;

    /// <summary>
    /// Maps an action to a localized resource string. GetMarker2GO and any other action without a
    /// case log a warning and yield text such as "Not Defined (GetMarker2GO)".
    /// </summary>
    public static string ActionToString(ActionType Action)
    {
      var result = string.Empty;
      switch(Action)
      {
        case ActionType.CreationCreditLine:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_CREATION");
          break;
        case ActionType.UpdateCreditLine:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_UPDATE");
          break;
        case ActionType.ApproveCreditLine:
          result =  Resource.String("STR_FRM_ACTION_CREDITLINE_APPROVED");
          break;
        case ActionType.NotApproveCreditLine:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_NOT_APPROVED");
          break;
        case ActionType.SuspendCreditLine:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_SUSPEND");
          break;
        case ActionType.ExpireCreditLine:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_EXPIRE");
          break;
        case ActionType.GetMarker:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_GET_MARKER");
          break;
        case ActionType.PaybackCreditLine:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_PAYBACK");
          break;
        case ActionType.CardReplacement:
          result = Resource.String("STR_FRM_ACTION_CREDITLINE_CARD_REPLACEMENT");
          break;
        default:
          Log.Warning("ActionToString. Not defined");
          result = string.Format("Not Defined ({0})", Action.ToString());
          break;
      }
      return result;
    }

    /// <summary>
    /// Returns every ActionType value, including ones ActionToString has no resource string for.
    /// </summary>
    public static Array ActionEnumToList()
    {
      return Enum.GetValues(typeof(ActionType));
    }

    /// <summary>
    /// Uses the system cashier session for the SYS_WXP user type and discards the new operation id;
    /// when no such session exists it returns false before writing anything.
    /// </summary>
    public static bool CreateMovements(CreditLineActions Actions, SqlTransaction Trx)
    {
      CashierSessionInfo CashierSession;
      if (!GetRelatedCashierSessionInfo(out CashierSession)) 
      {
        return false;
      }

      long OperationId;

      return CreateMovements(Actions, CashierSession, Trx, out OperationId);
    }

    /// <summary>
    /// The operation is inserted first because every movement row needs its id. Cashier movements
    /// are written only for the four actions that move money at the cashier, while account and
    /// credit line movements are written for every action. On a later failure the operation and
    /// some rows may already be written in the transaction, so undoing them is left to the caller.
    /// </summary>
    public static bool CreateMovements(CreditLineActions Actions, CashierSessionInfo CashierSession, SqlTransaction Trx, out long OperationId)
    {
      OperationId = 0;

      if (!InsertCreditLineOperation(Actions.AccountId, CashierSession, Actions.AddSubAmount, Actions.Action, Trx, out OperationId)) 
      {
        return false;
      }

      if ((Actions.Action == ActionType.GetMarker) || (Actions.Action == ActionType.GetMarker2GO) || (Actions.Action == ActionType.CardReplacement) || (Actions.Action == ActionType.PaybackCreditLine))
      {
        if (!CreateCashierMovementsByActionType(Actions, CashierSession, OperationId, Trx)) 
        {
          return false;
        }
      }

      if (!CreateAccountMovementsByActionType(Actions, CashierSession, OperationId, Trx)) 
      {
        return false;
      }

      if (!CreateCreditLineMovementsByActionType(Actions, OperationId, Trx)) 
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Writes one credit line movement per entry, in list order, and stops at the first failure. An
    /// empty list writes nothing and returns true, while a null list throws.
    /// </summary>
    public static bool CreateCreditLineMovementsByActionType(CreditLineActions Actions, long OperationId, SqlTransaction Trx)
    {
      for (int i = 0; i < Actions.Actions.Count; i++) 
      {
        if (!CreditLineMovements.CreateCreditLineMovement(Actions.Actions[i], Actions.CreditLineId, OperationId, Trx)) 
        {
          return false;
        }
      }

      return true;
    }

    private static bool GetRelatedCashierSessionInfo(out CashierSessionInfo CashierSession)
    {
      CashierSession = Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_WXP);
      if (CashierSession == null) 
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Every action without its own case, including status changes and payback, is recorded as
    /// CREDIT_LINE_INCREASE. GetMarker2GO is recorded as CREDIT_LINE_GET_MARKER.
    /// </summary>
    private static bool InsertCreditLineOperation(long AccountId, CashierSessionInfo CashierSession, Currency Amount, ActionType ActionType, SqlTransaction Trx, out long OperationId)
    {
      OperationCode operationCode;
      
      switch (ActionType)
      {
        case ActionType.GetMarker:
          operationCode = OperationCode.CREDIT_LINE_GET_MARKER;
          break;
        case ActionType.GetMarker2GO:
          operationCode = OperationCode.CREDIT_LINE_GET_MARKER;
          break;
        case ActionType.CardReplacement:
          operationCode = OperationCode.CREDIT_LINE_CARD_REPLACEMENT;
          // IsC2GO affects only card replacement; both marker actions keep CREDIT_LINE_GET_MARKER.
          if (IsC2GO)
          {
              operationCode = OperationCode.CREDIT_LINE_CARD_REPLACEMENT_COMPANY_B;
          }
          break;
        default:
          operationCode = OperationCode.CREDIT_LINE_INCREASE;
          break;
      }

      // Every action, status changes included, produces an operation on this cashier session and
      // account that carries the AddSubAmount passed in by CreateMovements.
      InsertOperationRequestDto insertOperationDto =
        CommonOperationsFactory.Create(CashierSession.CashierSessionId).Create(operationCode,
          AccountId, CashierSession.CashierSessionId, Amount: Amount);

      var operationsController = InsertOperationFactory
          .GetOperationsController(Log.GetLogger());

      var response = operationsController.OperationsBusinessLogic.InsertOperation(insertOperationDto, Trx);

      // OperationId is copied from the response before Success is checked, so on failure it holds
      // whatever DataOut carries.
      OperationId = response.DataOut;

      if (!response.Success)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Builds one account movement for the action and saves it on the caller's transaction.
    /// Creation puts AddSubAmount in the last two amount slots, and the other status changes write
    /// zeros. Get marker ends at FinalAmount, card replacement starts and ends at AvailableAmount,
    /// and payback puts AddSubAmount in the second slot rather than the third. An action without a
    /// case adds no row, but Save is still called.
    /// </summary>
    private static bool CreateAccountMovementsByActionType(CreditLineActions Actions, CashierSessionInfo CashierSession, long OperationId, SqlTransaction Trx) 
    {
      AccountMovementsTable AccountMovements = new AccountMovementsTable(CashierSession);
      switch (Actions.Action)
      {
        case ActionType.CreationCreditLine:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_Created, 0, 0, Actions.AddSubAmount, Actions.AddSubAmount);
          break;
        case ActionType.UpdateCreditLine:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_Updated, 0, 0, 0, 0);
          break;
        case ActionType.ApproveCreditLine:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_StatusApproved, 0, 0, 0, 0);
          break;
        case ActionType.NotApproveCreditLine:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_StatusNotApproved, 0, 0, 0, 0);
          break;
        case ActionType.SuspendCreditLine:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_StatusSuspended, 0, 0, 0, 0);
          break;
        case ActionType.ExpireCreditLine:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_StatusExpired, 0, 0, 0, 0);
          break;
        case ActionType.GetMarker:
        case ActionType.GetMarker2GO:
          // With AvailableAmount 1000, AddSubAmount 200 and FinalAmount 800, the row gets the
          // amounts 1000, 0, 200 and 800 in that order.
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_GetMarker, Actions.AvailableAmount, 0, Actions.AddSubAmount, Actions.FinalAmount);
          break;
        case ActionType.CardReplacement:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_CardReplacement, Actions.AvailableAmount, 0, Actions.AddSubAmount, Actions.AvailableAmount);
          break;
        case ActionType.PaybackCreditLine:
          AccountMovements.Add(OperationId, Actions.AccountId, MovementType.CreditLine_Payback, Actions.AvailableAmount, Actions.AddSubAmount, 0, Actions.FinalAmount);
          break;
      }
    
      if (!AccountMovements.Save(Trx))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Adds the cashier movement that matches the action, with AddSubAmount and the card track
    /// data, and saves it on the caller's transaction. CreateMovements calls this only for the four
    /// actions that have cases here.
    /// </summary>
    private static bool CreateCashierMovementsByActionType(CreditLineActions Actions, CashierSessionInfo CashierSession, long OperationId, SqlTransaction Trx) {
      CashierMovementsTable CashierMovements = new CashierMovementsTable(CashierSession);
      switch (Actions.Action)
      {
        case ActionType.GetMarker:
        case ActionType.GetMarker2GO:
          CashierMovements.Add(OperationId, Bralavia.Enums.CASHIER_MOVEMENT.CREDIT_LINE_GET_MARKER, Actions.AddSubAmount, Actions.AccountId, Actions.CardTrackData);
          break;
        case ActionType.CardReplacement:
          CashierMovements.Add(OperationId, Bralavia.Enums.CASHIER_MOVEMENT.CREDIT_LINE_CARD_REPLACEMENT, Actions.AddSubAmount, Actions.AccountId, Actions.CardTrackData);
          break;
        case ActionType.PaybackCreditLine:
          CashierMovements.Add(OperationId, Bralavia.Enums.CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK, Actions.AddSubAmount, Actions.AccountId, Actions.CardTrackData);
          // Payback also records an exchange movement when the money did not come in as the
          // national currency, for example with an input type other than CURRENCY, or with
          // CURRENCY in a foreign code. CurrencyExchange must be set for a payback because it is
          // read here.
          if (Actions.CurrencyExchange.InType != Bralavia.Enums.CurrencyExchangeType.CURRENCY
            || Actions.CurrencyExchange.InCurrencyCode != CurrencyExchange.GetNationalCurrency())
          {
            CashierMovements.AddExchangeCreditLine(OperationId, Actions.AccountId, Actions.CardTrackData, Actions.CurrencyExchange, Actions.CurrencyExchange.InAmount);
          }
          break;
      }

      if (!CashierMovements.Save(Trx))
      {
        return false;
      }
      return true;
    }
  }
}
