// IAccountsController: gives the business logic of the accounts (ACCOUNTS).
using Bralavia.Accounts.Application.BusinessLayer.Accounts.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface IAccountsController
  {
    IAccountsBusinessLogic AccountsBusinessLogic { get; }
  } // IAccountsController
}
