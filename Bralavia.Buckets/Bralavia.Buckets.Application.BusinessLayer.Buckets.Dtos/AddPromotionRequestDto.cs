// AddPromotionRequestDto: a promotion to credit to an account from a bucket.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class AddPromotionRequestDto
  {
    public RechargeInputParametersDto InputParameters { get; set; }
    public Int64 OperationId { get; set; }
    public Int64 PromotionId { get; set; }
    public Decimal BucketCredit { get; set; }
    public Decimal SpentUsed { get; set; }
    public Int32 TerminalId { get; set; }
    public String TerminalName { get; set; }
  } // AddPromotionRequestDto
}
