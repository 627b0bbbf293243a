// Status of a kiosk (CountR) transaction (COUNTR_TRANSACTIONS.CRT_STATUS): a ticket payment is
// PENDING between StartPayment and EndPayment.
namespace Bralavia.Constants.Legacy.CountR
{
  public enum TRANSACTION_STATUS
  {
    PENDING = 0,
    COMPLETED = 1,
    CANCELED = 2
  } // TRANSACTION_STATUS
}
