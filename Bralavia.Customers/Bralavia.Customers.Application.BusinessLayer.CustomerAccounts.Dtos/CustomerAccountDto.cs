// CustomerAccountDto: an account of a customer.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class CustomerAccountDto
  {
    public Int64 AccountId { get; set; }
  } // CustomerAccountDto
}
