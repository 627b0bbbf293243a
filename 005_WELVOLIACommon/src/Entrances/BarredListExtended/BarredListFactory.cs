/*
 * Builds a BarredList whose bar type and action start as Unknown before any cell values are
 * applied.
 */
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Factory for BarredLIst objects
  /// </summary>
  public class BarredListFactory
  {
    internal static BarredList Create()
    {
      return new BarredList
                {
                  BarType = ENUM_BLACKLIST_REASON.UNKNOWN,
                  Action = ActionExtendImport.Unknown,
                };
    }
  }
}
