// CustomerPreferencesController: gives the business logic of the customer preferences of an account.
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences;
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Catalogs.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  /// <summary>
  /// Unlike the other account controllers, it also holds a catalogs controller next to its own
  /// business logic.
  /// </summary>
  public class CustomerPreferencesController : ICustomerPreferencesController
  {
    private readonly ICustomerPreferencesBusinessLogic m_business_logic;

    /// <summary>
    /// Stored as given, null included; the private setter leaves the constructor as the only place
    /// in this class that assigns it.
    /// </summary>
    public ICatalogsController CatalogsController { get; private set; }

    public CustomerPreferencesController(ICatalogsController CatalogsController, ILogger Logger)
    {
      this.CatalogsController = CatalogsController;
      // The business logic receives only the logger, not the catalogs controller.
      m_business_logic = new CustomerPreferencesBusinessLogic(Logger);
    } // CustomerPreferencesController

    public ICustomerPreferencesBusinessLogic CustomerPreferencesBusinessLogic
    {
      // Returns the instance built in the constructor.
      get { return m_business_logic; }
    } // CustomerPreferencesBusinessLogic
  } // CustomerPreferencesController
}
