/*
 * Numeric card states; unlike the CARD_STATUS strings, inactive and blocked are separate states
 * here.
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
