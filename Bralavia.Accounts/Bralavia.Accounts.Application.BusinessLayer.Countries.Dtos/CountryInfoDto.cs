// CountryInfoDto: a country with its codes.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.Countries.Dtos
{
  public class CountryInfoDto
  {
    public String Adjective { get; set; }
    public String Iso2 { get; set; }
    public String Name { get; set; }
  } // CountryInfoDto
}
