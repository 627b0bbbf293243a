// CancelPaymentWithPointsRequestDto: a payment with points to cancel, with the voucher writer to use.
using System;
using System.Data;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Mirrors CreatePaymentWithPointsRequestDto but has no TrackData and takes a cancellation
  /// voucher writer.
  /// </summary>
  public class CancelPaymentWithPointsRequestDto
  {
    public Int64 AccountId { get; set; }
    public Decimal Amount { get; set; }
    public String ProductName { get; set; }
    public Bralavia.Accounts.Application.BusinessLayer.Dtos.CardDataDto CardData { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput1 { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput2GetById { get; set; }
    /// <summary>
    /// The nested request brings its own items, movement types and writers for the account and
    /// cashier movements.
    /// </summary>
    public CreateMovementsRequestDto CreateMovementsRequest { get; set; }
    /// <summary>
    /// Its argument carries AccountId, Amount and ProductName like this request, plus an
    /// OperationId this request lacks.
    /// </summary>
    public System.Func<CreatePaymentCancellationVoucherRequestDto, IDbTransaction, Boolean> CreatePaymentCancellationVoucher { get; set; }
  } // CancelPaymentWithPointsRequestDto
}
