// StartSessionStatus: the result of starting a card play session.
namespace WELVOLIA.Common
{
  public enum StartSessionStatus
  {
    OK = 0,
    Error = 1,
    AccessDenied = 2,
    AccountBlocked = 3,
    AccountInSession = 4,
    AccountNotFound = 5,
    CardInUse = 6,
    DbError = 7,
    InternalError = 8,
    InvalidMachine = 9,
    InvalidSENAS = 10,
    InvalidTerminal = 11,
    NotImplemented = 12,
    SystemReadOnly = 13,
  } // StartSessionStatus
}
