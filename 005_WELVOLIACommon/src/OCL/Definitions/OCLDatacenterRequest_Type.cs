/*
 * Datacenter request kinds; members with the same name in OCLSiteRequest_Type have different
 * numbers, for example ACCOUNT_LOCK is 3 here and 4 there.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public enum OCLDatacenterRequest_Type
  {
    UNKNOWN = 0,
    ACCOUNT_UPDATE_PIN = 1,
    ACCOUNT_UPDATE_PERSONAL_DATA = 2,
    ACCOUNT_LOCK = 3,
    ACCOUNT_RECHARGE = 4,
    ACCOUNT_WITHDRAWAL = 5,
  }
}
