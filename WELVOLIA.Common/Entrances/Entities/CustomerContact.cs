/*
 * Plain holder for two telephone numbers, an email, and Twitter and Facebook strings.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities
{
  public class CustomerContact
  {
    public String FirstTelephone { get; set; }
    public String Email { get; set; }
    public String SecondTelephone { get; set; }
    public String Twitter { get; set; }
    public String Facebook { get; set; }
  }
}
