/*
 * Groups a bucket identifier, its K factor and its ordered gaming-day levels.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class BucketGamingDay
  {
    public Buckets.BucketId ID { get; set; }
    
    public int FactorK { get; set; }

    public IList<BucketGamingDayLevel> Levels { get; set; }
  }
}
