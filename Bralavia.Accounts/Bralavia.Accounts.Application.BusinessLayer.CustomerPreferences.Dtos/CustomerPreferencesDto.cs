// CustomerPreferencesDto: the preferences of a customer.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Dtos
{
  public class CustomerPreferencesDto
  {
    public Boolean IsMandatory { get; set; }
  } // CustomerPreferencesDto
}
