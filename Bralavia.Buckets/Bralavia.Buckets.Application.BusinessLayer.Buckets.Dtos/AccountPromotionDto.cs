// AccountPromotionDto: an account promotion read for a bucket.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class AccountPromotionDto
  {
    public Int64 Id { get; set; }
  } // AccountPromotionDto
}
