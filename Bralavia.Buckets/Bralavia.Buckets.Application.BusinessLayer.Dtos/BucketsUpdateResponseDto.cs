// BucketsUpdateResponseDto: the result of a batch of bucket updates.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class BucketsUpdateResponseDto
  {
    public Boolean Status { get; set; }
    public String LogMessage { get; set; }
  } // BucketsUpdateResponseDto
}
