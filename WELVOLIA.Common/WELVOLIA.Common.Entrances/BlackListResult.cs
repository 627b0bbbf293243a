// Result of a customer's blacklist check (moved from the 005 Entrances/BlackListResult.cs).
namespace WELVOLIA.Common.Entrances
{
  public enum BlackListResult
  {
    /// <summary>
    /// These are implicit values starting at 0, so order matters. None is the default.
    /// </summary>
    None,
    Error,
    Processing,
    WithMatches,
    InBlackList,
    NotInBlackList
  } // BlackListResult
}
