/*
 * Reads, opens and clears the per-table sessions that hang off a cashier session, all inside a
 * transaction the caller supplies. GetGamingTableInfo keeps its answer in one static TableInfo
 * that every caller shares. GetOpenedSession and GetOrOpenSession load an instance through
 * ReadSession, and GetOrOpenSession inserts a new row when that read returns false. The static
 * reset methods clear amounts for every table session of a cashier session through
 * ExecuteBySession. The instance reset clears the final chips of one loaded session, so it needs
 * an instance from the readers first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // GamingTablesSessions: the session of a gaming table within a cashier session (GAMING_TABLES_SESSIONS),
  // with its per-currency amounts (GAMING_TABLES_SESSIONS_BY_CURRENCY).
  public class GamingTablesSessions
  {
    // TableInfo: whether the cashier terminal last asked about is the cashier of a gaming table.
    public class TableInfo
    {
      public Boolean IsGamingTable;
      /// <summary>
      /// Stays 0 when IsGamingTable is false, because the query found no row or the read failed.
      /// </summary>
      public Int32 GamingTableId;
    } // TableInfo

    /// <summary>
    /// Shared by all callers. GetGamingTableInfo swaps in a whole new object on each call instead
    /// of editing this one, so a reader keeps the object it already fetched.
    /// </summary>
    private static TableInfo m_gaming_table_info = new TableInfo();

    public static TableInfo GamingTableInfo
    {
      get { return m_gaming_table_info; }
    } // GamingTableInfo

    /// <summary>
    /// These have private setters and are set only by ReadSession or by the insert in
    /// GetOrOpenSession.
    /// </summary>
    public Int64 GamingTableSessionId { get; private set; }
    public Int32 GamingTableId { get; private set; }
    public Int64 CashierSessionId { get; private set; }

    //------------------------------------------------------------------------------
    // PURPOSE: Reads whether the terminal is the cashier of a gaming table (GAMING_TABLES.GT_CASHIER_ID)
    //          into GamingTableInfo. A failed read leaves it as "not a gaming table".
    //
    public static Boolean GetGamingTableInfo(Int32 TerminalId, SqlTransaction Trx)
    {
      TableInfo _info;
      Object _obj;

      _info = new TableInfo();

      try
      {
        // If several tables share the same cashier terminal, TOP 1 without ORDER BY takes
        // whichever row the server returns first.
        using (SqlCommand _cmd = new SqlCommand("SELECT TOP 1 GT_GAMING_TABLE_ID FROM GAMING_TABLES WHERE GT_CASHIER_ID = @pTerminalId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _obj = _cmd.ExecuteScalar();
        }

        // ExecuteScalar gives null when no row matches and DBNull when the column is NULL; either
        // case keeps the default "not a gaming table".
        if (_obj != null && _obj != DBNull.Value)
        {
          _info.IsGamingTable = true;
          _info.GamingTableId = Convert.ToInt32(_obj);
        }

        // This assignment runs only on success. The one after the catch stores the empty
        // TableInfo, so a stale table from an earlier terminal never survives a failure.
        m_gaming_table_info = _info;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      m_gaming_table_info = _info;

      return false;
    } // GetGamingTableInfo

    //------------------------------------------------------------------------------
    // PURPOSE: The session of the gaming table whose cashier session is open, the newest first.
    //
    public static Boolean GetOpenedSession(Int32 GamingTableId, out GamingTablesSessions Session, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("   SELECT   TOP 1 GTS_GAMING_TABLE_SESSION_ID, GTS_GAMING_TABLE_ID, GTS_CASHIER_SESSION_ID ");
      _sb.AppendLine("     FROM   GAMING_TABLES_SESSIONS                                                     ");
      _sb.AppendLine("    INNER   JOIN CASHIER_SESSIONS ON CS_SESSION_ID = GTS_CASHIER_SESSION_ID           ");
      _sb.AppendLine("    WHERE   GTS_GAMING_TABLE_ID = @pGamingTableId                                     ");
      _sb.AppendLine("      AND   CS_STATUS           = @pStatusOpen                                        ");
      // If the table has sessions 7 and 9 under open cashier sessions, DESC with TOP 1 returns 9.
      _sb.AppendLine(" ORDER BY   GTS_GAMING_TABLE_SESSION_ID DESC                                          ");

      // ReadSession creates the command and then calls this anonymous method to bind the
      // parameters, so the parameter names here must match the ones in the SQL above.
      return ReadSession(_sb.ToString(), delegate(SqlCommand Cmd)
      {
        Cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = GamingTableId;
        Cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;
      }, out Session, Trx);
    } // GetOpenedSession

    //------------------------------------------------------------------------------
    // PURPOSE: The session of the gaming table in the cashier session; when there is none it is opened
    //          with the initial chips amount given.
    //
    public static Boolean GetOrOpenSession(out GamingTablesSessions Session, Int32 GamingTableId, Int64 CashierSessionId, SqlTransaction Trx, Decimal InitialChipsAmount)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   TOP 1 GTS_GAMING_TABLE_SESSION_ID, GTS_GAMING_TABLE_ID, GTS_CASHIER_SESSION_ID ");
      _sb.AppendLine("   FROM   GAMING_TABLES_SESSIONS                                                     ");
      _sb.AppendLine("  WHERE   GTS_GAMING_TABLE_ID    = @pGamingTableId                                   ");
      _sb.AppendLine("    AND   GTS_CASHIER_SESSION_ID = @pCashierSessionId                                ");

      // ReadSession returns false both when no row matches and when the read throws, and either
      // way the code goes on to the insert below.
      if (ReadSession(_sb.ToString(), delegate(SqlCommand Cmd)
      {
        Cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = GamingTableId;
        Cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
      }, out Session, Trx))
      {
        return true;
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   GAMING_TABLES_SESSIONS                                     ");
      _sb.AppendLine("             ( GTS_GAMING_TABLE_ID                                        ");
      _sb.AppendLine("             , GTS_CASHIER_SESSION_ID                                     ");
      _sb.AppendLine("             , GTS_INITIAL_CHIPS_AMOUNT )                                 ");
      // OUTPUT INSERTED returns the new identity as a one-row result, which ExecuteScalar reads in
      // the same round trip as the insert.
      _sb.AppendLine("      OUTPUT   INSERTED.GTS_GAMING_TABLE_SESSION_ID                       ");
      _sb.AppendLine("      VALUES ( @pGamingTableId, @pCashierSessionId, @pInitialChipsAmount ) ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = GamingTableId;
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.Parameters.Add("@pInitialChipsAmount", SqlDbType.Money).Value = InitialChipsAmount;

          // The instance is created before ExecuteScalar runs. If the insert throws, the object is
          // left partly filled, and Session = null after the catch discards it.
          Session = new GamingTablesSessions();
          Session.GamingTableSessionId = Convert.ToInt64(_cmd.ExecuteScalar());
          Session.GamingTableId = GamingTableId;
          Session.CashierSessionId = CashierSessionId;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      Session = null;

      return false;
    } // GetOrOpenSession

    //------------------------------------------------------------------------------
    // PURPOSE: Clears the dropbox amounts collected from the gaming table sessions of a cashier session
    //          (a cancelled dropbox collection).
    //
    public static Boolean ResetGamblingTableSessionsDropbox(Int64 CashierSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Both statements run as one batch. The per-currency rows are chosen through a subquery over
      // this cashier session's table sessions, because they carry only the table-session id.
      _sb.AppendLine(" UPDATE   GAMING_TABLES_SESSIONS_BY_CURRENCY                                ");
      _sb.AppendLine("    SET   GTSC_COLLECTED_AMOUNT = 0, GTSC_COLLECTED_AMOUNT_CONVERTED = 0    ");
      _sb.AppendLine("  WHERE   GTSC_GAMING_TABLE_SESSION_ID IN ( SELECT GTS_GAMING_TABLE_SESSION_ID ");
      _sb.AppendLine("                                              FROM GAMING_TABLES_SESSIONS    ");
      _sb.AppendLine("                                             WHERE GTS_CASHIER_SESSION_ID = @pCashierSessionId ) ; ");
      _sb.AppendLine(" UPDATE   GAMING_TABLES_SESSIONS                                            ");
      _sb.AppendLine("    SET   GTS_COLLECTED_AMOUNT = 0                                          ");
      _sb.AppendLine("  WHERE   GTS_CASHIER_SESSION_ID = @pCashierSessionId                       ");

      // Returns true even when no rows matched; only an exception gives false.
      return ExecuteBySession(_sb.ToString(), CashierSessionId, Trx);
    } // ResetGamblingTableSessionsDropbox

    //------------------------------------------------------------------------------
    // PURPOSE: Clears the tips of the gaming table sessions of a cashier session.
    //
    public static Boolean ResetGamblingTableSessionsTips(Int64 CashierSessionId, SqlTransaction Trx)
    {
      return ExecuteBySession("UPDATE GAMING_TABLES_SESSIONS SET GTS_TIPS = 0 WHERE GTS_CASHIER_SESSION_ID = @pCashierSessionId", CashierSessionId, Trx);
    } // ResetGamblingTableSessionsTips

    //------------------------------------------------------------------------------
    // PURPOSE: Clears the tax collected in the gaming table sessions of a cashier session (GTS_TAX, named
    //          as its sibling GTS_TIPS), as the tips are cleared when their cage collection is cancelled.
    //
    public static Boolean ResetGamblingTableSessionsTax(Int64 CashierSessionId, SqlTransaction Trx)
    {
      return ExecuteBySession("UPDATE GAMING_TABLES_SESSIONS SET GTS_TAX = 0 WHERE GTS_CASHIER_SESSION_ID = @pCashierSessionId", CashierSessionId, Trx);
    } // ResetGamblingTableSessionsTax

    //------------------------------------------------------------------------------
    // PURPOSE: Clears the chips this session holds now (final chips amounts) after the cage movement that
    //          collected them.
    //
    public Boolean ResetGamblingTableSessionsActualAmounts(Int64 CageMovementId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // The per-currency rows and the session row are cleared in one batch, keyed by this
      // instance's GamingTableSessionId.
      _sb.AppendLine(" UPDATE   GAMING_TABLES_SESSIONS_BY_CURRENCY                      ");
      _sb.AppendLine("    SET   GTSC_FINAL_CHIPS_AMOUNT = 0                             ");
      _sb.AppendLine("  WHERE   GTSC_GAMING_TABLE_SESSION_ID = @pGamingTableSessionId ; ");
      _sb.AppendLine(" UPDATE   GAMING_TABLES_SESSIONS                                  ");
      _sb.AppendLine("    SET   GTS_FINAL_CHIPS_AMOUNT = 0                              ");
      _sb.AppendLine("  WHERE   GTS_GAMING_TABLE_SESSION_ID = @pGamingTableSessionId    ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pGamingTableSessionId", SqlDbType.BigInt).Value = GamingTableSessionId;

          // For a batch, ExecuteNonQuery sums the rows changed by both statements. For example, 2
          // currency rows plus 1 session row gives 3, so the result is true whenever at least one
          // row exists.
          return _cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        // CageMovementId is used here only to identify the failing call in the log.
        Log.Error(String.Format("ResetGamblingTableSessionsActualAmounts: GamingTableSessionId {0}, CageMovementId {1}", GamingTableSessionId, CageMovementId));
        Log.Exception(_ex);
      }

      return false;
    } // ResetGamblingTableSessionsActualAmounts

    private static Boolean ExecuteBySession(String Sql, Int64 CashierSessionId, SqlTransaction Trx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(Sql, Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ExecuteBySession

    private static Boolean ReadSession(String Sql, Action<SqlCommand> SetParameters, out GamingTablesSessions Session, SqlTransaction Trx)
    {
      // Session is set before the try, so it is null on every false return, including a throw
      // partway through filling it.
      Session = null;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(Sql, Trx.Connection, Trx))
        {
          SetParameters(_cmd);

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is read. Queries passed in use TOP 1, so any further row would be
            // ignored anyway.
            if (!_reader.Read())
            {
              return false;
            }

            Session = new GamingTablesSessions();
            // The typed getters expect BIGINT, INT and BIGINT in column order 0 to 2. A NULL or a
            // different type throws, and the catch logs it and returns false.
            Session.GamingTableSessionId = _reader.GetInt64(0);
            Session.GamingTableId = _reader.GetInt32(1);
            Session.CashierSessionId = _reader.GetInt64(2);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReadSession
  } // GamingTablesSessions
}
