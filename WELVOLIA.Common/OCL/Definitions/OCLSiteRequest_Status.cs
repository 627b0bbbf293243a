/*
 * Site request lifecycle states; UNKNOWN is zero, so an unset status reads as UNKNOWN rather than
 * PENDING.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
    public enum OCLSiteRequest_Status
    {
        UNKNOWN                             = 0,
        PENDING                             = 1,
        IN_PROGRESS                         = 2,
        OK                                  = 3,
        ERROR                               = 4,
    }
}
