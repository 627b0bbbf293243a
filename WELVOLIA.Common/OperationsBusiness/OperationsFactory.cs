/*
 * Builds InsertOperationRequestDto objects for account operations, so each caller fills only the
 * fields its operation needs. Each Create overload fills defaults for what it omits: zero ids and
 * amounts, empty comments, null external-validation parameters. It then forwards, sometimes
 * through other overloads, until the overload taking every field creates the DTO. The two cashier
 * session DTOs given to the constructor are stored once and attached to every request one instance
 * builds. Some overloads take promotionId before amount and others after, so argument order must
 * match the chosen overload.
 */
using System;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;
using WELVOLIA.Common.OperationsBusiness.Interfaces;

namespace WELVOLIA.Common.OperationsBusiness
{
    public class OperationsFactory : IOperationsFactory
    {
        /// <summary>
        /// Set once in the constructor and copied as CashierSessionInfo into every request, so all
        /// requests from one factory carry the same value.
        /// </summary>
        private readonly CashierSessionInfoDto _cashierSessionInfo;
        /// <summary>
        /// Likewise fixed at construction and copied as GetCashierSessionById into every request.
        /// </summary>
        private readonly CashierSessionInfoDto _getCashierSessionById;

        /// <summary>
        /// Neither argument is checked for null; each is stored as given and passed on unchanged
        /// into every request.
        /// </summary>
        public OperationsFactory(CashierSessionInfoDto cashierSessionInfo, CashierSessionInfoDto getCashierSessionById)
        {
            _cashierSessionInfo = cashierSessionInfo;
            _getCashierSessionById = getCashierSessionById;
        }

        /// <summary>
        /// Swaps to the amount-before-promotionId order of the wider overloads and supplies zero
        /// for the won-lock non-redeemable part. The remaining fields are defaulted further down:
        /// nonRedeemable2 zero, no hand-pay comment and an empty holder name.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, long promotionId, Currency amount, Currency nonRedeemable, long operationData, long accountOperationReasonId, string accountOperationComment)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, 0, operationData, accountOperationReasonId, accountOperationComment);

        /// <summary>
        /// Same as the overload above, but carries the external validation input and output
        /// parameters through to the request.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, long promotionId, Currency amount, Currency nonRedeemable, long operationData, long accountOperationReasonId, string accountOperationComment, ExternalValidationInputParameters expedInputParams, ExternalValidationOutputParameters expedOutputParams)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, 0, operationData, accountOperationReasonId, accountOperationComment, expedInputParams, expedOutputParams);

        /// <summary>
        /// With no session context, cashier session and MB account become 0, and operationData
        /// becomes -1 rather than the 0 that the session overloads below pass.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long promotionId, Currency amount, Currency nonRedeemable)
            => Create(operationCode, accountId, 0, 0, promotionId, amount, nonRedeemable, -1, 0, string.Empty);

        /// <summary>
        /// An operation with no amounts and no session context (as the account creation), through the
        /// overload above with no promotion and zero amounts.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId)
            => Create(operationCode, accountId, (long)0, (Currency)0, (Currency)0);

        /// <summary>
        /// An operation with no amounts in a cashier session (as the PIN change): no MB account, no
        /// promotion, zero amounts, no operation data, reason or comment.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId)
            => Create(operationCode, accountId, cashierSessionId, (long)0, (long)0, (Currency)0, (Currency)0, (long)0, (long)0, string.Empty);

        /// <summary>
        /// An operation of one amount in a cashier session (as the credit line operations): no MB account,
        /// no promotion, no non-redeemable part, operation data, reason or comment.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, Currency Amount)
            => Create(operationCode, accountId, cashierSessionId, (long)0, (long)0, Amount, (Currency)0, (long)0, (long)0, string.Empty);

        /// <summary>
        /// An operation with its redeemable and non-redeemable amounts in a cashier session (as the TITO ticket
        /// validation and the auto print promotion): no operation data, reason or comment.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, long promotionId, Currency amount, Currency nonRedeemable)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, promotionId, amount, nonRedeemable, (long)0, (long)0, string.Empty);

