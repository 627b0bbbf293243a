// ICountriesBusinessLogic: the work on the countries the holder data names.
namespace Bralavia.Accounts.Application.BusinessLayer.Countries.Interfaces
{
  public interface ICountriesBusinessLogic
  {
  } // ICountriesBusinessLogic
}
