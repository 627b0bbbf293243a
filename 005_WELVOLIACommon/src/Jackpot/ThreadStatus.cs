/*
 * Worker thread states; IDLE is zero and therefore the default.
 */
namespace WELVOLIA.Common.Jackpot
{
  public enum ThreadStatus
  {
    IDLE = 0,

    CHECK = 1,

    ERROR = 2,
  }
}
