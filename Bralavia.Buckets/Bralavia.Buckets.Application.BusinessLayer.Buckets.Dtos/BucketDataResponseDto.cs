// BucketDataResponseDto: a bucket as BUCKETS holds it.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BucketDataResponseDto
  {
    public Int64 Id { get; set; }
    public String Name { get; set; }
    public String ExpirationDate { get; set; }
  } // BucketDataResponseDto
}
