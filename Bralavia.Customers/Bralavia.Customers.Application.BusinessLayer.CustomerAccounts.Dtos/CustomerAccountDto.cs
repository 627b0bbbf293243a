// CustomerAccountDto: an account of a customer.
using System;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class CustomerAccountDto
  {
    public Int64 AccountId { get; set; }
  } // CustomerAccountDto
}
