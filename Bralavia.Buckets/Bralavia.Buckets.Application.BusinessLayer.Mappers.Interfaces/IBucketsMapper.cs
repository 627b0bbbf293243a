// IBucketsMapper: maps the bucket values a batch added to the movements they create.
using System.Collections.Generic;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces
{
  public interface IBucketsMapper
  {
    IList<CreateMovementsItemDto> Map(IList<BucketItemDto> Items);
  } // IBucketsMapper
}
