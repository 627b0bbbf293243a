// CountryInfoDto: a country with its codes.
using System;

namespace Bralavia.Accounts.Application.BusinessLayer.Countries.Dtos
{
  public class CountryInfoDto
  {
    public String Adjective { get; set; }
    public String Iso2 { get; set; }
    public String Name { get; set; }
  } // CountryInfoDto
}
