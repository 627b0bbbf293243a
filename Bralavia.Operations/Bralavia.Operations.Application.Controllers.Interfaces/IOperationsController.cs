using Bralavia.Operations.Application.BusinessLayer.Operations.Interfaces;

namespace Bralavia.Operations.Application.Controllers.Interfaces
{
  // Entry point to the account operations.
  public interface IOperationsController
  {
    IOperationsBusinessLogic OperationsBusinessLogic { get; }
  } // IOperationsController
}
