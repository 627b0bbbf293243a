/*
 * LOCK is zero, so it is the default value, and UNLOCK is 1.
 */
namespace WELVOLIA.Common
{
  public enum C2GOLockAction
  {
    LOCK = 0,
    UNLOCK = 1
  }
}
