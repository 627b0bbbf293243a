// Status of a cage movement (CGM_STATUS); Sent is the 0 the pending-movement SQL reads. The names the code gives one status
// share its number: Cage_gui writes CANCELED where Cage.cs writes and reads Canceled; NEW_COLLECTION_GUI reads
// OK_WITH_*_IMBALANCE, which the older SofCountData writes as Ok*Imbalance and Cage_gui as ClosedWith(Denomination)Differences.
namespace Bralavia.Constants.Legacy.Cages
{
  public enum CageStatus
  {
    Sent = 0,
    CANCELED = 1,
    Canceled = CANCELED,
    CashierDifferences = 3,
    CashierOK = 4,
    ClosedWithDenominationDifferences = OK_WITH_DENOMINATION_IMBALANCE,
    ClosedWithDifferences = OK_WITH_AMOUNT_IMBALANCE,
    FinishedOpenCloseCage = 7,
    OK = 8,
    OK_WITH_AMOUNT_IMBALANCE = 9,
    OK_WITH_DENOMINATION_IMBALANCE = 10,
    OkAmountImbalance = OK_WITH_AMOUNT_IMBALANCE,
    OkDenominationImbalance = OK_WITH_DENOMINATION_IMBALANCE,
    Pending = 13,
    UnDone = 14
  } // CageStatus
}
