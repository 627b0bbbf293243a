/*
 * Site request states; UNKNOWN is zero, so a new value starts out unknown.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public enum OCLSiteRequest_Status
  {
    UNKNOWN = 0,
    PENDING = 1,
    IN_PROGRESS = 2,
    OK = 3,
    ERROR = 4
  }
}
