using System.Data.SqlClient;
using WELVOLIA.Common.TerminalDraw.Persistence;


namespace WELVOLIA.Common.TerminalDraw
{
  public class TerminalDraw
  {
    /// <summary>
    /// Draw id reserved for the welcome draw.
    /// </summary>
    public const long WELCOME_DRAW_ID = 1;

    /// <summary>
    /// Status of a terminal draw recharge. PENDING is 0, so a new recharge starts out pending.
    /// </summary>
    public enum StatusTerminalDraw
    {
      PENDING = 0,
      PROCESSING = 1,
      DRAWN = 2,
      // The states the 006 terminal draw code names: a recharge whose game the player has chosen, and one whose
      // draw numbers went into the account (the redeem deletes those); numbered in order.
      SELECTED = 3,
      AddDrawNumbersInAccount = 4,
    }
  }
}
