// ICountriesBusinessLogic: the countries the holder data names (COUNTRIES).
using System;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace Bralavia.Accounts.Application.BusinessLayer.Countries.Interfaces
{
  public interface ICountriesBusinessLogic
  {
    ResponseDto<CountryInfoDto> GetCountryInfoCache(Int32 CountryId);
  } // ICountriesBusinessLogic
}
