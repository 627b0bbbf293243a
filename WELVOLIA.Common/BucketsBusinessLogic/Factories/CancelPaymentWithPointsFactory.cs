/*
 * Assembles the request for cancelling a points payment: the account, amount and product, the
 * account's current points, cashier session snapshots, an empty movements request and a
 * voucher-writing delegate. Create takes the system cashier session for the movements request and
 * the request's own session. It then opens a short DB_TRX to capture the current cashier session
 * and that same session reloaded by id. CreatePaymentCancellationVoucher is not run here; it is
 * handed over as a delegate and, when called, must be given a SqlTransaction because it casts the
 * IDbTransaction it receives.
 */
using System.Collections.Generic;
using System.Security.Policy;
using System.Transactions;
using WELVOLIA.Common.BucketsFactory;
using WELVOLIA.Common.DataAccess.Extentions;
using Bralavia.Accounts.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Database;
using Bralavia.Domain.Services.Application.CoreFramework;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;

namespace WELVOLIA.Common.BucketsBusinessLogic.Factories
{
  public static class CancelPaymentWithPointsFactory
  {
    public static CancelPaymentWithPointsRequestDto Create(long accountId, decimal amount, string productName)
    {
      // The system cashier session, not the current one, goes into both the movements request and
      // the request's CashierSessionInfo.
      CashierSessionInfo cashierSessionInfo = Cashier.GetSystemCashierSessionInfo();

      var cashierSessionInfoInput1 = default(Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto);
      var cashierSessionInfoInput2GetById = default(Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto);
      // The transaction exists only to give GetCashierSessionById a SqlTransaction. Only the two
      // mapped snapshots leave the block.
      using (DB_TRX sqlTrx = new DB_TRX())
      {
        CashierSessionInfo sessionInfo1 = CommonCashierInformation.CashierSessionInfo();
        CashierSessionInfo sessionInfo2;
        // The current session's id is looked up again, so the request carries both the in-memory
        // session and the one read back by id.
        Cashier.GetCashierSessionById(sessionInfo1.CashierSessionId, out sessionInfo2, sqlTrx.SqlTransaction);
        cashierSessionInfoInput1 = OperationsMapper.Map(sessionInfo1);
        cashierSessionInfoInput2GetById = OperationsMapper.Map(sessionInfo2);
      }

      // The movement codes pair OperationCode.CASHIER_SALE_ANULATION with the redeem-cancellation
      // account and cashier movement types. Items starts empty and is held by reference in the
      // movements request.
      var createMovementsRequest = CreateMovementsRequestDtoFactory.Create(OperationCode.CASHIER_SALE_ANULATION
                                                                           , MovementType.CashierSaleMobilePointsRedeemCancellation
                                                                           , CASHIER_MOVEMENT.CASHIER_SALE_MOBILE_POINTS_REDEEM_CANCELLATION
                                                                           , cashierSessionInfo
                                                                           , new List<CreateMovementsItemDto>());

      // Create(accountId) binds to the one-argument overload below that returns card data; it does
      // not recurse. CreatePaymentCancellationVoucher is assigned as a method group, not called.
      return new CancelPaymentWithPointsRequestDto()
      {
        AccountId = accountId
                          , Amount = amount
                          , ProductName = productName
                          , CreatePaymentCancellationVoucher = CreatePaymentCancellationVoucher
                          , CardData = Create(accountId)
                          , CashierSessionInfo = CommonBucketsMapper.Map(cashierSessionInfo)
                          , CreateMovementsRequest = createMovementsRequest
                          , CashierSessionInfoInput1 = cashierSessionInfoInput1
                          , CashierSessionInfoInput2GetById = cashierSessionInfoInput2GetById
      };
    }

    /// <summary>
    /// The signature fits the request's delegate. dbTrx must be a SqlTransaction or the casts below
    /// throw InvalidCastException.
    /// </summary>
    public static bool CreatePaymentCancellationVoucher(CreatePaymentCancellationVoucherRequestDto createPaymentCancellationVoucherRequestDto, System.Data.IDbTransaction dbTrx)
    {
      CardData _card_data = new CardData();
      // The personal data is read without dbTrx, so the points balance is whatever is committed
      // when the delegate runs.
      CardData.DB_CardGetPersonalData(createPaymentCancellationVoucherRequestDto.AccountId, _card_data);

      // The voucher is built from the account's voucher info and current points, plus the amount
      // and product taken from the request. It is tied to OperationId inside the caller's
      // transaction.
      var voucherPaymentWithPointsCancellationRequest = new VoucherPaymentWithPointsCancellationFactory()
                  .Create(createPaymentCancellationVoucherRequestDto.OperationId
                      , PrintMode.Print
                      , _card_data.VoucherAccountInfo(true, null, false)
                      , OperationCode.CASHIER_SALE
                      , _card_data.PlayerTracking.CurrentPoints
                      , createPaymentCancellationVoucherRequestDto.Amount
                      , createPaymentCancellationVoucherRequestDto.ProductName
                      , (global::System.Data.SqlClient.SqlTransaction)dbTrx);

      VoucherPaymentWithPointsCancellation _voucher = new VoucherPaymentWithPointsCancellation(voucherPaymentWithPointsCancellationRequest, (global::System.Data.SqlClient.SqlTransaction)dbTrx);

      // On false, the write is left inside dbTrx for its owner to commit or roll back.
      if (!_voucher.Save(createPaymentCancellationVoucherRequestDto.OperationId, (global::System.Data.SqlClient.SqlTransaction)dbTrx))
      {
        return false;
      }

      return true;

    }

    /// <summary>
    /// Only CurrentPoints is copied from the loaded card data into the DTO.
    /// </summary>
    public static Bralavia.Accounts.Application.BusinessLayer.Dtos.CardDataDto Create(long accountId)
    {
      CardData _card_data = new CardData();
      CardData.DB_CardGetPersonalData(accountId, _card_data);

      return new Bralavia.Accounts.Application.BusinessLayer.Dtos.CardDataDto()
      {
        CurrentPoints = _card_data.PlayerTracking.CurrentPoints
      };
    }
  }
}
