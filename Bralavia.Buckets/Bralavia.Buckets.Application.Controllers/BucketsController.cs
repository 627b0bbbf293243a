// BucketsController: gives the buckets business logic; keeps the operations controller and factory
// it is built with, for the operations a bucket change inserts.
// (The constructor that also takes the insert operations factory waits for that type in Bralavia.Operations.)
using Bralavia.Buckets.Application.BusinessLayer.Buckets;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Operations.Application.Controllers.Interfaces;

namespace Bralavia.Buckets.Application.Controllers
{
  public class BucketsController : IBucketsController
  {
    private readonly IBucketsBusinessLogic m_buckets_business_logic;

    public IOperationsController OperationsController { get; private set; }

    public BucketsController(ILogger Logger)
      : this(Logger, null)
    {
    } // BucketsController

    public BucketsController(ILogger Logger, IOperationsController OperationsController)
    {
      m_buckets_business_logic = new BucketsBusinessLogic(Logger);
      this.OperationsController = OperationsController;
    } // BucketsController

    public IBucketsBusinessLogic BucketsBusinessLogic
    {
      get { return m_buckets_business_logic; }
    } // BucketsBusinessLogic
  } // BucketsController
}
