// ExistingAccountDocumentsDto: the documents an account already has.
using System;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class ExistingAccountDocumentsDto
  {
    public String CurdData { get; set; }
    public Int32 CurdType { get; set; }
  } // ExistingAccountDocumentsDto
}
