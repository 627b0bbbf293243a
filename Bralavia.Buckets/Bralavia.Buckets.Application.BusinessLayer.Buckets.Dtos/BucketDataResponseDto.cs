// BucketDataResponseDto: a bucket as BUCKETS holds it.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BucketDataResponseDto
  {
    public Int64 Id { get; set; }
    public String Name { get; set; }
    public String ExpirationDate { get; set; }
  } // BucketDataResponseDto
}
