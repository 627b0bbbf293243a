/*
 * Extends the base voucher ticket data with a reception payment method and attached junket
 * business logic.
 */
using Bralavia.Vouchers.Application.Entrances;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Junkets;


namespace WELVOLIA.Common.Entrances
{
  public class TicketData : Bralavia.Vouchers.Application.Entrances.TicketData
  {
    public ENUM_RECEPTION_PAYMENT_METHOD PaymentMethod;
    public JunketsBusinessLogic junketInfo;
    public TicketData() : base() { }
  }

}
