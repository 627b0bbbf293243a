// CustomerAddressDto: an address of a customer.
using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  public class CustomerAddressDto
  {
    public ENUM_ADDRESS AddressType { get; set; }
    public String City { get; set; }
    public String Colony { get; set; }
    public Int32 CountryAddress { get; set; }
    public String Cp { get; set; }
    public String Delegation { get; set; }
    public Int32 FederalEntity { get; set; }
    public String Number { get; set; }
    public String Street { get; set; }
  } // CustomerAddressDto
}
