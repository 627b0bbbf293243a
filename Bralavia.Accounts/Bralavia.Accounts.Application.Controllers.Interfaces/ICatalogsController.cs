// ICatalogsController: gives the business logic of the catalogs (lists of items) the holder data and preferences choose from.
using Bralavia.Accounts.Application.BusinessLayer.Catalogs.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface ICatalogsController
  {
    ICatalogBusinessLogic CatalogBusinessLogic { get; }
  } // ICatalogsController
}
