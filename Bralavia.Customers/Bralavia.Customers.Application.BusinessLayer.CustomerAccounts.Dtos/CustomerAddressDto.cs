// CustomerAddressDto: an address of a customer. Its XML (CURD_DATA of an address detail) has the shape of
// Entrances.Entities.CustomerAddress, which reads the same rows: <address> with <type> (the
// address type as a number), <street>, <cp>, <number>, <colony>, <delegation>, <city>, <country>, <federalentity>.
using System;
using System.Xml.Serialization;
using Bralavia.Constants.Legacy;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  [Serializable]
  [XmlRoot(ElementName = "address")]
  public class CustomerAddressDto
  {
    [XmlIgnore]
    public ENUM_ADDRESS AddressType { get; set; }
    [XmlElement(ElementName = "city")]
    public String City { get; set; }
    [XmlElement(ElementName = "colony")]
    public String Colony { get; set; }
    [XmlElement(ElementName = "country")]
    public Int32 CountryAddress { get; set; }
    [XmlElement(ElementName = "cp")]
    public String Cp { get; set; }
    [XmlElement(ElementName = "delegation")]
    public String Delegation { get; set; }
    [XmlElement(ElementName = "federalentity")]
    public Int32 FederalEntity { get; set; }
    [XmlElement(ElementName = "number")]
    public String Number { get; set; }
    [XmlElement(ElementName = "street")]
    public String Street { get; set; }

    // AddressType as the XML carries it
    [XmlElement(ElementName = "type")]
    public Int32 LegacyAddressType
    {
      get { return (Int32)AddressType; }
      set { AddressType = (ENUM_ADDRESS)value; }
    }
  } // CustomerAddressDto
}
