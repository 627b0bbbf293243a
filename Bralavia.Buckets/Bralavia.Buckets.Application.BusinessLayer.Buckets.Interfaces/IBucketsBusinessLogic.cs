// IBucketsBusinessLogic: the work on customer buckets (CUSTOMER_BUCKET).
namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces
{
  public interface IBucketsBusinessLogic
  {
  } // IBucketsBusinessLogic
}
