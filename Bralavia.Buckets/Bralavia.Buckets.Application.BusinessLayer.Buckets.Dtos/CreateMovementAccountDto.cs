// CreateMovementAccountDto: the account movement a bucket change creates.
using System;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Holds the fields of one account movement row as passed to a CreateMovementAccount delegate,
  /// which takes it with an IDbTransaction and returns a Boolean.
  /// </summary>
  public class CreateMovementAccountDto
  {
    public Int64 OperationId { get; set; }
    public Int64 AccountId { get; set; }
    public MovementType Type { get; set; }
    public Decimal InitialBalance { get; set; }
    public Decimal SubAmount { get; set; }
    public Decimal AddAmount { get; set; }
    public Decimal FinalBalance { get; set; }
    public String Details { get; set; }
    public Int64 TerminalId { get; set; }
    public String TerminalName { get; set; }
    public String Reasons { get; set; }
    public Int64 PlaySessionId { get; set; }
    /// <summary>
    /// BucketsUpdateReason and MovementTypeId are nullable, so they can be left unset.
    /// </summary>
    public Int32? BucketsUpdateReason { get; set; }
    public String DataBefore { get; set; }
    public String DataAfter { get; set; }
    public Int32? MovementTypeId { get; set; }
    /// <summary>
    /// The session rides inside the row here, while the account movement writers on other requests
    /// take it as a separate argument.
    /// </summary>
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
  } // CreateMovementAccountDto
}
