// AccountMovementsController: gives the business logic of the account movements (ACCOUNT_MOVEMENTS).
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.AccountMovements;
using Bralavia.Accounts.Application.BusinessLayer.AccountMovements.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  /// <summary>
  /// Owns one AccountMovementsBusinessLogic for its whole lifetime and hands it out through the
  /// interface property.
  /// </summary>
  public class AccountMovementsController : IAccountMovementsController
  {
    private readonly IAccountMovementsBusinessLogic m_business_logic;

    public AccountMovementsController(ILogger Logger)
    {
      // Builds the business logic itself from the logger instead of receiving it, so each
      // controller has its own instance.
      m_business_logic = new AccountMovementsBusinessLogic(Logger);
    } // AccountMovementsController

    public IAccountMovementsBusinessLogic AccountMovementsBusinessLogic
    {
      // Returns that one instance on every read.
      get { return m_business_logic; }
    } // AccountMovementsBusinessLogic
  } // AccountMovementsController
}
