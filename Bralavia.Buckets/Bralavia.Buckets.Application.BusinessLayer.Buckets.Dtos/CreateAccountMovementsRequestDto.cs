// CreateAccountMovementsRequestDto: the account movements to create for bucket changes, with the writer to use.
using System;
using System.Data;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Holds one account movement's amounts and four writer delegates. Each writer takes this same
  /// type as its first argument, so the request can be handed back to whichever writer it carries.
  /// </summary>
  public class CreateAccountMovementsRequestDto
  {
    public MovementType MovementType { get; set; }
    public Int64 OperationId { get; set; }
    public Int64 AccountId { get; set; }
    /// <summary>
    /// The four balance fields are plain values; nothing here keeps FinalBalance equal to
    /// InitBalance plus AddAmount minus SubAmount.
    /// </summary>
    public Decimal InitBalance { get; set; }
    public Decimal AddAmount { get; set; }
    public Decimal SubAmount { get; set; }
    public Decimal FinalBalance { get; set; }
    public String Reason { get; set; }
    public System.Func<CreateAccountMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, Boolean> CreateAccountMovementsSessionInfo { get; set; }
    public System.Func<CreateAccountMovementsRequestDto, Int32?, IDbTransaction, Boolean> CreateAccountMovementsUpdateReason { get; set; }
    public System.Func<CreateAccountMovementsRequestDto, IDbTransaction, Boolean> CreateAccountMovementsWithoutSession { get; set; }
    /// <summary>
    /// The terminal writer adds a nullable Int32, an Int32 and a String before the transaction.
    /// </summary>
    public System.Func<CreateAccountMovementsRequestDto, Int32?, Int32, String, IDbTransaction, Boolean> CreateAccountMovementsTerminal { get; set; }
  } // CreateAccountMovementsRequestDto
}
