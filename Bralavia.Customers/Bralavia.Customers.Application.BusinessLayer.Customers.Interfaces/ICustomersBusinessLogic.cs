// ICustomersBusinessLogic: the work on the customers (account holders).
namespace Bralavia.Customers.Application.BusinessLayer.Customers.Interfaces
{
  public interface ICustomersBusinessLogic
  {
  } // ICustomersBusinessLogic
}
