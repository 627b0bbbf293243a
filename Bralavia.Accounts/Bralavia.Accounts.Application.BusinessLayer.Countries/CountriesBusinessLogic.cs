// CountriesBusinessLogic: the work on the countries the holder data names, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.Countries
{
  public class CountriesBusinessLogic : ICountriesBusinessLogic
  {
    private readonly ILogger m_logger;

    public CountriesBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CountriesBusinessLogic
  } // CountriesBusinessLogic
}
