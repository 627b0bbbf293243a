/*
 * Grid statuses; NONE is minus one, which keeps it apart from OPEN at zero.
 */
namespace WELVOLIA.Common.GamingHall
{
  public enum MCGridStatus
  {
    NONE = -1,
    OPEN = 0,
    PENDING = 1,
    NOT_READED = 2,
    CLOSED_IN_IMBALANCE = 3,
    CLOSED_BALANCED = 4,
    SELECTED_TO_COLLECT = 5
  }
}
