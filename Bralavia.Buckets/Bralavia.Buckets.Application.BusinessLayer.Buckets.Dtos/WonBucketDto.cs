// WonBucketDto: one bucket won in a play session.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class WonBucketDto
  {
    public Int64 AccountId { get; set; }
    public Int64 PlaySessionId { get; set; }
    public Int64 TerminalId { get; set; }
    public Decimal WonValue { get; set; }
    public Boolean ValueHaveToBeAwarded { get; set; }
  } // WonBucketDto
}
