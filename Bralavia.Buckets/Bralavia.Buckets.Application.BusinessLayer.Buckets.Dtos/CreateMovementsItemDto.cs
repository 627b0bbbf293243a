// CreateMovementsItemDto: one customer bucket changed by a batch: the account, the bucket, its value before and the value added, with the play session and terminal it was won in.
using System;
using Bralavia.Constants.Legacy.Buckets;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class CreateMovementsItemDto
  {
    public Int64 AccountId { get; set; }
    public BucketId BucketId { get; set; }
    public Decimal InitialBalance { get; set; }
    public Decimal AddAmount { get; set; }
    public Decimal FinalBalance { get; set; }
    public Int64 PlaySessionId { get; set; }
    public Int64 TerminalId { get; set; }
    public String TerminalName { get; set; }
  } // CreateMovementsItemDto
}
