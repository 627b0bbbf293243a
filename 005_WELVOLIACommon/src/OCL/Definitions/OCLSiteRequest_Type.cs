/*
 * Site request kinds; the numbering differs from OCLDatacenterRequest_Type, so values cannot be
 * cast between the two.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public enum OCLSiteRequest_Type
  {
    UNKNOWN = 0,
    ACCOUNT_ACTIVATION = 1,
    ACCOUNT_UPDATE_PIN = 2,
    ACCOUNT_UPDATE_PERSONAL_DATA = 3,
    ACCOUNT_LOCK = 4,
    GET_PROVIDERS_BY_ACCOUNT = 5,
  }
}
