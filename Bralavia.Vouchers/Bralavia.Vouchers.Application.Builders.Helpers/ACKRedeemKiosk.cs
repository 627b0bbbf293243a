using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Vouchers.Application.Builders.Helpers
{
  // The answer of the kiosk (CountR) business logic to a kiosk request, as CountRBusinessLogic fills it: the
  // acknowledgement, its detail, a ticket's amount in cents, a new validation number (18 digits) and its date.
  public class ACKRedeemKiosk
  {
    public CountRBusinessLogic.Ack Ack { get; set; }
    public CountRBusinessLogic.AckExtended AckExtended { get; set; }
    public Int64 AmountCents { get; set; }
    public DateTime TicketPetitionDate { get; set; }
    public String ValidationNumberSeq { get; set; }
  } // ACKRedeemKiosk
}
