/*
 * ResultGetMarker lists outcomes of getting a marker, with OK as 0; StatusDefinition lists a
 * credit line's states, None through Expired, numbered 0 to 5.
 */
namespace WELVOLIA.Common.CreditLines
{
  public enum ResultGetMarker
  {
    OK = 0,
    NOT_APPROVED = 1,
    NOT_SUFICIENT_AMOUNT_AVAIBLE = 2,
    NEED_MORE_PERMISSIONS = 3,
    KO = 4
  }
}

namespace WELVOLIA.Common.CreditLines
{
  public enum StatusDefinition
  {
    None = 0,
    PendingApproval = 1,
    Approved = 2,
    NotApproved = 3,
    Suspended = 4,
    Expired = 5,
    All = 99 // Only for database queries
  }
}
