// BucketsByAccountDto: one bucket that applies to an account (by its level), with its factors (BU_BUCKET_ID, BUL_A_FACTOR, BUL_B_FACTOR, BU_K_FACTOR, VALUE).
using System;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BucketsByAccountDto
  {
    public BucketId BucketId { get; set; }
    public Decimal AFactor { get; set; }
    public Decimal BFactor { get; set; }
    public Decimal KFactor { get; set; }
    public Decimal Value { get; set; }
  } // BucketsByAccountDto
}
