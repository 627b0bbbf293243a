// BucketsMapper: maps bucket data read from the database to its DTOs.
using Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces;

namespace Bralavia.Buckets.Application.BusinessLayer.Mappers
{
  public class BucketsMapper : IBucketsMapper
  {
  } // BucketsMapper
}
