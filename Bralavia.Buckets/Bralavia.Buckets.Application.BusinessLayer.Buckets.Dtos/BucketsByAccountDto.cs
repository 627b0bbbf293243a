// BucketsByAccountDto: one bucket of an account with its value (CUSTOMER_BUCKET).
using System;
using System.Collections;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.MultiPromos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BucketsByAccountDto
  {
    public BucketId BucketId { get; set; }
    public String BucketName { get; set; }
    public Decimal Value { get; set; }
  } // BucketsByAccountDto
}
