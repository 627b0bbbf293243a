/*
 * Creates a BucketGamingDayLevel from its percentage and range bounds, copying the three values
 * unchanged.
 */
namespace WELVOLIA.Common
{
  public class BucketGamingDayLevelFactory
  {
    public static BucketGamingDayLevel Create(decimal percentage, decimal fromRange, decimal toRange)
    {
      return new BucketGamingDayLevel
      {
        Percentage = percentage,
        FromRange = fromRange,
        ToRange = toRange
      };
    }
  }
}
