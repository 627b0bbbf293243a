// ICustomerAccountsController: gives the business logic of the accounts of a customer.
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Interfaces;

namespace Bralavia.Customers.Application.Controllers.Interfaces
{
  public interface ICustomerAccountsController
  {
    ICustomerAccountsBusinessLogic CustomerAccountsBusinessLogic { get; }
  } // ICustomerAccountsController
}
