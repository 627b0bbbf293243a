// WonBucketDictResponseDto: the buckets won in a play session, by bucket, as the buckets business logic returns them.
using System.Collections.Generic;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Dtos
{
  public class WonBucketDictResponseDto
  {
    public Dictionary<BucketId, WonBucketDto> Dict { get; set; }
  } // WonBucketDictResponseDto
}
