/*
 * Request priority: LOW is zero and the default, HIGH is one.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public enum OCLSiteRequest_Priority
  {
    LOW = 0,
    HIGH = 1,
  }
}
