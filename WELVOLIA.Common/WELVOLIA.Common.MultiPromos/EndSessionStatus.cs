// EndSessionStatus: the result of closing a play session.
namespace WELVOLIA.Common.MultiPromos
{
  public enum EndSessionStatus
  {
    OK = 0,
    NO_ERROR = 1,
    SystemError = 2,
    AccountNotFound = 3,
    InvalidSessionId = 4,
    BalanceMismatch = 5,
  } // EndSessionStatus
}
