// CreateMovementCashierDto: the cashier movement a bucket change creates.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class CreateMovementCashierDto
  {
    public Int64 OperationId { get; set; }
    public CASHIER_MOVEMENT MovementType { get; set; }
    public Decimal Amount { get; set; }
    public Int64 AccountId { get; set; }
    public String CardTrackData { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
  } // CreateMovementCashierDto
}
