/*
 * Two ACP user kinds; CASHIER is 0, the default value.
 */
namespace WELVOLIA.Common
{
  public enum ACP_USER_TYPE
  {
    CASHIER = 0,
    MOBILE_BANK = 1
  }
}
