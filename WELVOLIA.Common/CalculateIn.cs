/*
 * Input bundle pairing one play session with a list of buckets.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class CalculateIn
  {
    public IList<BucketGamingDay> Buckets{ get; set; }

    public PlaySessionBucket Session { get; set; }
  }
}
