// Cashier.GetCashierDrawGame: the game (GAMES) under which the draw played at the cashier is counted in the
// terminal stats. The cashier's recharges generate their terminal draw recharges for the welcome draw, promo
// game 1 (TerminalDraw.GenerateTerminalDrawRecharge). No column ties a promo game to a game, so its game is read
// as the GAMES row of that promo game's name, the one link the two tables share.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    // Without such a game (or on a failed read) no game: TerminalDrawGame.NONE
    public static Int32 GetCashierDrawGame(SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   TOP 1 GM_GAME_ID                    ");
        _sb.AppendLine("   FROM   GAMES                               ");
        _sb.AppendLine("  INNER   JOIN PROMOGAMES ON PG_NAME = GM_NAME ");
        _sb.AppendLine("  WHERE   PG_ID = @pPromoGameId               ");
        _sb.AppendLine("  ORDER   BY GM_GAME_ID                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPromoGameId", SqlDbType.BigInt).Value = (Int64)TerminalDrawGame.WELCOMEDRAW;
          _obj = _cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          return Convert.ToInt32(_obj);
        }

        Log.Warning("GetCashierDrawGame: no game in GAMES named as the welcome draw promo game.");
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return (Int32)TerminalDrawGame.NONE;
    } // GetCashierDrawGame
  } // Cashier
}
