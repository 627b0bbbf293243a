// WonBucketDto: one bucket won in a play session.
using System;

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
