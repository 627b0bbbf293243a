/*
 * Account user kinds; NONE is -1, below the ANONYMOUS default of 0.
 */
namespace WELVOLIA.Common
{
  public enum ACCOUNT_USER_TYPE
  {
    NONE      = -1,
    ANONYMOUS = 0,
    PERSONAL  = 1,
  }
}
