/*
 * Seat states for player tracking; zero means none.
 */
namespace WELVOLIA.Common
{
  public enum SEAT_STATUS_PLAYER_TRACKING
  {
    NONE = 0,
    DISABLED = 1,
    FREE = 2,
    OCUPATED = 3,
    WALK = 4,
    AUTOPAUSED = 5,
    MISSINGBUYIN = 6,
  }
}
