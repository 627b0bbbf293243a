// AccountsController: gives the business logic of the accounts (ACCOUNTS).
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.Accounts;
using Bralavia.Accounts.Application.BusinessLayer.Accounts.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  /// <summary>
  /// Follows the same pattern as the other controllers: one AccountsBusinessLogic, created once and
  /// exposed read-only.
  /// </summary>
  public class AccountsController : IAccountsController
  {
    private readonly IAccountsBusinessLogic m_business_logic;

    public AccountsController(ILogger Logger)
    {
      // The logger goes only to the business logic; the controller keeps no reference to it.
      m_business_logic = new AccountsBusinessLogic(Logger);
    } // AccountsController

    public IAccountsBusinessLogic AccountsBusinessLogic
    {
      // Always returns the instance built in the constructor.
      get { return m_business_logic; }
    } // AccountsBusinessLogic
  } // AccountsController
}
