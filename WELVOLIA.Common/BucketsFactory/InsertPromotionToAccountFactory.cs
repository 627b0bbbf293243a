/*
 * Prepares a promotion-to-account request by attaching the callbacks and cashier sessions that
 * crediting a promotion needs, and provides those callbacks. Create captures the current and by-id
 * cashier sessions, picks a user type from the terminal type and stores the matching system
 * session's id on the request. The callbacks read promotion data and credit a promotion through
 * Accounts.DB_AddPromotion, writing account and cashier movements under the SYS_SYSTEM system
 * session and the request's terminal. InsertOperation records a GIFT_REQUEST operation.
 */
using System.Data;
using System.Data.SqlClient;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.CoreFramework;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Domain.Services.Application.CoreFramework;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.Controllers;
using Bralavia.Operations.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common.BucketsFactory
{
    public static class InsertPromotionToAccountFactory
    {
        /// <summary>
        /// Mutates and returns the same request object. For a terminal type other than ALESIS or
        /// PROMOBOX it returns null, but the callbacks and session inputs assigned before the
        /// switch stay set on the request.
        /// </summary>
        public static InsertPromotionToAccountRequestDto Create(
            InsertPromotionToAccountRequestDto request,
            SqlTransaction transaction)
        {
            CashierSessionInfo cashierSessionInfo = CommonCashierInformation.CashierSessionInfo();
            // cashierSessionInfo2 receives the session read by id on the caller's transaction and
            // is mapped as the second session input.
            Cashier.GetCashierSessionById(cashierSessionInfo.CashierSessionId, out CashierSessionInfo cashierSessionInfo2, transaction);

            request.GetUserTypePromobox = GetUserTypePromobox;
            request.IsNoteAcceptorEnabled = IsNoteAcceptorEnabled;
            request.ReadPromotionData = ReadPromotionData;
            request.AddPromotion = AddPromotion;
            request.CashierSessionInfoInput1 = OperationsMapper.Map(cashierSessionInfo);
            request.CashierSessionInfoInput2GetById = OperationsMapper.Map(cashierSessionInfo2);
            
            GU_USER_TYPE guUserType = GU_USER_TYPE.USER;
            switch (request.TerminalType)
            {
                // ALESIS uses the acceptor user type when a note acceptor is enabled and the
                // system type otherwise. PROMOBOX takes whatever Misc.GetUserTypePromobox returns.
                case TerminalTypes.ALESIS:
                    guUserType = WELVOLIA.CommonA.Misc.IsNoteAcceptorEnabled() ? GU_USER_TYPE.SYS_ACCEPTOR : GU_USER_TYPE.SYS_SYSTEM;
                    break;
                case TerminalTypes.PROMOBOX:
                    guUserType = WELVOLIA.CommonA.Misc.GetUserTypePromobox();
                    break;
                default:
                    return null;
            }
            CashierSessionInfo currentCashierSessionInfo;
            // The system session for that user type is read on the caller's transaction with the
            // request's terminal name. Only its id is copied into the request's CashierSession.
            currentCashierSessionInfo = Cashier.GetSystemCashierSessionInfo(guUserType, transaction, request.TerminalName);
            request.CashierSession = new CashierSessionInfoDto
            {
                CashierSessionId = currentCashierSessionInfo.CashierSessionId
            };
            return request;
        }

        /// <summary>
        /// This wrapper and the next let the Misc checks be stored as request callbacks.
        /// </summary>
        private static GU_USER_TYPE GetUserTypePromobox()
        {
            return WELVOLIA.CommonA.Misc.GetUserTypePromobox();
        }

        private static bool IsNoteAcceptorEnabled()
        {
            return WELVOLIA.CommonA.Misc.IsNoteAcceptorEnabled();
        }

        /// <summary>
        /// On failure, returns Success false with DataOut left unassigned. On success, only the
        /// promotion's Id is copied into the DTO.
        /// </summary>
        private static ResponseDto<AccountPromotionDto> ReadPromotionData(PROMOTION_TYPE type, IDbTransaction transaction)
        { 
            ResponseDto<AccountPromotionDto> response = new ResponseDto<AccountPromotionDto>();
            response.Success = Promotion.ReadPromotionData((SqlTransaction)transaction, type, out AccountPromotion accountData);

            if (!response.Success)
            {
                return response;
            }

            response.DataOut = new AccountPromotionDto
            {
                Id = accountData.Id
            };

            return response;
        }
        /// <summary>
        /// Builds a GIFT_REQUEST operation for the request's account, promotion and amount under
        /// the SYS_SYSTEM system session, with zero token, balance, commission and deposit values,
        /// and inserts it on the given transaction. Returns the new operation id, or 0 when the
        /// insert fails.
        /// </summary>
        private static long InsertOperation(InsertOperationRequestDto request, IDbTransaction transaction)
        {
            long operationId;

            var cashierSessionInfo = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
            InsertOperationRequestDto requestDto = CommonOperationsFactory
               .Create(cashierSessionInfo.CashierSessionId)
               .Create(
                    code: OperationCode.GIFT_REQUEST,
                    accountId: request.AccountId,
                    cashierSessionId: cashierSessionInfo.CashierSessionId,
                    referenceId: 0,
                    tokenAmount: (Currency)0,
                    promotionId: request.PromotionId,
                    operationAmount: (Currency)request.Amount,
                    balance: (Currency)decimal.Zero,
                    commissionAmount: (Currency)decimal.Zero,
                    mbDeposit: 0,
                    mbCashableBalance: 0,
                    documentNumber: string.Empty);

            var operationsController = InsertOperationFactory.GetOperationsController(Log.GetLogger());
            var response = operationsController.OperationsBusinessLogic.InsertOperation(requestDto, transaction);
            // DataOut is read before Success is checked, and the failure branch discards it and
            // returns 0.
            operationId = response.DataOut;

            if (!response.Success)
            {
                return 0;
            }

            return operationId;
        }

        /// <summary>
        /// Copies five input fields into RechargeInputParameters and binds new account and cashier
        /// movement tables to the SYS_SYSTEM system session and the request's terminal.
        /// Accounts.DB_AddPromotion then credits the promotion and fills those tables on the
        /// transaction.
        /// </summary>
        private static ResponseDto<RechargeOutputParametersDto> AddPromotion(AddPromotionRequestDto request, IDbTransaction transaction)
        {
            RechargeInputParameters  rechargeInputParameters = new RechargeInputParameters();
            rechargeInputParameters.AccountId = request.InputParameters.AccountId;
            rechargeInputParameters.AccountLevel = request.InputParameters.AccountLevel;
            rechargeInputParameters.CardPaid = request.InputParameters.CardPaid;
            rechargeInputParameters.CardPrice = request.InputParameters.CardPrice;
            rechargeInputParameters.GenerateVouchers = request.InputParameters.GenerateVouchers;

            CashierSessionInfo cashierSessionInfo = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);

            RechargeOutputParameters rechargeOutputParameters;

            AccountMovementsTable accMov = new AccountMovementsTable(cashierSessionInfo, request.TerminalId, request.TerminalName);
            CashierMovementsTable cashMov = new CashierMovementsTable(cashierSessionInfo, request.TerminalName);
            
                var response  = Accounts.DB_AddPromotion(
                       rechargeInputParameters,
                       request.OperationId,
                       accMov,
                       cashMov,
                       request.PromotionId,
                       request.BucketCredit,
                       request.SpentUsed,
                       (SqlTransaction)transaction,
                       out rechargeOutputParameters);

               // Success mirrors DB_AddPromotion's return value. The output fields below are
               // copied one by one whether or not it succeeded, so ErrorCode and ErrorMessage
               // reach the caller on failure too.
               var result = new ResponseDto<RechargeOutputParametersDto>
               {
                    DataOut = new RechargeOutputParametersDto(),
                    Success = response
               };

            result.DataOut.ErrorCode = rechargeOutputParameters.ErrorCode;
            result.DataOut.ErrorMessage = rechargeOutputParameters.ErrorMessage;
            result.DataOut.AccountPromotionId = rechargeOutputParameters.AccountPromotionId;
            result.DataOut.CashDeskDraw = rechargeOutputParameters.CashDeskDraw;
            result.DataOut.CoverCouponAccountPromotionId = rechargeOutputParameters.CoverCouponAccountPromotionId;
            result.DataOut.CoverCouponAmount = rechargeOutputParameters.CoverCouponAmount;
            result.DataOut.FinalBalance = rechargeOutputParameters.FinalBalance;
            result.DataOut.InitialBalance = rechargeOutputParameters.InitialBalance;
            result.DataOut.OperationId = rechargeOutputParameters.OperationId;
            result.DataOut.RemainingSalesLimit = rechargeOutputParameters.RemainingSalesLimit;
            result.DataOut.SalesLimitReached = rechargeOutputParameters.SalesLimitReached;
            result.DataOut.VoucherList = rechargeOutputParameters.VoucherList;

            return result;
        }
    }
}
