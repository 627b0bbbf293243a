// ICustomersController: gives the business logic of the customers (account holders).
using Bralavia.Customers.Application.BusinessLayer.Customers.Interfaces;

namespace Bralavia.Customers.Application.Controllers.Interfaces
{
  public interface ICustomersController
  {
    ICustomersBusinessLogic CustomersBusinessLogic { get; }
  } // ICustomersController
}
