// CreateMovementsRequestDto: the movements a list of bucket changes creates, for account and cashier, with the writers to use.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// The operation code and both movement types are set once per request; the items carry no
  /// movement type of their own.
  /// </summary>
  public class CreateMovementsRequestDto
  {
    public OperationCode OperationCode { get; set; }
    public MovementType AccountMovementType { get; set; }
    public CASHIER_MOVEMENT CashierMovementType { get; set; }
    /// <summary>
    /// Each item gives the account, bucket, balances, play session and terminal, the same values a
    /// CreateMovementAccountDto holds.
    /// </summary>
    public IList<CreateMovementsItemDto> Items { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput1 { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput2GetById { get; set; }
    /// <summary>
    /// The writers take the row types built from the items, together with a transaction.
    /// </summary>
    public System.Func<CreateMovementAccountDto, IDbTransaction, Boolean> CreateMovementAccount { get; set; }
    public System.Func<CreateMovementCashierDto, IDbTransaction, Boolean> CreateMovementCashier { get; set; }
  } // CreateMovementsRequestDto
}
