/*
 * Pairs one play session with a list of bucket definitions.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class CalculateIn
  {
    public IList<BucketGamingDay> Buckets { get; set; }

    public PlaySessionBucket Session { get; set; }
  }
}
