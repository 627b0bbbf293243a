/*
 * Builds a BucketGamingDayLevel from a percentage and range bounds without any checks;
 * BucketGamingDayValidation applies the rules.
 */
using System;

namespace WELVOLIA.Common
{
  public class BucketGamingDayLevelFactory
  {
    public static BucketGamingDayLevel Create(Decimal percentage, Decimal fromRange, Decimal toRange)
    {
      return new BucketGamingDayLevel()
      {
        Percentage = percentage,
        FromRange = fromRange,
        ToRange = toRange
      };
    }
  }
}
