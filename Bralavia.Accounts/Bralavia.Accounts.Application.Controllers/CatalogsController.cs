// CatalogsController: gives the business logic of the catalogs (lists of items) the holder data and preferences choose from.
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.Catalogs;
using Bralavia.Accounts.Application.BusinessLayer.Catalogs.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  public class CatalogsController : ICatalogsController
  {
    private readonly ICatalogBusinessLogic m_business_logic;

    public CatalogsController(ILogger Logger)
    {
      m_business_logic = new CatalogBusinessLogic(Logger);
    } // CatalogsController

    public ICatalogBusinessLogic CatalogBusinessLogic
    {
      get { return m_business_logic; }
    } // CatalogBusinessLogic
  } // CatalogsController
}
