/*
 * Ranks severity from 1 to 3; no member is zero, which is the enum's default value.
 */
namespace WELVOLIA.Common
{
  public enum AlarmSeverity
  {
    Info = 1,
    Warning = 2,
    Error = 3
  }
}
