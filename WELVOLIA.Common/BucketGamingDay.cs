/*
 * Bucket record holding an ID, an integer FactorK and a list of gaming-day levels.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class BucketGamingDay
  {
    public Bralavia.Constants.Legacy.Buckets.BucketId ID { get; set; }

    public int FactorK { get; set; }

    public IList<BucketGamingDayLevel> Levels { get; set; }
  }
}
