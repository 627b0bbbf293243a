// ICustomerAccountsBusinessLogic: the work on the accounts of a customer.
namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Interfaces
{
  public interface ICustomerAccountsBusinessLogic
  {
  } // ICustomerAccountsBusinessLogic
}
