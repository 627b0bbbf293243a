// RechargeInputParametersDto: the account data a promotion credited from a bucket needs.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class RechargeInputParametersDto
  {
    public Int64 AccountId { get; set; }
    public Int32 AccountLevel { get; set; }
    public Boolean CardPaid { get; set; }
    public Decimal CardPrice { get; set; }
    public Boolean GenerateVouchers { get; set; }
  } // RechargeInputParametersDto
}
