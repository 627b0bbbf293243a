// IAccountsBusinessLogic: the work on the accounts (ACCOUNTS).
namespace Bralavia.Accounts.Application.BusinessLayer.Accounts.Interfaces
{
  public interface IAccountsBusinessLogic
  {
  } // IAccountsBusinessLogic
}
