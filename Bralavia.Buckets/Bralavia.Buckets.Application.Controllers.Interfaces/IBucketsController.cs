// IBucketsController: gives the buckets business logic.
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;

namespace Bralavia.Buckets.Application.Controllers.Interfaces
{
  public interface IBucketsController
  {
    IBucketsBusinessLogic BucketsBusinessLogic { get; }
  } // IBucketsController
}
