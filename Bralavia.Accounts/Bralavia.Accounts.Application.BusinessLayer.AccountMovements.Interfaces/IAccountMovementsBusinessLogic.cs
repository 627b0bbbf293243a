// IAccountMovementsBusinessLogic: the work on the account movements (ACCOUNT_MOVEMENTS).
namespace Bralavia.Accounts.Application.BusinessLayer.AccountMovements.Interfaces
{
  public interface IAccountMovementsBusinessLogic
  {
  } // IAccountMovementsBusinessLogic
}
