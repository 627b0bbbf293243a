/*
 * Declares how callers obtain an InsertOperationRequestDto that records a cashier operation, and
 * every overload starts from an OperationCode and an account id. The longer overloads add, in
 * growing sets, a cashier session, a second account id named mbaccountId, a promotion, several
 * Currency amounts, operation data, a reason id with comments, and external validation input and
 * output parameters. Callers choose an overload by how much they know about the operation.
 */
using System;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;


namespace WELVOLIA.Common.OperationsBusiness.Interfaces
{
    /// <summary>
    /// Builds the request DTO for inserting a cashier operation. The overloads differ in argument
    /// order: some take amount before promotionId and others after, so match them by position with
    /// care.
    /// </summary>
    public interface IOperationsFactory
    {
        /// <summary>
        /// The only overload with a promotion and amounts but no cashier session; like the group
        /// further down, it puts promotionId before amount.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 promotionId, Currency amount, Currency nonRedeemable);
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId);
        /// <summary>
        /// Differs from the two-argument form only by the session id, and from the next overload by
        /// having no amount.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId);
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Currency Amount);
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Int64 promotionId, Currency amount, Currency nonRedeemable);
        /// <summary>
        /// Same as the overload above but without nonRedeemable, so a seven-argument call binds to
        /// the overload above.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Int64 promotionId, Currency amount);
        /// <summary>
        /// Every parameter after accountOperationCommentHandPay is optional. An unset TerminalId
        /// stays null, and userId defaults to 0.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Currency amount, Int64 promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Currency nonRedeemable2, Int64 operationData, Boolean isChipsSaleRegister, Int64 accountOperationReasonId, String accountOperationComment, String accountOperationCommentHandPay, ExternalValidationInputParameters expedInputParams = null, ExternalValidationOutputParameters expedOutputParams = null, String holderName = "", Int64 userId = 0, CurrencyExchangeType type = default(CurrencyExchangeType), String bankDocumentNumber = null, CurrencyExchangeSubType subType = CurrencyExchangeSubType.NONE, Int64? TerminalId = null);
        /// <summary>
        /// Twelve positional arguments in this order bind here rather than to the next overload,
        /// because C# prefers the candidate that does not need a defaulted TerminalId.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Currency amount, Int64 promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Currency nonRedeemable2, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment);
        /// <summary>
        /// TerminalId is an Int32 here but an Int64 in the longest overload.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Currency amount, Int64 promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Currency nonRedeemable2, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment, Int32? TerminalId = null);
        /// <summary>
        /// Has no nonRedeemable2, unlike the overloads above, so the ninth argument is
        /// operationData, an Int64, not a Currency.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Currency amount, Int64 promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment);
        /// <summary>
        /// An eleven-argument call binds to the overload above, not here, because that one needs no
        /// defaulted parameters.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Currency amount, Int64 promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment, ExternalValidationInputParameters expedInputParams = null, ExternalValidationOutputParameters expedOutputParams = null);
        /// <summary>
        /// Competes with the overload above at twelve arguments. A null twelfth argument can only
        /// go there, since an Int64 cannot hold null.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Currency amount, Int64 promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment, Int64 userId);
        /// <summary>
        /// promotionId comes before amount in this group of overloads.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Int64 promotionId, Currency amount, Currency nonRedeemable, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment);
        /// <summary>
        /// Both external validation parameters are required here, while the similar overload with
        /// promotionId after amount leaves them optional.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Int64 promotionId, Currency amount, Currency nonRedeemable, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment, ExternalValidationInputParameters expedInputParams, ExternalValidationOutputParameters expedOutputParams);
        /// <summary>
        /// Same shape as the ten-argument overload plus a hand pay comment, the only overload in
        /// this promotionId-first group that takes one.
        /// </summary>
        InsertOperationRequestDto Create(OperationCode operationCode, Int64 accountId, Int64 cashierSessionId, Int64 mbaccountId, Int64 promotionId, Currency amount, Currency nonRedeemable, Int64 operationData, Int64 accountOperationReasonId, String accountOperationComment, String accountOperationCommentHandPay);
    }
}
