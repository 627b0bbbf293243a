using System;

namespace WELVOLIA.Common.CountR
{
  // One tax of a kiosk (CountR) ticket payment: its name, percentage and amount, as
  // CountRBusinessLogic.AmountTaxes lists them on the ticket.
  public class CountRTaxes
  {
    public String TaxName { get; set; }
    public Decimal Percentage { get; set; }
    public Currency Amount { get; set; }
  } // CountRTaxes
}
