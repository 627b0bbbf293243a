/*
 * Describes a scanned customer document. Its XML form, produced by ToXML, carries the type ID, the
 * type description, the scanned date and IssuedDate, which is serialized under its property name.
 * Every other property is marked XmlIgnore. The scanned date is exposed to XML only through
 * LegacyScannedDate as eight-digit text.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.Entrances.Entities
{
  [Serializable]
  [XmlRoot(ElementName = "document")]
  public class CustomerScannedDocument
  {
    /// <summary>
    /// Gets or sets DocumentTypeId
    /// </summary>
    [XmlElement(ElementName = "type")]
    public int DocumentTypeId { get; set; }

    /// <summary>
    /// Gets or sets DocumentTypeDescription
    /// </summary>
    [XmlElement(ElementName = "type_description")]
    public string DocumentTypeDescription { get; set; }

    [XmlIgnore]
    public Nullable<DateTime> ScannedDate
    {
      get;
      set;
    }

    /// <summary>
    /// Converts a date to four year digits, two month digits and two day digits, and back. A
    /// missing date becomes an empty string.
    /// </summary>
    [XmlElement(ElementName = "scanned_date")]
    public string LegacyScannedDate
    {
      get
      {
        if (!ScannedDate.HasValue)
        {
          return "";
        }

        return ScannedDate.Value.ToString("yyyyMMdd");
      }

      set
      {
        // Only the exact empty string maps to null. Any other text that does not fit the
        // eight-digit pattern makes ParseExact throw a FormatException.
        if (value == "")
        {
          ScannedDate = null;

          return;
        }

        ScannedDate = DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Gets or sets Image
    /// </summary>
    [XmlIgnore]
    public Byte[] Image { get; set; }

    [XmlIgnore]
    public Nullable<DateTime> Expiration { get; set; }

    public String ToXML()
    {
      String _xml;

      // Serialization is delegated to the helper, and the XmlRoot and XmlElement attributes above
      // set the element names.
      _xml = XmlSerializationHelper.Serialize(this);

      return _xml;
    }

    [XmlIgnore]
    public String DocumentNumber { get; set; }

    [XmlIgnore]
    public Int64 RecordId { get; set; }
    [XmlIgnore]
    public Int64 DetailId { get; set; }
    [XmlIgnore]
    public Int32? IssuedCountryId { get; set; }
    [XmlIgnore]
    public Int32? IssuedStateId { get; set; }
    [XmlIgnore]
    public Nullable<DateTime> VerifiedDate { get; set; }
    [XmlIgnore]
    public Int64 CustomerId { get; set; }
    public Nullable<DateTime> IssuedDate { get; set; }
  }
}
