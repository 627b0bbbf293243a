// ICountriesController: gives the business logic of the countries the holder data names.
using Bralavia.Accounts.Application.BusinessLayer.Countries.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface ICountriesController
  {
    ICountriesBusinessLogic CountriesBusinessLogic { get; }
  } // ICountriesController
}
