// BatchUpdateBucketsResponseDto: the bucket values a batch added, each with the value the customer
// bucket had before (read back by the update).
using System.Collections.Generic;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BatchUpdateBucketsResponseDto
  {
    public IList<BucketItemDto> Items { get; set; }
  } // BatchUpdateBucketsResponseDto
}
