// ICatalogBusinessLogic: the work on the catalogs (lists of items) the holder data and preferences choose from.
namespace Bralavia.Accounts.Application.BusinessLayer.Catalogs.Interfaces
{
  public interface ICatalogBusinessLogic
  {
  } // ICatalogBusinessLogic
}
