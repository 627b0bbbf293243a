// InSessionParameters: the in-session deltas of an account (AC_IN_SESSION_*) while it plays on a terminal.
using System;
using System.Data;

namespace WELVOLIA.Common.MultiPromos
{
  /// <summary>
  /// This class holds public fields only. BalanceIn and the AccountBalance fields are references,
  /// so one object assigned to two holders shares every change. AccountBalance.Zero and
  /// InSessionBalanceIn.Zero avoid that because they build a new object on each call.
  /// </summary>
  public class InSessionParameters
  {
    public Int64 AccountId;
    public DataTable AccountPromotion;
    public AccountBalance Balance;
    public InSessionBalanceIn BalanceIn;
    public AccountBalance BalanceToAccount;
    public AccountBalance DeltaBalanceFoundInSession;
    public Decimal DeltaCashIn;
    public Decimal DeltaPlayed;
    public Int32 DeltaPlayedCount;
    public Decimal DeltaPlayedNr;
    public Decimal DeltaPlayedRe;
    public Decimal DeltaTicketPromoNrIn;
    public Decimal DeltaTicketPromoReIn;
    public Decimal DeltaWon;
    public Decimal DeltaWonNr;
    public Decimal DeltaWonRe;
    public Boolean IsMico2;
    public Int64 PlaySessionId;
    public AccountBalance Played;
    public Int32 PlayedCount;
    public Boolean PromosUpdated;
    public Int64 TerminalId;
    public AccountBalance Won;
  } // InSessionParameters
}
