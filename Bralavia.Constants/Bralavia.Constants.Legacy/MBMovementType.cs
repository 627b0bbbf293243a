// Type of a mobile bank card movement (MBM_TYPE).
namespace Bralavia.Constants.Legacy
{
  public enum MBMovementType
  {
    CashDeposit = 0,
    CashIn = 1,
    CashInTerminal = 2,
    CashOut = 3,
    Close = 4,
    MBDeposit = 5,
    OverCash = 6,
    ShortFallCash = 7,
    // The names the 005 CashierSessionsReports and SofCountData use: the same movements as above get aliases,
    // the others are numbered in order (no number in the code)
    CashExcess = OverCash,
    CashShortFall = ShortFallCash,
    DepositCash = CashDeposit,
    CloseSession = Close,
    AutomaticChangeLimit = 8,
    CloseSessionWithCashLost = 9,
    CloseSessionWithExcess = 10,
    CreditCoverCoupon = 11,
    CreditNonRedeemable = 12,
    CreditNonRedeemable2 = 13,
    ExternalKioskDepositCash = 14,
    ManualChangeLimit = 15,
    TransferCredit = 16
  } // MBMovementType
}
