// One movement of a mobile bank card.
using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  /// <summary>
  /// One movement on a mobile card; SubAmount lowers the limit and AddAmount raises it, with
  /// InitialBalance and FinalBalance bracketing the change for consolidation.
  /// </summary>
  public class MBMovementData
  {
    public Int64 CashierId;
    public Int64 CardId;
    public MBMovementType Type;
    public Int64 CashierSessionId;
    public Currency InitialBalance;         // Used on consolidation.
    public Currency SubAmount;              // Value subtracted to the limit.
    public Currency AddAmount;              // Value added to the limit.
    public Currency FinalBalance;           // Used on consolidation.
    public string CashierName;
    public Int64 OperationId;
    //                   - Recharge and deposit with check => Ammount_02 contains Check + cash amount. 
    //                   - Refund and withdraw with check => Ammount_02 contains refunds amount. 
    public Currency Amount_01;
    public Currency Amount_02;
  } // MBMovementData
}
