// RecordDto: a record of a customer.
using System;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class RecordDto
  {
    public DateTime? Expiration { get; set; }
    public Int64 RecordId { get; set; }
  } // RecordDto
}
