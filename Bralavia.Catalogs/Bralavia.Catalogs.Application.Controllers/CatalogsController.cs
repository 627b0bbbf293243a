using Bralavia.Catalogs.Application.BusinessLayer.Catalogs;
using Bralavia.Catalogs.Application.Controllers.Interfaces;
using Bralavia.Logger;

namespace Bralavia.Catalogs.Application.Controllers
{
  // Gives the catalog business logic, sharing the logger it is built with.
  public class CatalogsController : ICatalogsController
  {
    private readonly CatalogBusinessLogic m_catalog_business_logic;

    public CatalogsController(ILogger Logger)
    {
      m_catalog_business_logic = new CatalogBusinessLogic(Logger);
    } // CatalogsController

    public CatalogBusinessLogic CatalogBusinessLogic
    {
      get { return m_catalog_business_logic; }
    }
  } // CatalogsController
}
