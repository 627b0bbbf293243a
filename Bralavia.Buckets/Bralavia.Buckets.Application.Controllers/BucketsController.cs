// BucketsController: gives the buckets business logic; keeps the operations controller and the insert
// operations factory it is built with, for the operations a bucket change inserts.
using Bralavia.Buckets.Application.BusinessLayer.Buckets;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Operations.Application.Controllers.Interfaces;

namespace Bralavia.Buckets.Application.Controllers
{
  public class BucketsController : IBucketsController
  {
    private readonly IBucketsBusinessLogic m_buckets_business_logic;

    public IOperationsController OperationsController { get; private set; }
    public IInsertOperationsFactory InsertOperationsFactory { get; private set; }

    public BucketsController(ILogger Logger)
      : this(Logger, null, null)
    {
    } // BucketsController

    public BucketsController(ILogger Logger, IOperationsController OperationsController, IInsertOperationsFactory InsertOperationsFactory)
    {
      m_buckets_business_logic = new BucketsBusinessLogic(Logger);
      this.OperationsController = OperationsController;
      this.InsertOperationsFactory = InsertOperationsFactory;
    } // BucketsController

    public IBucketsBusinessLogic BucketsBusinessLogic
    {
      get { return m_buckets_business_logic; }
    } // BucketsBusinessLogic
  } // BucketsController
}
