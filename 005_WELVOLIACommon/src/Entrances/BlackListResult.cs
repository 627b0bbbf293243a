/*
 * Black list check outcomes, with None as 0, plus a handler receiving BlackListResultInfo.
 */
namespace WELVOLIA.Common.Entrances
{
  public enum BlackListResult
  {
    None,
    Error,
    Processing,
    WithMatches,
    InBlackList,
    NotInBlackList
  }

  public delegate void BlackListResultHandler(BlackListResultInfo Event);
}
