// CreatePaymentWithPointsRequestDto: a payment with points to make, with the voucher writer to use.
using System;
using System.Data;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Describes a points payment: its account, amount, product and card data, the cashier sessions,
  /// the movements to write and the voucher writer.
  /// </summary>
  public class CreatePaymentWithPointsRequestDto
  {
    public Int64 AccountId { get; set; }
    public Decimal Amount { get; set; }
    public String ProductName { get; set; }
    public String TrackData { get; set; }
    public Bralavia.Accounts.Application.BusinessLayer.Dtos.CardDataDto CardData { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput1 { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput2GetById { get; set; }
    public CreateMovementsRequestDto CreateMovementsRequest { get; set; }
    /// <summary>
    /// The voucher argument carries OperationId, AccountId, Amount, ProductName and TrackData; the
    /// last four match fields here, while OperationId is not on this request.
    /// </summary>
    public System.Func<CreatePaymentVoucherRequestDto, IDbTransaction, Boolean> CreatePaymentVoucher { get; set; }
  } // CreatePaymentWithPointsRequestDto
}
