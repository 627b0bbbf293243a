/*
 * Card states numbered 0 to 5; None is zero and the default.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public enum OCLCardStatus
  {
    None = 0,

    Inactive = 1,
    Active = 2,
    Blocked = 3,
    Suspended = 4,
    SuspendedPayment = 5
  }
}
