/*
 * Assembles the request for paying with points: the account, amount, product, track data, current
 * points, cashier session snapshots, an empty movements request and a voucher-writing delegate.
 * Create uses the system cashier session for the movements request and for the request's own
 * session. It opens a short DB_TRX only to capture the current cashier session and its reload by
 * id. It mirrors the cancellation factory, with sale codes in place of cancellation codes, the
 * TrackData field added, and CreatePaymentVoucher as the delegate.
 */
using System.Collections.Generic;
using System.Transactions;
using Bralavia.Accounts.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Database;
using Bralavia.Domain.Services.Application.CoreFramework;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.Common.BucketsFactory;
using WELVOLIA.Common.DataAccess.Extentions;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;

namespace WELVOLIA.Common.BucketsBusinessLogic.Factories
{
  public static class CreatePaymentWithPointsFactory
  {
    public static CreatePaymentWithPointsRequestDto Create(long accountId, decimal amount, string productName, string trackData)
    {
      // The system cashier session, not the current one, is the session sent with the movements
      // request.
      CashierSessionInfo cashierSessionInfo = Cashier.GetSystemCashierSessionInfo();

      var cashierSessionInfoInput1 = default(Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto);
      var cashierSessionInfoInput2GetById = default(Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto);
      // The transaction only supplies the SqlTransaction for the by-id lookup. Only the mapped
      // snapshots leave the block.
      using (DB_TRX sqlTrx = new DB_TRX())
      {
        CashierSessionInfo sessionInfo1 = CommonCashierInformation.CashierSessionInfo();
        CashierSessionInfo sessionInfo2;
        Cashier.GetCashierSessionById(sessionInfo1.CashierSessionId, out sessionInfo2, sqlTrx.SqlTransaction);
        cashierSessionInfoInput1 = OperationsMapper.Map(sessionInfo1);
        cashierSessionInfoInput2GetById = OperationsMapper.Map(sessionInfo2);
      }

      // The sale codes pair OperationCode.CASHIER_SALE with the mobile points redeem movement
      // types. The item list starts empty.
      var createMovementsRequest = CreateMovementsRequestDtoFactory.Create(OperationCode.CASHIER_SALE
                                                                           , MovementType.CashierSaleMobilePointsRedeem
                                                                           , CASHIER_MOVEMENT.CASHIER_SALE_MOBILE_POINTS_REDEEM
                                                                           , cashierSessionInfo
                                                                           , new List<CreateMovementsItemDto>());
      // CardData = Create(accountId) calls the one-argument overload, which reads the points
      // balance at the time the request is built. CreatePaymentVoucher is assigned, not run.
      return new CreatePaymentWithPointsRequestDto()
      {
        AccountId = accountId
                          , Amount = amount
                          , ProductName = productName
                          , TrackData = trackData
                          , CreatePaymentVoucher = CreatePaymentVoucher
                          , CardData = Create(accountId)
                          , CashierSessionInfo = CommonBucketsMapper.Map(cashierSessionInfo)
                          , CreateMovementsRequest = createMovementsRequest
                          , CashierSessionInfoInput1 = cashierSessionInfoInput1
                          , CashierSessionInfoInput2GetById = cashierSessionInfoInput2GetById
      };
    }

    /// <summary>
    /// Loads the account's personal data and keeps only the current points balance.
    /// </summary>
    public static CardDataDto Create(long accountId)
    {
      CardData _card_data = new CardData();
      CardData.DB_CardGetPersonalData(accountId, _card_data);

      return new CardDataDto()
      {
        CurrentPoints = _card_data.PlayerTracking.CurrentPoints
      };
    }

    /// <summary>
    /// The signature fits the request's voucher delegate. dbTrx must be a SqlTransaction because
    /// every use casts it.
    /// </summary>
    public static bool CreatePaymentVoucher(CreatePaymentVoucherRequestDto createPaymentVoucherRequestDto, System.Data.IDbTransaction dbTrx)
    {
      CardData _card_data = new CardData();
      // The data is read outside dbTrx, so the points balance reflects committed data at the
      // moment the delegate is called.
      CardData.DB_CardGetPersonalData(createPaymentVoucherRequestDto.AccountId, _card_data);

      // Compared with the cancellation voucher, this call also passes the request's track data and
      // a literal 1. The voucher is linked to OperationId.
      var voucherPaymentWithPointsRequest = new VoucherPaymentWithPointsFactory()
                  .Create(createPaymentVoucherRequestDto.OperationId
                      , PrintMode.Print
                      , _card_data.VoucherAccountInfo(true, null, false)
                      , OperationCode.CASHIER_SALE
                      , _card_data.PlayerTracking.CurrentPoints
                      , createPaymentVoucherRequestDto.Amount
                      , createPaymentVoucherRequestDto.TrackData
                      , createPaymentVoucherRequestDto.ProductName
                      , 1
                      , (global::System.Data.SqlClient.SqlTransaction)dbTrx);

      VoucherPaymentWithPoints _voucher = new VoucherPaymentWithPoints(voucherPaymentWithPointsRequest, (global::System.Data.SqlClient.SqlTransaction)dbTrx);

      // A failed save returns false and leaves dbTrx for its owner to roll back or commit.
      if (!_voucher.Save(createPaymentVoucherRequestDto.OperationId, (global::System.Data.SqlClient.SqlTransaction)dbTrx))
      {
        return false;
      }

      return true;
    }
  }
}
