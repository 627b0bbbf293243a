// UpdateCustomerBucketRequestDto: a change of one customer bucket (CUSTOMER_BUCKET) to apply.
using System;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class UpdateCustomerBucketRequestDto
  {
    public Int64 AccountId { get; set; }
    public BucketId BucketId { get; set; }
    public BucketOperation Operation { get; set; }
    public Decimal Value { get; set; }
    /// <summary>
    /// Nullable starting value; both update methods of the buckets business logic pass it unchanged
    /// to BucketsUpdate.UpdateCustomerBucket, together with Value, Operation and the two flags
    /// below.
    /// </summary>
    public Decimal? InitialValue { get; set; }
    public Int32 GamingDay { get; set; }
    public Boolean ParamBuckets { get; set; }
    public Boolean UpdateCustomerBucketAmount { get; set; }
    public Boolean UpdateCustomerBucketByGamingDay { get; set; }
  } // UpdateCustomerBucketRequestDto
}
