// Status of a kiosk (CountR) ticket-payment transaction, as CountRBusinessLogic names it: a payment is
// PENDING between StartPayment and EndPayment, which writes it back as PAID.
namespace Bralavia.Constants.Legacy.CountR
{
  public enum TRANSACTION_STATUS
  {
    PENDING = 0,
    PAID = 1
  } // TRANSACTION_STATUS
}
