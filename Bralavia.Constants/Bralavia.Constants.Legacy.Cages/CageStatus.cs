// Status of a cage movement (CGM_STATUS); Sent is the 0 the pending-movement SQL reads.
namespace Bralavia.Constants.Legacy.Cages
{
  public enum CageStatus
  {
    Sent = 0,
    CANCELED = 1,
    Canceled = 2,
    CashierDifferences = 3,
    CashierOK = 4,
    ClosedWithDenominationDifferences = 5,
    ClosedWithDifferences = 6,
    FinishedOpenCloseCage = 7,
    OK = 8,
    OK_WITH_AMOUNT_IMBALANCE = 9,
    OK_WITH_DENOMINATION_IMBALANCE = 10,
    OkAmountImbalance = 11,
    OkDenominationImbalance = 12,
    Pending = 13,
    UnDone = 14
  } // CageStatus
}
