// CustomerVisitDto: a visit of a customer.
using System;

namespace Bralavia.Customers.Application.BusinessLayer.Customers.Dtos
{
  public class CustomerVisitDto
  {
    public Int64 VisitId { get; set; }
  } // CustomerVisitDto
}
