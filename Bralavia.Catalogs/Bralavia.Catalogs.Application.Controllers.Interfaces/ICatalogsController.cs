using Bralavia.Catalogs.Application.BusinessLayer.Catalogs;

namespace Bralavia.Catalogs.Application.Controllers.Interfaces
{
  // Entry point to the catalogs.
  public interface ICatalogsController
  {
    CatalogBusinessLogic CatalogBusinessLogic { get; }
  } // ICatalogsController
}
