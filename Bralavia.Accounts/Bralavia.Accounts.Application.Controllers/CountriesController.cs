// CountriesController: gives the business logic of the countries the holder data names.
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.Countries;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  public class CountriesController : ICountriesController
  {
    private readonly ICountriesBusinessLogic m_business_logic;

    public CountriesController(ILogger Logger)
    {
      m_business_logic = new CountriesBusinessLogic(Logger);
    } // CountriesController

    public ICountriesBusinessLogic CountriesBusinessLogic
    {
      get { return m_business_logic; }
    } // CountriesBusinessLogic
  } // CountriesController
}
