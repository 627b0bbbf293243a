// IBucketsBusinessLogic: the work on customer buckets (CUSTOMER_BUCKET): won buckets, bucket updates
// and their movements, multipliers, promotions credited from buckets and the buckets of profiles.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces
{
  /// <summary>
  /// Most methods take a SqlTransaction, but the two profile bucket methods take an IDbTransaction.
  /// Results come in several shapes: a Boolean, a bare value, a list, a ResponseDto wrapper or a
  /// response type of their own.
  /// </summary>
  public interface IBucketsBusinessLogic
  {
    /// <summary>
    /// The only method here that takes no transaction.
    /// </summary>
    WonBucketDictResponseDto AddWonBucketToDict(WonBucketDictRequestDto Request, WonBucketDto WonBucket, BucketId BucketId);
    /// <summary>
    /// Per its response type, the items come back with the value each customer bucket had before
    /// the batch.
    /// </summary>
    ResponseDto<BatchUpdateBucketsResponseDto> BatchUpdateBuckets(BatchUpdateBucketsRequestDto Request, SqlTransaction Trx);
    Boolean CreateMovements(CreateMovementsRequestDto Request, SqlTransaction Trx);
    /// <summary>
    /// The two overloads differ only by the cashier session; the request itself also carries writer
    /// delegates for both cases.
    /// </summary>
    Boolean CreateAccountMovements(CreateAccountMovementsRequestDto Request, SqlTransaction Trx);
    Boolean CreateAccountMovements(CreateAccountMovementsRequestDto Request, CashierSessionInfoDto CashierSessionInfo, SqlTransaction Trx);
    Boolean CreateCashierMovements(CreateCashierMovementsRequestDto Request, CashierSessionInfoDto CashierSessionInfo, SqlTransaction Trx);
    Int32 GetAccountLevel(Int64 AccountId, SqlTransaction Trx);
    ResponseDto<IList<BucketDataResponseDto>> GetBucketDataList(SqlTransaction Trx);
    Decimal GetBucketMultiplier(GetBucketMultiplierRequestDto Request, SqlTransaction Trx);
    /// <summary>
    /// The read and the write of profile buckets pair up: the read returns the same
    /// BucketProfileRequestDto items the write takes in its list.
    /// </summary>
    IList<BucketProfileRequestDto> GetBucketsByProfile(Int32 ProfileId, IDbTransaction Trx);
    Boolean UpdateBucketByProfile(UpdateBucketByProfileRequestDto Request, IDbTransaction Trx);
    ResponseDto<IList<BucketsByAccountDto>> GetBucketsDataTableByAccount(Int64 AccountId, SqlTransaction Trx);
    ResponseDto<Decimal> GetTheoreticalPayout(Int32 TerminalId, SqlTransaction Trx);
    Boolean InsertPromotionToAccount(InsertPromotionToAccountRequestDto Request, SqlTransaction Trx);
    UpdateCustomerBucketResponseDto UpdateCustomerBucket(UpdateCustomerBucketRequestDto Request, SqlTransaction Trx);
    /// <summary>
    /// Shares its request type with UpdateCustomerBucket but returns a different response type.
    /// </summary>
    BucketsUpdateResponseDto UpdateCustomerBucketLoyalty(UpdateCustomerBucketRequestDto Request, SqlTransaction Trx);
  } // IBucketsBusinessLogic
}
