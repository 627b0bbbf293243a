/*
 * Describes one postal address that serializes to XML under an "address" root, with each field
 * mapped to a short element name. ToXML hands the object to XmlSerializationHelper. The
 * AddressType enum is hidden from the serializer and travels as a plain int through
 * LegacyAddressType. IsEmpty lets callers tell a blank address apart from one that holds data.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using WELVOLIA.Common;
using WELVOLIA.Common.Utilities;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common.Entrances.Entities
{
  [Serializable]
  [XmlRoot(ElementName = "address")]
  public class CustomerAddress
  {
    [XmlIgnore]
    public Bralavia.Constants.Legacy.ENUM_ADDRESS AddressType { get; set; }
    /// <summary>
    /// The enum travels as its integer value under &lt;type&gt;. The setter casts any int back to
    /// the enum without a range check, so unknown numbers pass through unchanged.
    /// </summary>
    [XmlElement(ElementName = "type")]
    public int LegacyAddressType
    {
      get
      {
        return (int)this.AddressType;
      }
      set
      {
        this.AddressType = (Bralavia.Constants.Legacy.ENUM_ADDRESS)value;
      }
    }
    [XmlElement(ElementName = "street")]
    public String Street { get; set; }
    [XmlElement(ElementName = "cp")]
    public String Cp { get; set; }
    [XmlElement(ElementName = "number")]
    public String Number { get; set; }
    [XmlElement(ElementName = "colony")]
    public String Colony { get; set; }
    [XmlElement(ElementName = "delegation")]
    public String Delegation { get; set; }
    [XmlElement(ElementName = "district")]
    public String District { get; set; }
    [XmlElement(ElementName = "city")]
    public String City { get; set; }
    [XmlElement(ElementName = "country")]
    public Int32 CountryAddress { get; set; }
    [XmlElement(ElementName = "state")]
    public Int32 State { get; set; }
    [XmlElement(ElementName = "federalentity")]
    public Int32 FederalEntity { get; set; }

    public String ToXML()
    {
      return Utilities.XmlSerializationHelper.Serialize<CustomerAddress>(this);
    }
    public Boolean IsEmpty()
    {
      // Returns true only when Misc.IsNullOrWhiteSpace holds for all seven text fields and both
      // CountryAddress and FederalEntity are below 1. State and AddressType are not consulted, so
      // an address with only State set still counts as empty.
      if (WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.Street) &&
          WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.Cp) &&
          WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.Number) &&
          WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.Colony) &&
          WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.Delegation) &&
          WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.District) &&
          WELVOLIA.CommonA.Misc.IsNullOrWhiteSpace(this.City) &&
          (this.CountryAddress < 1) &&
          (this.FederalEntity < 1))
        return true;
      return false;
    }
  }
}
