// BucketItemDto: one bucket value won in a play session, to add to the customer's bucket.
using System;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BucketItemDto
  {
    public Int64 AccountId { get; set; }
    public BucketId BucketId { get; set; }
    public Decimal WonValue { get; set; }
    public Int64 PpsSessionId { get; set; }
    public Int64 PpsTerminalId { get; set; }
    public String TerminalName { get; set; }
    public Decimal InitialBalance { get; set; }
  } // BucketItemDto
}