        /// <summary>
        /// An operation with its amount in a cashier session and no non-redeemable part (the Mexico route
        /// collection/refill operations).
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, long promotionId, Currency amount)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, promotionId, amount, (Currency)0);

        /// <summary>
        /// Apart from the full overload, this is the only route that takes a hand-pay comment.
        /// Won-lock and nonRedeemable2 are zero, isChipsSaleRegister is false, there are no
        /// external validation parameters and the holder name is empty.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, long promotionId, Currency amount, Currency nonRedeemable, long operationData, long accountOperationReasonId, string accountOperationComment, string accountOperationCommentHandPay)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, 0, 0, operationData, false, accountOperationReasonId, accountOperationComment, accountOperationCommentHandPay, null, null, string.Empty);

        /// <summary>
        /// Amount-first order; forwards with nonRedeemable2 zero, no hand-pay comment and an empty
        /// holder name. An 11-argument call that also fits the overload taking optional external
        /// validation parameters resolves here, because C# prefers the candidate that needs no
        /// optional defaults.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, Currency amount, long promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, long operationData, long accountOperationReasonId, string accountOperationComment)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, nonRedeemableWonLock, 0, operationData, false, accountOperationReasonId, accountOperationComment, string.Empty, null, null, string.Empty);

        /// <summary>
        /// As the previous overload, but records the given userId instead of the full overload's
        /// default of 0.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, Currency amount, long promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, long operationData, long accountOperationReasonId, string accountOperationComment, long userId)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, nonRedeemableWonLock, 0, operationData, false, accountOperationReasonId, accountOperationComment, string.Empty, null, null, string.Empty, userId);

        /// <summary>
        /// Reached when at least one external validation parameter is passed, since a plain
        /// 11-argument call goes to the overload without them. Omitted parameters stay null on the
        /// request.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, Currency amount,
            long promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, long operationData, long accountOperationReasonId,
            string accountOperationComment, ExternalValidationInputParameters expedInputParams = null, ExternalValidationOutputParameters expedOutputParams = null)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, nonRedeemableWonLock, 0, operationData, false, accountOperationReasonId, accountOperationComment, string.Empty, expedInputParams, expedOutputParams, string.Empty);

        /// <summary>
        /// Adds nonRedeemable2 and a terminal id; the int? terminal id widens to the full
        /// overload's long?. Unlike the other forwarders, it passes null rather than an empty
        /// string as holderName. A 12-argument call without TerminalId resolves to the next
        /// overload instead.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, Currency amount,
            long promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Currency nonRedeemable2, long operationData, long accountOperationReasonId,
            string accountOperationComment, int? TerminalId = default(int?))
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, nonRedeemableWonLock, nonRedeemable2, operationData, false, accountOperationReasonId, accountOperationComment, string.Empty, null, null, null, 0, CurrencyExchangeType.CURRENCY, null, CurrencyExchangeSubType.NONE, TerminalId);

        /// <summary>
        /// Same fields as above minus the terminal id, relying on the full overload's defaults:
        /// empty holder name, userId 0, type CURRENCY, subType NONE, no bank document number and no
        /// terminal.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, Currency amount,
            long promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Currency nonRedeemable2, long operationData, long accountOperationReasonId,
            string accountOperationComment)
            => Create(operationCode, accountId, cashierSessionId, mbaccountId, amount, promotionId, nonRedeemable, nonRedeemableWonLock, nonRedeemable2, operationData, false, accountOperationReasonId, accountOperationComment, string.Empty, null, null);

        /// <summary>
        /// Every other overload ends here. Copies each argument into its DTO property and adds the
        /// two session DTOs held by this factory. It makes no checks, so negative amounts or a zero
        /// account id pass through as given.
        /// </summary>
        public InsertOperationRequestDto Create(OperationCode operationCode, long accountId, long cashierSessionId, long mbaccountId, Currency amount,
            long promotionId, Currency nonRedeemable, Currency nonRedeemableWonLock, Currency nonRedeemable2, long operationData, bool isChipsSaleRegister,
            long accountOperationReasonId, string accountOperationComment, string accountOperationCommentHandPay, ExternalValidationInputParameters expedInputParams = null, ExternalValidationOutputParameters expedOutputParams = null, string holderName = "",
            long userId = 0, CurrencyExchangeType type = CurrencyExchangeType.CURRENCY, string bankDocumentNumber = null, CurrencyExchangeSubType subType = CurrencyExchangeSubType.NONE, long? TerminalId = null)
            => new InsertOperationRequestDto
            {
                AccountId = accountId,
                AccountOperationComment = accountOperationComment,
                AccountOperationCommentHandPay = accountOperationCommentHandPay,
                AccountOperationReasonId = accountOperationReasonId,
                Amount = amount,
                BankDocumentNumber = bankDocumentNumber,
                CashierSessionId = cashierSessionId,
                CashierSessionInfo = _cashierSessionInfo,
                GetCashierSessionById = _getCashierSessionById,
                HolderName = holderName,
                IsChipsSaleRegister = isChipsSaleRegister,
                MbAccountId = mbaccountId,
                NonRedeemable = nonRedeemable,
                NonRedeemable2 = nonRedeemable2,
                NonRedeemableWonLock = nonRedeemableWonLock,
                OperationCode = operationCode,
                OperationData = operationData,
                PromotionId = promotionId,
                SubType = subType,
                TerminalId = TerminalId,
                Type = type,
                UserId = userId,
                ExpedInputParams = expedInputParams,
                ExpedOutputParams = expedOutputParams
            };
    }
}
