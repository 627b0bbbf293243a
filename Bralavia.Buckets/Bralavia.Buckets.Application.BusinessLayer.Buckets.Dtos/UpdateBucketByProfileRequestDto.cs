// UpdateBucketByProfileRequestDto: the buckets of a user profile to write.
using System;
using System.Collections.Generic;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class UpdateBucketByProfileRequestDto
  {
    public Int64 ProfileId { get; set; }
    public List<BucketProfileRequestDto> ListBucketProfile { get; set; }
  } // UpdateBucketByProfileRequestDto
}
