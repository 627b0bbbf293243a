/*
 * Multi-site request kinds; ELP01 is the only named type besides unknown.
 */
namespace WELVOLIA.Common
{
  public enum WWP_MultiSiteRequestType
  {
    MULTISITE_REQUEST_TYPE_UNKNOWN = 0,
    MULTISITE_REQUEST_TYPE_ELP01 = 1,
  }
}
