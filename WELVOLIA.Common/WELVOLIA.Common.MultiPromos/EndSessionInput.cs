// EndSessionInput: what a terminal sends to end (or update) a play session.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  /// <summary>
  /// The four AccountBalance fields stay null until they are set. When compared with ==, an
  /// AccountBalance matches on Redeemable, PromoRedeemable and PromoNotRedeemable only, so two
  /// values that differ only in Reserved or bucket credits still count as equal.
  /// </summary>
  public class EndSessionInput
  {
    public Int64 AccountId;
    public Decimal BalanceFromGM;
    public AccountBalance BalanceToAccount;
    public String CashierName;
    public String CloseSessionComment;
    public Decimal CurrenPlaySessionInitialBalance;
    public AccountBalance DeltaBalanceFoundInSession;
    public Boolean FinalBalanceSelectedByUserAfterMismatch;
    public AccountBalance FoundInEgm;
    public Boolean HasMeters;
    public Boolean IsMico2;
    public Boolean IsTITO;
    public PlayedWonMeters Meters;
    public MovementType MovementType;
    public Int64 PlaySessionId;
    public AccountBalance RemainingInEgm;
    public TITOSessionMeters TitoSessionMeters;
    public Int64 TransactionId;
    public Int64 VirtualAccountId;
  } // EndSessionInput
}
