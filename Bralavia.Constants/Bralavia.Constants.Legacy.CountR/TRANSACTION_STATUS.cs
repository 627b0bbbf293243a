// Status of a kiosk (CountR) ticket-payment transaction, as CountRBusinessLogic names it: a payment is
// PENDING between StartPayment and EndPayment.
namespace Bralavia.Constants.Legacy.CountR
{
  public enum TRANSACTION_STATUS
  {
    PENDING = 0
  } // TRANSACTION_STATUS
}
