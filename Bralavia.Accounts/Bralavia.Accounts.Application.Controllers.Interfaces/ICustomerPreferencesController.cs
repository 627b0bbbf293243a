// ICustomerPreferencesController: gives the business logic of the customer preferences of an account.
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface ICustomerPreferencesController
  {
    ICustomerPreferencesBusinessLogic CustomerPreferencesBusinessLogic { get; }
  } // ICustomerPreferencesController
}
