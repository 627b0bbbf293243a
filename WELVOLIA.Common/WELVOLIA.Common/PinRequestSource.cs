// PinRequestSource: where an operation that may ask the player's PIN comes from. The numbers are
// those of the older copy (nested in the older Accounts: CASHIER 0, EBOX 1), under the newer names.
namespace WELVOLIA.Common
{
  public enum PinRequestSource
  {
    Cashier = 0,
    PlaySession = 1,
  } // PinRequestSource
}
