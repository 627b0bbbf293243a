// ICustomerPreferencesBusinessLogic: the work on the customer preferences of an account.
namespace Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Interfaces
{
  public interface ICustomerPreferencesBusinessLogic
  {
  } // ICustomerPreferencesBusinessLogic
}
