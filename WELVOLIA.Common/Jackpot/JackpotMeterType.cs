/*
 * Jackpot meter kinds. None is zero, which is the enum's default.
 */
namespace WELVOLIA.Common.Jackpot
{
  public enum JackpotMeterType
  {
    None = 0,
    ByWorkingDay = 1,
  }
}
