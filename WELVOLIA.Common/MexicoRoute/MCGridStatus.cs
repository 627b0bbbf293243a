/*
 * Grid status, with NONE at minus one so that zero stays OPEN.
 */
namespace WELVOLIA.Common.MexicoRoute
{
  public enum MCGridStatus
  {
    NONE = -1,
    OPEN = 0,
    PENDING = 1,
    NOT_READED = 2,
    CLOSED_IN_IMBALANCE = 3,
    CLOSED_BALANCED = 4
  }
}
