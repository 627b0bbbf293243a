/*
 * When patron preferences apply: manually, before AR or after AR.
 */
namespace WELVOLIA.Common
{
  public enum PatronPreferencesMode
  {
    MANUAL = 0x00,
    BEFORE_AR = 0x01,
    AFTER_AR = 0x02
  }

}
