// PinRequestOperationType: the operation that may ask the player's PIN. The older copy (nested in the older
// Accounts) numbers its operations as bit flags (1, 2, 4); the one the newer code names follows.
namespace WELVOLIA.Common
{
  public enum PinRequestOperationType
  {
    REPRINT_TICKET = 0x8,
  } // PinRequestOperationType
}
