// Result of a customer's blacklist check at reception. Processing keeps its number from the 005 copy
// (WELVOLIA.Common.Entrances.BlackListResult); the others follow in order.
namespace Bralavia.Constants.Legacy
{
  public enum BlackListResult
  {
    Processing = 2,
    ProcessError = 3,
    ResultNotFound = 4,
    ResultFailed = 5,
    MoreThanOneCustomer = 6
  } // BlackListResult
}
