// CustomerVisitDto: a visit of a customer.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Customers.Application.BusinessLayer.Customers.Dtos
{
  public class CustomerVisitDto
  {
    public Int64 VisitId { get; set; }
  } // CustomerVisitDto
}
