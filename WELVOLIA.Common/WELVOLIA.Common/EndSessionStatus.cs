// EndSessionStatus: the result of ending (or updating) a play session.
namespace WELVOLIA.Common
{
  public enum EndSessionStatus
  {
    /// <summary>
    /// As the zero value, OK is also what an unassigned field or default(EndSessionStatus) holds.
    /// </summary>
    OK = 0,
    Error = 1,
    SystemError = 2,
    DataBaseFails = 3,
    AccountNotFound = 4,
    SessionNotFound = 5,
    SessionNotActive = 6,
    InvalidSessionId = 7,
    InvalidMachine = 8,
    MachineNotFound = 9,
    MachinesDontMatch = 10,
    InvalidMovement = 11,
    InvalidSENAS = 12,
    BalanceMismatch = 13,
    MetersValuesNegative = 14,
    InTransfer = 15,
    Canceled = 16,
    NoChange = 17,
    RequestError = 18,
    /// <summary>
    /// An alias of OK with the same value 0, so both names compare equal and ToString may print
    /// either one.
    /// </summary>
    NO_ERROR = OK,
  } // EndSessionStatus
}
