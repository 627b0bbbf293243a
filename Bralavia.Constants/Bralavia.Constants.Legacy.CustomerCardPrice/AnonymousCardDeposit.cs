// AnonymousCardDeposit: whether the deposit of an anonymous card is refundable (general parameter
// Cashier.CardRefundable, read between None and Yes).
namespace Bralavia.Constants.Legacy.CustomerCardPrice
{
  public enum AnonymousCardDeposit
  {
    None = 0,
    Yes = 1,
  } // AnonymousCardDeposit
}
