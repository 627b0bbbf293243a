// PlaySessionCloseParameters: what closing a play session writes to PLAY_SESSIONS and the account.
using System;
using System.Text;

namespace WELVOLIA.Common.MultiPromos
{
  /// <summary>
  /// There is no constructor, so every field starts at zero, false or null. The AccountBalance
  /// fields Played, Won and BalanceFromGMToAdd must be assigned before their parts are read.
  /// </summary>
  public class PlaySessionCloseParameters
  {
    public Int64 AccountId;
    public AccountBalance BalanceFromGMToAdd;
    public Boolean BalanceMismatch;
    public String CashierName;
    public String CloseSessionComment;
    public Decimal CurrentPlaySessionInitialBalance;
    /// <summary>
    /// This starts null, unlike EndSessionOutput.ErrorMsg, which its constructor creates; appending
    /// before a StringBuilder is assigned throws.
    /// </summary>
    public StringBuilder ErrorMsg;
    public Decimal FunCredit;
    public Decimal HandpaysCancelledCreditsAmount;
    public Boolean IsMico2;
    public Boolean IsTITO;
    public MovementType MovementType;
    public Int64 NumPlayed;
    public Int64 NumWon;
    public Int64 PlaySessionId;
    public AccountBalance Played;
    public Int32 TerminalId;
    public String TerminalName;
    public TITOSessionMeters TitoSessionMeters;
    public Int64 VirtualAccountId;
    public AccountBalance Won;
  } // PlaySessionCloseParameters
}
