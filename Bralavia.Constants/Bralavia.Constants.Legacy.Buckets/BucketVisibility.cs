// BucketVisibility: where a bucket is shown (bit flags, as in the 005 copy).
using System;

namespace Bralavia.Constants.Legacy.Buckets
{
  [Flags]
  public enum BucketVisibility
  {
    Cashier = 1,
    Promobox = 2,
    SELLEVAN = 4,
    Report_BucketsByClient = 256,
  } // BucketVisibility
}
