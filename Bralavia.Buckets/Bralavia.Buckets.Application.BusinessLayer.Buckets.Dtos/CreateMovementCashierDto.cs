// CreateMovementCashierDto: the cashier movement a bucket change creates.
using System;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Holds one cashier movement row for a CreateMovementCashier delegate, which takes it with an
  /// IDbTransaction and returns a Boolean.
  /// </summary>
  public class CreateMovementCashierDto
  {
    public Int64 OperationId { get; set; }
    public CASHIER_MOVEMENT MovementType { get; set; }
    public Decimal Amount { get; set; }
    public Int64 AccountId { get; set; }
    /// <summary>
    /// The card's track data, carried as text.
    /// </summary>
    public String CardTrackData { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
  } // CreateMovementCashierDto
}
