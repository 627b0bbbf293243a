// BatchUpdateBucketsRequestDto: the bucket values of a gaming day to add together.
using System;
using System.Collections.Generic;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BatchUpdateBucketsRequestDto
  {
    public IList<BucketItemDto> Items { get; set; }
    public Bralavia.Constants.Legacy.Buckets.BucketCalculationType CalculationType { get; set; }
    public DateTime TodayOpening { get; set; }
  } // BatchUpdateBucketsRequestDto
}
