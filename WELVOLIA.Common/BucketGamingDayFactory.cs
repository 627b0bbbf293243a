/*
 * Maps one bucket DataRow to a BucketGamingDay, unboxing BU_BUCKET_ID as long and narrowing it to
 * int before the BucketId cast, and turning the BU_K_FACTOR flag into 1 or 0.
 */
using System.Collections.Generic;
using System.Data;

using Bralavia.Constants.Legacy;

using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common
{
  public class BucketGamingDayFactory
  {
    internal static BucketGamingDay Create(DataRow item)
    {
      BucketGamingDay bucket = new BucketGamingDay();

      long bucketId = (long)item["BU_BUCKET_ID"];

      bucket.ID = (Bralavia.Constants.Legacy.Buckets.BucketId)(int)bucketId;
      bucket.FactorK = (bool)item["BU_K_FACTOR"] ? 1 : 0;
      // Levels stays an empty list, not null, when BU_GAMING_DAY_LEVELS holds an empty string.
      bucket.Levels = new List<BucketGamingDayLevel>();

      if (!string.IsNullOrEmpty((string)item["BU_GAMING_DAY_LEVELS"]))
      {
        bucket.Levels = XmlSerializationHelper.Deserialize<List<BucketGamingDayLevel>>((string)item["BU_GAMING_DAY_LEVELS"]);
      }

      return bucket;
    }
  }
}
