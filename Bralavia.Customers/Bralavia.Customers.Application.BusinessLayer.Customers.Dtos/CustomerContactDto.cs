// CustomerContactDto: how a customer can be reached (e-mail, telephones, social networks).
using System;

namespace Bralavia.Customers.Application.BusinessLayer.Customers.Dtos
{
  public class CustomerContactDto
  {
    public String Email { get; set; }
    public String FirstTelephone { get; set; }
    public String SecondTelephone { get; set; }
    public String Facebook { get; set; }
    public String Twitter { get; set; }
  } // CustomerContactDto
}
