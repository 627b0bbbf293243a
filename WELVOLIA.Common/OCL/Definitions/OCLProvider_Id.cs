/*
 * Provider identifiers; UNKNOWN is zero, so an unset value reads as UNKNOWN.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
    public enum OCLProvider_Id
    {
        UNKNOWN                = 0,
        C2GO                   = 1,
    }
}
