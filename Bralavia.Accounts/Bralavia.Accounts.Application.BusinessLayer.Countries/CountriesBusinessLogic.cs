// CountriesBusinessLogic: the countries the holder data names, from the COUNTRIES table of the current
// language that WELVOLIA.Common.Countries reads once and keeps.
using System;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;

namespace Bralavia.Accounts.Application.BusinessLayer.Countries
{
  public class CountriesBusinessLogic : ICountriesBusinessLogic
  {
    private readonly ILogger m_logger;

    public CountriesBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CountriesBusinessLogic

    /// <summary>
    /// Looks up CountryId through WELVOLIA.Common.Countries and copies the three values it gives
    /// back into a CountryInfoDto.
    /// </summary>
    public ResponseDto<CountryInfoDto> GetCountryInfoCache(Int32 CountryId)
    {
      ResponseDto<CountryInfoDto> _response;
      String _name;
      String _adjective;
      String _iso2;

      _response = new ResponseDto<CountryInfoDto>();
      if (!WELVOLIA.Common.Countries.GetCountryInfo(CountryId, out _name, out _adjective, out _iso2))
      {
        // On a failed lookup only Message is set, for example "Country 52 not found."; Success and
        // DataOut stay as the new ResponseDto holds them.
        _response.Message = String.Format("Country {0} not found.", CountryId);

        return _response;
      }
      _response.Success = true;
      // The lookup returns name, adjective and iso2 in that order, so each value is assigned here
      // by name, not by position.
      _response.DataOut = new CountryInfoDto { Name = _name, Iso2 = _iso2, Adjective = _adjective };

      return _response;
    } // GetCountryInfoCache
  } // CountriesBusinessLogic
}
