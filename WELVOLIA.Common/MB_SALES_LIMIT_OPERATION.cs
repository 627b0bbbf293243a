/*
 * Sales limit operations numbered 0 to 3, EXTEND_LIMIT being the default 0.
 */
namespace WELVOLIA.Common
{
  public enum MB_SALES_LIMIT_OPERATION
  {
    EXTEND_LIMIT = 0,
    CHANGE_LIMIT = 1,
    DEPOSIT = 2,
    CLOSE_SESSION = 3,
  }     
}
