// UpdateCustomerBucketResponseDto: the result of changing a customer bucket.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class UpdateCustomerBucketResponseDto
  {
    public Boolean Status { get; set; }
    public Decimal OldValue { get; set; }
    public Decimal NewValue { get; set; }
  } // UpdateCustomerBucketResponseDto
}
