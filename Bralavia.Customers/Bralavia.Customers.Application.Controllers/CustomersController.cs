// CustomersController: gives the business logic of the customers (account holders).
using Bralavia.Logger;
using Bralavia.Customers.Application.BusinessLayer.Customers;
using Bralavia.Customers.Application.BusinessLayer.Customers.Interfaces;
using Bralavia.Customers.Application.Controllers.Interfaces;

namespace Bralavia.Customers.Application.Controllers
{
  /// <summary>
  /// Each controller creates one CustomersBusinessLogic at construction and keeps it for its
  /// lifetime.
  /// </summary>
  public class CustomersController : ICustomersController
  {
    private readonly ICustomersBusinessLogic m_business_logic;

    public CustomersController(ILogger Logger)
    {
      // The logger is passed through unchanged; the controller itself does no logging.
      m_business_logic = new CustomersBusinessLogic(Logger);
    } // CustomersController

    public ICustomersBusinessLogic CustomersBusinessLogic
    {
      // Returns the same instance on every call.
      get { return m_business_logic; }
    } // CustomersBusinessLogic
  } // CustomersController
}
