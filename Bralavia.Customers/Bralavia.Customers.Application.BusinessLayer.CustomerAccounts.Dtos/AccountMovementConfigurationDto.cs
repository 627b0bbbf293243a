// AccountMovementConfigurationDto: the configuration of the account movements of a customer.
using System;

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
