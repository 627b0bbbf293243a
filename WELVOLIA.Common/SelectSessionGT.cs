using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Specific fields for register a player in the gamin table
  /// </summary>
  public class SelectSessionGT
  {
    /// <summary>
    /// Identifies the account at the table; IdOriginalAccount is held separately, so it may refer
    /// to a different account.
    /// </summary>
    public Int64 IdAccount;
    public Int64 GTPlaySessionId;
    public Int64 IdOriginalAccount;
    public Int64 GamingTableSessionId;
    public Int32 GamingTableId;
    public Int32 SeatId;
    public Int32 CashierUserId;
    public Int32 CashierTerminalId;
    public String CashierTerminalName;
    public String AccountName;
    public DateTime EndSession;
    public MovementType MovType;
  }
}
