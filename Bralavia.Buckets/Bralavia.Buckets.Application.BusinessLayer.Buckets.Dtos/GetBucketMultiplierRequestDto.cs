// GetBucketMultiplierRequestDto: the bucket, level and terminal whose points multiplier is asked for.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class GetBucketMultiplierRequestDto
  {
    public BucketId BucketId { get; set; }
    public Int32 LevelId { get; set; }
    public Int32 TerminalId { get; set; }
  } // GetBucketMultiplierRequestDto
}
