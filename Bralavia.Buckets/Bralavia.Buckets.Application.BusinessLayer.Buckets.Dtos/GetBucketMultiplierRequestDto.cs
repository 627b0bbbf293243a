// GetBucketMultiplierRequestDto: the bucket, level and terminal whose points multiplier is asked for.
using System;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class GetBucketMultiplierRequestDto
  {
    public BucketId BucketId { get; set; }
    public Int32 LevelId { get; set; }
    public Int32 TerminalId { get; set; }
  } // GetBucketMultiplierRequestDto
}
