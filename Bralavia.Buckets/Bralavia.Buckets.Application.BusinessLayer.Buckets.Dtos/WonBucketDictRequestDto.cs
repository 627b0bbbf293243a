// WonBucketDictRequestDto: the buckets won so far in a play session, by bucket.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class WonBucketDictRequestDto
  {
    public Dictionary<BucketId, WonBucketDto> Dict { get; set; }
  } // WonBucketDictRequestDto
}
