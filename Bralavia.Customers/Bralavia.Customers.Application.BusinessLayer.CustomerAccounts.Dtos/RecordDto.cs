// RecordDto: a record of a customer.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class RecordDto
  {
    public DateTime? Expiration { get; set; }
    public Int64 RecordId { get; set; }
  } // RecordDto
}
