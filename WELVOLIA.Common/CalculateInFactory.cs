/*
 * Wraps a play session and a bucket list into a CalculateIn, storing both references as given.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class CalculateInFactory
  {

    public static CalculateIn Create(PlaySessionBucket session, IList<BucketGamingDay> buckets)
    {
      return new CalculateIn()
      {
        Session = session,
        Buckets = buckets
      };
    }
  }
}
