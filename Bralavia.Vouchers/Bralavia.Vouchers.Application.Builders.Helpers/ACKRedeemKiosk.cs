using System;

namespace Bralavia.Vouchers.Application.Builders.Helpers
{
  // Voucher model: ackredeem kiosk, as the voucher code fills and reads it.
  public class ACKRedeemKiosk
  {
    public object Ack { get; set; }
    public object AckExtended { get; set; }
    public object AmountCents { get; set; }
    public DateTime TicketPetitionDate { get; set; }
    public object ValidationNumberSeq { get; set; }
  } // ACKRedeemKiosk
}
