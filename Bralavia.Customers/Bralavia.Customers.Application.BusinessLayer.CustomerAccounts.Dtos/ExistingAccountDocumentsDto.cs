// ExistingAccountDocumentsDto: the documents an account already has.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class ExistingAccountDocumentsDto
  {
    public String CurdData { get; set; }
    public Int32 CurdType { get; set; }
  } // ExistingAccountDocumentsDto
}
