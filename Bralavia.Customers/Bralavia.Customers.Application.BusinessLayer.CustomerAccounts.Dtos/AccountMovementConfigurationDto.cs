// AccountMovementConfigurationDto: the configuration of the account movements of a customer.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class AccountMovementConfigurationDto
  {
    public Int32? DocumentId { get; set; }
    public String GroupDescription { get; set; }
    public Int32 MovementTypeCreate { get; set; }
    public Int32? MovementTypeUpdate { get; set; }
    public String ParamaterName { get; set; }
  } // AccountMovementConfigurationDto
}
