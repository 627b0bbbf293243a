// CustomerAccountsController: gives the business logic of the accounts of a customer.
using Bralavia.Logger;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Interfaces;
using Bralavia.Customers.Application.Controllers.Interfaces;

namespace Bralavia.Customers.Application.Controllers
{
  /// <summary>
  /// Each controller holds exactly one business-logic object, created in the constructor and handed
  /// out unchanged, so all callers of one controller share its state.
  /// </summary>
  public class CustomerAccountsController : ICustomerAccountsController
  {
    private readonly ICustomerAccountsBusinessLogic m_business_logic;

    /// <summary>
    /// The logger goes straight to the new CustomerAccountsBusinessLogic; the controller keeps no
    /// other reference to it.
    /// </summary>
    public CustomerAccountsController(ILogger Logger)
    {
      m_business_logic = new CustomerAccountsBusinessLogic(Logger);
    } // CustomerAccountsController

    public ICustomerAccountsBusinessLogic CustomerAccountsBusinessLogic
    {
      // Returns the same instance on every call.
      get { return m_business_logic; }
    } // CustomerAccountsBusinessLogic
  } // CustomerAccountsController
}
