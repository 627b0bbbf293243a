// Cashier.GetCashierDrawGame: the game of the draw played at the cashier. The cashier's recharges generate
// their terminal draw recharges for game 1 (TerminalDraw.GenerateTerminalDrawRecharge), the welcome draw,
// so the cashier draw is processed and counted in the terminal stats under that same game.
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Int32 GetCashierDrawGame(SqlTransaction Trx)
    {
      return (Int32)TerminalDrawGame.WELCOMEDRAW;
    } // GetCashierDrawGame
  } // Cashier
}
