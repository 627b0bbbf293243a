/*
 * Two calculation bases numbered from 1; zero, the default value, has no member.
 */
namespace WELVOLIA.Common
{
  public enum BucketCalculationType
  {
    PlaySession = 1,
    GamingDay = 2
  }
}
