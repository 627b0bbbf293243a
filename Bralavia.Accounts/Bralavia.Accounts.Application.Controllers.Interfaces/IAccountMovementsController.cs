// IAccountMovementsController: gives the business logic of the account movements (ACCOUNT_MOVEMENTS).
using Bralavia.Accounts.Application.BusinessLayer.AccountMovements.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface IAccountMovementsController
  {
    IAccountMovementsBusinessLogic AccountMovementsBusinessLogic { get; }
  } // IAccountMovementsController
}
