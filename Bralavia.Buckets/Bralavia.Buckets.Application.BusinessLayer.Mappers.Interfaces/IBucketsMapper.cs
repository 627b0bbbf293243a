// IBucketsMapper: maps bucket data read from the database to its DTOs.
namespace Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces
{
  public interface IBucketsMapper
  {
  } // IBucketsMapper
}
