// PlaySessionStatus: the state of a play session (PS_STATUS of PLAY_SESSIONS). Opened = 0 is the
// number the code's SQL names ("PS_STATUS <> 0" for sessions no longer open); the upper-case names
// some callers use stand for the same states.
namespace WELVOLIA.Common
{
  public enum PlaySessionStatus
  {
    Opened = 0,
    Closed = 1,
    Abandoned = 2,
    ManualClosed = 3,
    DRAW_WINNER = 4,
    DRAW_LOSER = 5,
    OPENED = Opened,
    CLOSED = Closed,
    ClosedManually = ManualClosed,
  } // PlaySessionStatus
}
