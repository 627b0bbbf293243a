/*
 * Bonus sources; Unknown is zero and therefore the default value.
 */
namespace WELVOLIA.Common
{
  public enum BonusSource
  {
    Unknown = 0,
    SiteJackpot = 1
  }
}
