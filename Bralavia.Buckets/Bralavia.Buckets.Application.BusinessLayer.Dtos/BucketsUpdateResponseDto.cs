// BucketsUpdateResponseDto: the result of a batch of bucket updates.
using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class BucketsUpdateResponseDto
  {
    public Boolean Status { get; set; }
    public String LogMessage { get; set; }
  } // BucketsUpdateResponseDto
}
