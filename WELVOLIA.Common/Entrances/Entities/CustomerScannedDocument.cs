/*
 * Describes one scanned identity document that serializes to XML under a "document" root. Only the
 * type id, type description, scanned date and IssuedDate are left visible to the serializer. The
 * file bytes, ids, expiry and issue data are marked XmlIgnore. ScannedDate reaches XML as text
 * through LegacyScannedDate.
 */
using System;
using System.Xml.Serialization;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.Entrances.Entities
{
  [Serializable]
  [XmlRoot(ElementName = "document")]
  public class CustomerScannedDocument
  {
    [XmlElement(ElementName = "type")]
    public int DocumentTypeId { get; set; }
    [XmlElement(ElementName = "type_description")]
    public string DocumentTypeDescription { get; set; }
    [XmlIgnore]
    public DateTime? ScannedDate { get; set; }
    [XmlElement(ElementName = "scanned_date")]
    public string LegacyScannedDate
    {
      get
      {
        // With no date the element is written as an empty string; otherwise the date is written in
        // yyyyMMdd form, and any time of day is dropped.
        if (!this.ScannedDate.HasValue) { return ""; }
        return this.ScannedDate.Value.ToString("yyyyMMdd");
      }
      set
      {
        // An empty string clears the date. Any other value must match yyyyMMdd exactly, or
        // ParseExact throws FormatException; a null value makes ParseExact throw
        // ArgumentNullException.
        if (value == "")
        {
          this.ScannedDate = null;
          return;
        }
        this.ScannedDate = DateTime.ParseExact(value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
      }
    }
    [XmlIgnore]
    public byte[] Pdf { get; set; }
    [XmlIgnore]
    public byte[] Image { get; set; }
    [XmlIgnore]
    public DateTime? Expiration { get; set; }

    public String ToXML()
    {
      return Utilities.XmlSerializationHelper.Serialize<CustomerScannedDocument>(this);
    }

    [XmlIgnore]
    public string DocumentNumber { get; set; }
    [XmlIgnore]
    public long RecordId { get; set; }
    [XmlIgnore]
    public long DetailId { get; set; }
    [XmlIgnore]
    public Int32? IssuedCountryId { get; set; }
    [XmlIgnore]
    public Int32? IssuedStateId { get; set; }
    [XmlIgnore]
    public DateTime? VerifiedDate { get; set; }
    [XmlIgnore]
    public long CustomerId { get; set; }
    public DateTime? IssuedDate { get; set; }
  }
}
