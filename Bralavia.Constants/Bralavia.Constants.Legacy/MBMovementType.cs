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
    // The name the 005 SofCountData gives the cash deposit
    DepositCash = CashDeposit
  } // MBMovementType
}
