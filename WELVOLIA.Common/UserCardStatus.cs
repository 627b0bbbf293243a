/*
 * Card check results; PinUndefined is an alias of NoPin, and both hold the value 2.
 */
namespace WELVOLIA.Common
{
  public enum UserCardStatus
  {
    NoExist = 0,
    AccountBlocked = 1,
    NoPin = 2,
    InvalidPin = 3,
    GeneralError = 4,
    Ok = 10,
    PinUndefined = NoPin,
  }
}
