/*
 * Runs short read-only queries on the given transaction, or on a DB_TRX opened by the overloads
 * that take none: terminal, game and account look-ups, pending terminal draw recharges, and the
 * software download locations. Out parameters get their empty values before the query, so they are
 * set on every return path. Every query runs inside a try whose catch logs the exception and
 * returns the failure value (false, 0, or the list read so far). A failed query and a missing row
 * therefore look the same to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  // Misc: the small database look-ups the common code shares (terminals, games, terminal draw
  // recharges, software download locations).
  public static partial class Misc
  {
    // TERMINAL_DRAWS_RECHARGES.TDR_STATUS of a recharge whose draw is still pending (TerminalDraw.StatusTerminalDraw.PENDING).
    private const Int32 TERMINAL_DRAW_RECHARGE_PENDING = 0;

    //------------------------------------------------------------------------------
    // PURPOSE : The name of a terminal (TERMINALS.TE_NAME).
    //
    // RETURNS : False when the terminal doesn't exist or the query fails.
    //
    public static Boolean GetTerminalName(Int64 TerminalId, out String TerminalName, SqlTransaction Trx)
    {
      Object _obj;

      // Set before the try so that a false return leaves an empty name and never an unassigned
      // one.
      TerminalName = String.Empty;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT TE_NAME FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _obj = _cmd.ExecuteScalar();
        }

        // ExecuteScalar gives null when no terminal matches and DBNull when TE_NAME is NULL; both
        // return false.
        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        TerminalName = (String)_obj;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetTerminalName

    //------------------------------------------------------------------------------
    // PURPOSE : The name of a terminal, its virtual account and that account's track data.
    //
    // RETURNS : False when the terminal doesn't exist or the query fails.
    //
    public static Boolean GetTerminalNameAndVirtualAccount(Int64 TerminalId, out String TerminalName, out Int64 VirtualAccountId, out String TrackData, SqlTransaction Trx)
    {
      StringBuilder _sb;

      TerminalName = String.Empty;
      VirtualAccountId = 0;
      TrackData = String.Empty;

      _sb = new StringBuilder();
      _sb.AppendLine("    SELECT   TE_NAME                              ");
      // The ISNULLs make a terminal without a virtual account give 0, and make a missing or
      // trackless account give an empty string, so GetValue(1) and GetString(2) never meet DBNull.
      _sb.AppendLine("           , ISNULL(TE_VIRTUAL_ACCOUNT_ID, 0)     ");
      _sb.AppendLine("           , ISNULL(AC_TRACK_DATA, '')            ");
      _sb.AppendLine("      FROM   TERMINALS                            ");
      // A LEFT JOIN, so a terminal whose account row is missing still returns true with its name.
      _sb.AppendLine(" LEFT JOIN   ACCOUNTS                             ");
      _sb.AppendLine("        ON   AC_ACCOUNT_ID = TE_VIRTUAL_ACCOUNT_ID ");
      _sb.AppendLine("     WHERE   TE_TERMINAL_ID = @pTerminalId        ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            // TE_NAME is the one column not wrapped in ISNULL, hence the explicit DBNull check.
            TerminalName = _reader.IsDBNull(0) ? String.Empty : _reader.GetString(0);
            // Convert.ToInt64 accepts whatever integer type the column yields.
            VirtualAccountId = Convert.ToInt64(_reader.GetValue(1));
            TrackData = _reader.GetString(2);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetTerminalNameAndVirtualAccount

    //------------------------------------------------------------------------------
    // PURPOSE : The SAS accounting denomination of a terminal (TERMINALS.TE_SAS_ACCOUNTING_DENOM).
    //
    // RETURNS : False when the terminal has none or the query fails.
    //
    public static Boolean GetTerminalAccountingDenomination(Int64 TerminalId, out Decimal AccountingDenomination)
    {
      Object _obj;

      AccountingDenomination = 0;

      try
      {
        // This method takes no transaction and opens its own; the scope ends before the value is
        // examined.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand("SELECT TE_SAS_ACCOUNTING_DENOM FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
            _obj = _cmd.ExecuteScalar();
          }
        }

        // A NULL denomination returns false and leaves AccountingDenomination at 0.
        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        AccountingDenomination = Convert.ToDecimal(_obj);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetTerminalAccountingDenomination

    //------------------------------------------------------------------------------
    // PURPOSE : The name of a game (GAMES.GM_GAME_NAME).
    //
    public static Boolean GetGameName(Int64 GameId, out String GameName, SqlTransaction Trx)
    {
      Object _obj;

      GameName = String.Empty;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT GM_GAME_NAME FROM GAMES WHERE GM_GAME_ID = @pGameId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pGameId", SqlDbType.Int).Value = GameId;
          _obj = _cmd.ExecuteScalar();
        }

        // Same rule as the terminal name: no game or a NULL name returns false with an empty
        // GameName.
        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        GameName = (String)_obj;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetGameName

    //------------------------------------------------------------------------------
    // PURPOSE : The account has terminal draw recharges whose draw is still pending.
    //
    public static Boolean Common_CheckPendingTerminalDrawsRecharges(Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Runs the check inside a DB_TRX scoped to this call.
        return Common_CheckPendingTerminalDrawsRecharges(AccountId, _db_trx.SqlTransaction);
      }
    } // Common_CheckPendingTerminalDrawsRecharges

    public static Boolean Common_CheckPendingTerminalDrawsRecharges(Int64 AccountId, SqlTransaction Trx)
    {
      Object _obj;

      try
      {
        // COUNT(*) returns one row even when nothing matches, so no pending recharge reads as 0.
        using (SqlCommand _cmd = new SqlCommand("SELECT COUNT(*) FROM TERMINAL_DRAWS_RECHARGES WHERE TDR_ACCOUNT_ID = @pAccountId AND TDR_STATUS = @pStatus", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TERMINAL_DRAW_RECHARGE_PENDING;
          _obj = _cmd.ExecuteScalar();
        }

        // Any count above 0 is true; no match, and an exception caught below, both give false.
        return _obj != null && _obj != DBNull.Value && Convert.ToInt32(_obj) > 0;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Common_CheckPendingTerminalDrawsRecharges

    //------------------------------------------------------------------------------
    // PURPOSE : The redeemable amount the account has bet in terminal draws still pending (TDR_RE_BET).
    //
    public static Currency Common_GetPendingAmountTerminalDrawsRecharges(Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return Common_GetPendingAmountTerminalDrawsRecharges(AccountId, _db_trx.SqlTransaction);
      }
    } // Common_GetPendingAmountTerminalDrawsRecharges

    public static Currency Common_GetPendingAmountTerminalDrawsRecharges(Int64 AccountId, SqlTransaction Trx)
    {
      Object _obj;

      try
      {
        // ISNULL(SUM, 0) makes an account with no pending recharge sum to 0 and not to NULL.
        using (SqlCommand _cmd = new SqlCommand("SELECT ISNULL(SUM(TDR_RE_BET), 0) FROM TERMINAL_DRAWS_RECHARGES WHERE TDR_ACCOUNT_ID = @pAccountId AND TDR_STATUS = @pStatus", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TERMINAL_DRAW_RECHARGE_PENDING;
          _obj = _cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          return (Currency)Convert.ToDecimal(_obj);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached after an exception, or if the scalar were null; either way the amount is 0, the
      // same as no pending bet.
      return (Currency)0m;
    } // Common_GetPendingAmountTerminalDrawsRecharges

    //------------------------------------------------------------------------------
    // PURPOSE : The software download locations (general params Software.Download.Location1 and
    //           Location2, the ones set, in that order). The repository group spreads the clients:
    //           an odd group starts with the second location.
    //
    public static List<String> NewGetFtpLocations(Int32 SiteId, Int32 TerminalType, Int32 RepositoryGroup, SqlTransaction Trx)
    {
      List<String> _locations;
      StringBuilder _sb;

      _locations = new List<String>();

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   GP_KEY_VALUE");
      _sb.AppendLine("    FROM   GENERAL_PARAMS");
      // Only Location1 and Location2 are read. Values that are blank or only spaces are dropped by
      // LEN(LTRIM(RTRIM(...))) > 0, and ORDER BY GP_SUBJECT_KEY puts Location1 before Location2.
      _sb.AppendLine("   WHERE   GP_GROUP_KEY   = 'Software.Download'");
      _sb.AppendLine("     AND   GP_SUBJECT_KEY IN ('Location1', 'Location2')");
      _sb.AppendLine("     AND   LEN(LTRIM(RTRIM(GP_KEY_VALUE))) > 0");
      _sb.AppendLine("ORDER BY   GP_SUBJECT_KEY");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // Rows read before an exception stay in the list, so a failure can return one
              // location or none.
              _locations.Add(_reader.GetString(0));
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // The site and terminal type of the call are logged beside the exception.
        Log.Error(String.Format("Misc.NewGetFtpLocations: Site {0}, terminal type {1}", SiteId, TerminalType));
      }

      // The order is reversed only when both locations exist and the group is odd. Group 3 gives
      // [Location2, Location1], group 4 keeps the order, and a single location is never touched.
      // Since & 1 tests the low bit, a negative odd group such as -1 reverses too.
      if (_locations.Count > 1 && (RepositoryGroup & 1) == 1)
      {
        _locations.Reverse();
      }

      return _locations;
    } // NewGetFtpLocations
  } // Misc
}
