/*
 * Service contract for gaming-day bucket levels: it validates them, converts them to and from XML,
 * and processes them up to a given date.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public interface IBucketGamingDayService
  {
    BucketValidateResult Validate(IList<BucketGamingDayLevel> levels);
    List<BucketGamingDayLevel> GetBucketGamingDayLevels(String xml);
    String GetXML(List<BucketGamingDayLevel> gamingDayLevels);
    void Process(DateTime toDate);
  }
}
