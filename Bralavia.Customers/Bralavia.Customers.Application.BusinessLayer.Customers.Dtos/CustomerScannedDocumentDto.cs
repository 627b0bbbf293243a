// CustomerScannedDocumentDto: a scanned document of a customer. Its XML (CURD_DATA of the scanned document
// detail) has the shape of Entrances.Entities.CustomerScannedDocument: <document> with
// <type>, <type_description>, <scanned_date> (yyyyMMdd) and IssuedDate; the SQL of CustomerAccount and
// BarredListBlock reads the document type from <type>. The other members travel in their own columns.
using System;
using System.Xml.Serialization;

namespace Bralavia.Customers.Application.BusinessLayer.Customers.Dtos
{
  [Serializable]
  [XmlRoot(ElementName = "document")]
  public class CustomerScannedDocumentDto
  {
    [XmlIgnore]
    public Int64 CustomerId { get; set; }
    [XmlIgnore]
    public String DocumentNumber { get; set; }
    [XmlElement(ElementName = "type_description")]
    public String DocumentTypeDescription { get; set; }
    [XmlElement(ElementName = "type")]
    public Int32 DocumentTypeId { get; set; }
    [XmlIgnore]
    public DateTime? Expiration { get; set; }
    [XmlIgnore]
    public Byte[] Image { get; set; }
    [XmlIgnore]
    public Int32? IssuedCountryId { get; set; }
    public DateTime? IssuedDate { get; set; }
    [XmlIgnore]
    public Int32? IssuedStateId { get; set; }
    [XmlIgnore]
    public Byte[] Pdf { get; set; }
    [XmlIgnore]
    public DateTime? ScannedDate { get; set; }
    [XmlIgnore]
    public DateTime? VerifiedDate { get; set; }

    // ScannedDate as the XML carries it: "yyyyMMdd", "" when there is none
    [XmlElement(ElementName = "scanned_date")]
    public String LegacyScannedDate
    {
      get { return ScannedDate.HasValue ? ScannedDate.Value.ToString("yyyyMMdd") : String.Empty; }
      set { ScannedDate = String.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.ParseExact(value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture); }
    }
  } // CustomerScannedDocumentDto
}
