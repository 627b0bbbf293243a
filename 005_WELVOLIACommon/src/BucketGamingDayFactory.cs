/*
 * Builds a BucketGamingDay from a data row by converting the bucket id and the K-factor flag and
 * deserializing the XML list of levels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common
{
  public class BucketGamingDayFactory
  {
    internal static BucketGamingDay Create(DataRow item)
    {
      BucketGamingDay bucket = new BucketGamingDay();

      long bucketId = (long)item["BU_BUCKET_ID"];

      // The column holds a long, so it is narrowed to int before the enum cast.
      bucket.ID = (Buckets.BucketId)((int)bucketId);
      bucket.FactorK = (bool)item["BU_K_FACTOR"] ? 1 : 0;
      bucket.Levels = new List<BucketGamingDayLevel>();

      // Levels stays an empty list when the XML column is empty.
      if (!String.IsNullOrEmpty((String)item["BU_GAMING_DAY_LEVELS"]))
      {
        bucket.Levels = XmlSerializationHelper.Deserialize<List<BucketGamingDayLevel>>((string)item["BU_GAMING_DAY_LEVELS"]);
      }

      return bucket;
    }
  }
}
