// WonBucketDictRequestDto: the buckets won so far in a play session, by bucket.
using System.Collections.Generic;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class WonBucketDictRequestDto
  {
    public Dictionary<BucketId, WonBucketDto> Dict { get; set; }
  } // WonBucketDictRequestDto
}
