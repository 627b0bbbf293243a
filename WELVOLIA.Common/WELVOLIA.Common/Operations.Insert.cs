// Operations: inserts an account operation (ACCOUNT_OPERATIONS) through OperationsBusinessLogic and gives its id.
using System;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;

namespace WELVOLIA.Common
{
  public static partial class Operations
  {
    /// <summary>
    /// Inserts the operation of the account on the cashier session (an id of 0 is stored as NULL) with its amount.
    /// False, with OperationId 0, when it isn't inserted.
    /// </summary>
    public static Boolean DB_InsertOperation(OperationCode Code, Int64 AccountId, Int64 CashierSessionId, Int64 MbAccountId,
                                             Int64 PromotionId, Currency Amount, Currency NonRedeemable, Int64 OperationData,
                                             Int64 AccountOperationReasonId, String AccountOperationComment, out Int64 OperationId,
                                             SqlTransaction Trx)
    {
      // The shorter forms take PromotionId before Amount, while the full form takes Amount first,
      // so this call swaps the two. NonRedeemableWonLock and NonRedeemable2 are passed as 0. With
      // 14 arguments, the call can only match the full form, not the 13-parameter overload below.
      return DB_InsertOperation(Code, AccountId, CashierSessionId, MbAccountId, Amount, PromotionId, NonRedeemable, 0, 0,
                                OperationData, AccountOperationReasonId, AccountOperationComment, out OperationId, Trx);
    } // DB_InsertOperation

    /// <summary>
    /// As above, with the won-lock part of the non-redeemable amount.
    /// </summary>
    public static Boolean DB_InsertOperation(OperationCode Code, Int64 AccountId, Int64 CashierSessionId, Int64 MbAccountId,
                                             Int64 PromotionId, Currency Amount, Currency NonRedeemable, Currency NonRedeemableWonLock,
                                             Int64 OperationData, Int64 AccountOperationReasonId, String AccountOperationComment,
                                             out Int64 OperationId, SqlTransaction Trx)
    {
      // As above, Amount and PromotionId swap places for the full form. Only NonRedeemable2 is
      // passed as 0 here.
      return DB_InsertOperation(Code, AccountId, CashierSessionId, MbAccountId, Amount, PromotionId, NonRedeemable, NonRedeemableWonLock, 0,
                                OperationData, AccountOperationReasonId, AccountOperationComment, out OperationId, Trx);
    } // DB_InsertOperation

    /// <summary>
    /// The full form: redeemable amount, promotion and the non-redeemable parts of the operation.
    /// </summary>
    public static Boolean DB_InsertOperation(OperationCode Code, Int64 AccountId, Int64 CashierSessionId, Int64 MbAccountId,
                                             Currency Amount, Int64 PromotionId, Currency NonRedeemable, Currency NonRedeemableWonLock,
                                             Currency NonRedeemable2, Int64 OperationData, Int64 AccountOperationReasonId,
                                             String AccountOperationComment, out Int64 OperationId, SqlTransaction Trx)
    {
      InsertOperationRequestDto _request;
      ResponseDto<Int64> _response;

      // OperationId is set before any other step, so it is 0 on the false return. A caller that
      // checks only the id sees 0 when nothing was inserted.
      OperationId = 0;

      // Every argument is copied one-to-one into the request DTO. The business logic, not this
      // method, decides how each value is stored.
      _request = new InsertOperationRequestDto();
      _request.OperationCode = Code;
      _request.AccountId = AccountId;
      _request.CashierSessionId = CashierSessionId;
      _request.MbAccountId = MbAccountId;
      _request.PromotionId = PromotionId;
      _request.Amount = Amount;
      _request.NonRedeemable = NonRedeemable;
      _request.NonRedeemableWonLock = NonRedeemableWonLock;
      _request.NonRedeemable2 = NonRedeemable2;
      _request.OperationData = OperationData;
      _request.AccountOperationReasonId = AccountOperationReasonId;
      _request.AccountOperationComment = AccountOperationComment;

      // A new OperationsBusinessLogic is built on every call with the shared logger. It is given
      // the caller's Trx, the same transaction object the rest of the caller's work runs on.
      _response = new OperationsBusinessLogic(Log.GetLogger()).InsertOperation(_request, Trx);
      // A null response counts as a failure, the same as Success false. In that case the log
      // message ends with an empty string instead of the response's message.
      if (_response == null || !_response.Success)
      {
        Log.Error(String.Format("Operations.DB_InsertOperation: operation {0} of account {1} not inserted. {2}",
                                Code, AccountId, _response == null ? String.Empty : _response.Message));

        return false;
      }

      // On success, the response's DataOut carries the id of the inserted operation, which callers
      // then use to tie later rows to it.
      OperationId = _response.DataOut;

      return true;
    } // DB_InsertOperation
  } // Operations
}
