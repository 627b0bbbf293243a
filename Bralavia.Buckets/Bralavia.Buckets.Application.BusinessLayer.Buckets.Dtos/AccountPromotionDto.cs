// AccountPromotionDto: an account promotion read for a bucket.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class AccountPromotionDto
  {
    public Int64 Id { get; set; }
  } // AccountPromotionDto
}
