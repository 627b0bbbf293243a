// CreateCashierMovementsRequestDto: the cashier movement to create for a bucket change, with the writer to use.
using System;
using System.Data;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class CreateCashierMovementsRequestDto
  {
    public CASHIER_MOVEMENT CashierMovement { get; set; }
    public Int64 OperationId { get; set; }
    public Int64 AccountId { get; set; }
    public Decimal Amount { get; set; }
    public String TrackData { get; set; }
    public String Reason { get; set; }
    public System.Func<CreateCashierMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, Boolean> CreateCashierMovements { get; set; }
  } // CreateCashierMovementsRequestDto
}
