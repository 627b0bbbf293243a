// CageSessionStatus: the status of a cage session; a soft count takes only the cage movements of an open or
// closed one (SofCountData's CGM_STATUS filter). Numbered as CASHIER_SESSION_STATUS (OPEN = 0, CLOSED = 1).
namespace WELVOLIA.Common.CollectionImport
{
  public enum CageSessionStatus
  {
    Open = 0,
    Closed = 1,
  } // CageSessionStatus
}
