// CustomerScannedDocumentDto: a scanned document of a customer.
using System;

namespace Bralavia.Customers.Application.BusinessLayer.Customers.Dtos
{
  public class CustomerScannedDocumentDto
  {
    public Int64 CustomerId { get; set; }
    public String DocumentNumber { get; set; }
    public String DocumentTypeDescription { get; set; }
    public Int32 DocumentTypeId { get; set; }
    public DateTime? Expiration { get; set; }
    public Byte[] Image { get; set; }
    public Int32? IssuedCountryId { get; set; }
    public DateTime? IssuedDate { get; set; }
    public Int32? IssuedStateId { get; set; }
    public Byte[] Pdf { get; set; }
    public DateTime? ScannedDate { get; set; }
    public DateTime? VerifiedDate { get; set; }
  } // CustomerScannedDocumentDto
}
