//------------------------------------------------------------------------------
// 
//   MODULE NAME: GamingTableDealerSessions.cs
// 
//   DESCRIPTION: Class to manage Gaming_Table Dealer Sessions
// 
//------------------------------------------------------------------------------

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds one GAMING_TABLES_DEALER_SESSIONS row in memory: a dealer user at a gaming table within
  /// one table session, with six running amounts. The static methods find or create the row and
  /// hand back an instance. CloseSession, UpdateSession and UpdateSessionByCurrency then write
  /// through GamingTableDealerSessionId, so they need an instance that GetOrOpenSession has filled.
  /// Every command runs on the caller's SqlTransaction and its connection, so commit or rollback is
  /// up to the caller.
  /// </summary>
  public class GamingTablesDealerSessions
  {
    /// <summary>
    /// Identity of the database row. It stays 0 until GetOrOpenSession reads or inserts a row, and
    /// the instance updates filter by this value alone.
    /// </summary>
    private Int64 m_gaming_table_dealer_session_id;
    private Int32 m_user_id;
    private Int64 m_gaming_table_session_id;
    private Int32 m_gaming_table_id;
    /// <summary>
    /// Nullable so database NULLs can be held. Rows loaded by GetOrOpenSession always have Finished
    /// null, because its query requires GTDS_FINISHED IS NULL.
    /// </summary>
    private DateTime? m_started;
    private DateTime? m_finished;
    /// <summary>
    /// The amounts come in chip and plain pairs for fills, credits and drop. UpdateSession maps
    /// FillIn to fills, FillOut to credits and Drop to drop, and the _Chips variants go to the chip
    /// columns.
    /// </summary>
    private Currency m_fills_chips_amount;
    private Currency m_credits_chips_amount;
    private Currency m_drop_chips_amount;
    private Currency m_fills_amount;
    private Currency m_credits_amount;
    private Currency m_drop_amount;

    /// <summary>
    /// The four key values are read-only from outside; only code inside this class assigns them, as
    /// GetOrOpenSession does after reading or inserting a row.
    /// </summary>
    public Int64 GamingTableDealerSessionId { get { return m_gaming_table_dealer_session_id; } }
    public Int32 UserId { get { return m_user_id; } }
    public Int64 GamingTableSessionId { get { return m_gaming_table_session_id; } }
    public Int32 GamingTableId { get { return m_gaming_table_id; } }
    /// <summary>
    /// These setters only change the object; no code here writes them back to the database.
    /// </summary>
    public DateTime? Started { get { return m_started; } set { m_started = value; } }
    public DateTime? Finished { get { return m_finished; } set { m_finished = value; } }
    public Currency FillChipsAmount { get { return m_fills_chips_amount; } set { m_fills_chips_amount = value; } }
    public Currency CreditChipsAmount { get { return m_credits_chips_amount; } set { m_credits_chips_amount = value; } }
    public Currency DropChipsAmount { get { return m_drop_chips_amount; } set { m_drop_chips_amount = value; } }
    public Currency FillAmount { get { return m_fills_amount; } set { m_fills_amount = value; } }
    public Currency CreditAmount { get { return m_credits_amount; } set { m_credits_amount = value; } }
    public Currency DropAmount { get { return m_drop_amount; } set { m_drop_amount = value; } }


    /// <summary>
    /// Sets only the three keys. The id stays 0 and the amounts keep their default Currency values
    /// until GetOrOpenSession loads or inserts a row.
    /// </summary>
    public GamingTablesDealerSessions(Int32 UserId, Int32 GamingTableId, Int64 GamingTableSessionId)
    {
      this.m_gaming_table_dealer_session_id = 0;
      this.m_user_id = UserId;
      this.m_gaming_table_session_id = GamingTableSessionId;
      this.m_gaming_table_id = GamingTableId;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get Dealer Session information
    //
    //  PARAMS:
    //      - INPUT:
    //            - GamingTableDealerSessionId: Dealer Session ID to get
    //            - SqlTransaction: DB Trasaction
    //
    //      - OUTPUT:
    //            - GTDealerSession: Gaming Tables Dealer Session object
    //
    // RETURNS: 
    //      - True: Session successfully got
    //      - False: Impossible to get session
    //
    public static Boolean GetSession(out GamingTablesDealerSessions GT_Session, Int64 GamingTableDealerSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Int32 _user_id;
      Int32 _gaming_tables_id;
      Int64 _gaming_tables_session_id;

      // Assigned before any return, as out parameters require, so a lookup that finds no id leaves
      // the caller with null.
      GT_Session = null;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   GTDS_USER_ID    ");
      _sb.AppendLine("       , GTDS_GAMING_TABLE_ID    ");
      _sb.AppendLine("       , GTDS_GAMING_TABLE_SESSION_ID ");
      _sb.AppendLine("  FROM   GAMING_TABLES_DEALER_SESSIONS ");
      _sb.AppendLine(" WHERE   GTDS_DEALER_SESSION_ID = @pGamingTableDealerSessionId") ;

      // Step one resolves the dealer session id to its user, table and table session.
      // GetOrOpenSession then loads the full row by those three keys.
      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      { 
        _cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt).Value = GamingTableDealerSessionId;

        using(SqlDataReader _sql_reader = _cmd.ExecuteReader())
        {
          // An unknown id returns false with GT_Session null. This method has no catch, so an SQL
          // error reaches the caller.
          if (!_sql_reader.Read())
          {
            return false;
          }
          
          _user_id = _sql_reader.GetInt32(0);
          _gaming_tables_id = _sql_reader.GetInt32(1);
          _gaming_tables_session_id = _sql_reader.GetInt64(2);
        }
      }

      // Passing false only loads an existing open session and never creates one. If the row found
      // by id is already finished, no open row matches the user, table and table session, so
      // false is returned.
      return GetOrOpenSession(out GT_Session, _user_id, _gaming_tables_id, _gaming_tables_session_id, false, Trx);
    } // GetSession

    //------------------------------------------------------------------------------
    // PURPOSE: Get active Dealer Session information
    //
    //  PARAMS:
    //      - INPUT:
    //            - GamingTableSessionId: Gaming Table Session ID
    //            - SqlTransaction: DB Trasaction
    //
    //      - OUTPUT:
    //            - GTDealerSession: Gaming Tables Dealer Session object
    //
    // RETURNS: 
    //      - True: Session successfully got
    //      - False: Impossible to get session
    //
    public static Boolean GetActiveSession(out GamingTablesDealerSessions GT_Session, Int64 GamingTableSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Int32 _user_id;
      Int32 _gaming_tables_id;
      Int64 _gaming_tables_session_id;

      GT_Session = null;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   GTDS_USER_ID    ");
      _sb.AppendLine("       , GTDS_GAMING_TABLE_ID    ");
      _sb.AppendLine("       , GTDS_GAMING_TABLE_SESSION_ID ");
      _sb.AppendLine("  FROM   GAMING_TABLES_DEALER_SESSIONS ");
      // Only unfinished rows of the table session qualify. If several are open, the first row read
      // is used, and with no ORDER BY the server decides which one that is.
      _sb.AppendLine(" WHERE   GTDS_GAMING_TABLE_SESSION_ID = @pGamingTableSessionId");
      _sb.AppendLine("	 AND   GTDS_FINISHED IS NULL");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      { 
        _cmd.Parameters.Add("@pGamingTableSessionId", SqlDbType.BigInt).Value = GamingTableSessionId;

        using(SqlDataReader _sql_reader = _cmd.ExecuteReader())
        {
          if (!_sql_reader.Read())
          {
            return false;
          }
          
          _user_id = _sql_reader.GetInt32(0);
          _gaming_tables_id = _sql_reader.GetInt32(1);
          _gaming_tables_session_id = _sql_reader.GetInt64(2);
        }
      }

      // The keys just read go back through GetOrOpenSession, which queries the open row again and
      // fills the start time and amounts. Passing false means nothing is inserted.
      return GetOrOpenSession(out GT_Session, _user_id, _gaming_tables_id, _gaming_tables_session_id, false, Trx);
    } // GetActiveSession

    //------------------------------------------------------------------------------
    // PURPOSE: Get Play Counters
    //
    //  PARAMS:
    //      - INPUT:
    //            - GamingTableSessionId: Session ID to get
    //            - SqlTransaction: DB Trasaction
    //
    //      - OUTPUT:
    //            - Plays: Total counts of plays
    //
    // RETURNS: 
    //      - True: Session successfully got
    //      - False: Impossible to get session
    //
    public static Boolean GetActiveSessionPlaysCount(out Int64 Plays, Int64 GamingTableSessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Zero is the value the caller sees on a false return.
      Plays = 0;

      _sb = new StringBuilder();

      // With ISNULL(SUM(...), 0) and no GROUP BY, the aggregate returns one row even when nothing
      // matches. An empty match therefore gives Plays 0 and true rather than false.
      _sb.AppendLine("		 SELECT		ISNULL(SUM(GPSD_PLAYS), 0) AS PLAYS "); 
      _sb.AppendLine("			 FROM   GT_PLAY_SESSIONS_BY_DEALER ");
      _sb.AppendLine(" INNER JOIN		GT_PLAY_SESSIONS ON GTPS_PLAY_SESSION_ID = GPSD_PLAY_SESSION_ID ");
      _sb.AppendLine("			WHERE   GTPS_GAMING_TABLE_SESSION_ID = @pGamingTableSessionId");
      _sb.AppendLine("				AND   GPSD_USER_ID = ");
      // The scalar subquery picks the dealer of the open dealer session. With no open session it
      // yields NULL, GPSD_USER_ID = NULL matches nothing, and the sum is 0. If more than one
      // session is open, SQL Server raises an error that reaches the caller.
      _sb.AppendLine("				  (SELECT GTDS_USER_ID FROM GAMING_TABLES_DEALER_SESSIONS WHERE GTDS_GAMING_TABLE_SESSION_ID = @pGamingTableSessionId AND GTDS_FINISHED IS NULL) ");

      using (SqlCommand sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        sql_cmd.Parameters.Add("@pGamingTableSessionId", SqlDbType.BigInt).Value = GamingTableSessionId;

        using (SqlDataReader _sql_reader = sql_cmd.ExecuteReader())
        {
          if (!_sql_reader.Read())
          {
            return false;
          }

          // The sum covers every play session of this table session, but only the by-dealer rows
          // credited to the current dealer.
          Plays = _sql_reader.GetInt64(0);
        }
      }

      return true;
    } // GetActiveSessionPlaysCount

    //------------------------------------------------------------------------------
    // PURPOSE: Get or Open session information
    //
    //  PARAMS:
    //      - INPUT:
    //            - UserId: Dealer user Id
    //            - GamingTableId: Gaming Table Id
    //            - GamingTableSessionId: Gaming Table Session Id
    //            - OpenSession: To Create Session in BBDD
    //            - SqlTransaction: DB Trasaction
    //      - OUTPUT:
    //             - GTDealerSession: Gaming tables dealer session object
    //
    // RETURNS: 
    //             - True: Session successfully opened or got
    //             - False: Impossible to open or get session
    //
    public static Boolean GetOrOpenSession(out GamingTablesDealerSessions GT_Session,Int32 UserId, Int32 GamingTableId, Int64 GamingTableSessionId, Boolean OpenSession, SqlTransaction Trx)
    {
      // _openned records whether an open row exists. Together with OpenSession it gives three
      // outcomes: found returns true after reading the per-currency rows; not found with
      // OpenSession true inserts a row and returns true; not found with OpenSession false returns
      // false.
      StringBuilder _sb = new StringBuilder();
      Boolean _openned = false;
      SqlParameter _group_id_output;
      // Created before the try, so the out value is never null here, even on false. Its id stays 0
      // when no row was found or inserted.
      GT_Session = new GamingTablesDealerSessions(UserId, GamingTableId, GamingTableSessionId);

      try
      {
        _sb.AppendLine(" SELECT    GTDS_DEALER_SESSION_ID ");
        _sb.AppendLine("			   , GTDS_STARTED ");
        _sb.AppendLine("			   , GTDS_FINISHED ");
        _sb.AppendLine("			   , GTDS_FILLS_CHIPS_AMOUNT ");
        _sb.AppendLine("			   , GTDS_CREDITS_CHIPS_AMOUNT ");
        _sb.AppendLine("			   , GTDS_DROP_CHIPS_AMOUNT ");
        _sb.AppendLine("			   , GTDS_FILLS_AMOUNT ");
        _sb.AppendLine("			   , GTDS_CREDITS_AMOUNT ");
        _sb.AppendLine("			   , GTDS_DROP_AMOUNT ");
        _sb.AppendLine("  FROM   GAMING_TABLES_DEALER_SESSIONS ");
        // Matches all three keys and unfinished rows only. A finished dealer session with the same
        // keys is never returned, and with OpenSession true a new row is inserted beside it.
        _sb.AppendLine(" WHERE   GTDS_USER_ID    = @pUserId");
        _sb.AppendLine("   AND   GTDS_GAMING_TABLE_ID    = @pGamingTableId");
        _sb.AppendLine("   AND   GTDS_GAMING_TABLE_SESSION_ID = @pGamingTableSessionId");
        _sb.AppendLine("	 AND   GTDS_FINISHED IS NULL");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = GT_Session.UserId;
          _cmd.Parameters.Add("@pGamingTableId", SqlDbType.Int).Value = GT_Session.GamingTableId;
          _cmd.Parameters.Add("@pGamingTableSessionId", SqlDbType.BigInt).Value = GT_Session.GamingTableSessionId;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            // Only the first matching row is read. With no ORDER BY, the server decides which open
            // row comes first when several match.
            if (_sql_reader.Read())
            {
              GT_Session.m_gaming_table_dealer_session_id = _sql_reader.GetInt64(0);
              // Both dates pass through IsDBNull so NULL columns become null values. Finished
              // always ends up null because of the WHERE clause.
              GT_Session.m_started = _sql_reader.IsDBNull(1) ? (DateTime?)null : (DateTime?)_sql_reader[1];
              GT_Session.m_finished = _sql_reader.IsDBNull(2) ? (DateTime?)null : (DateTime?)_sql_reader[2];
              // The money columns are read as SqlMoney and assigned to the Currency fields.
              GT_Session.m_fills_chips_amount = _sql_reader.GetSqlMoney(3);
              GT_Session.m_credits_chips_amount = _sql_reader.GetSqlMoney(4);
              GT_Session.m_drop_chips_amount = _sql_reader.GetSqlMoney(5);
              GT_Session.m_fills_amount = _sql_reader.GetSqlMoney(6);
              GT_Session.m_credits_amount = _sql_reader.GetSqlMoney(7);
              GT_Session.m_drop_amount = _sql_reader.GetSqlMoney(8);
              _openned = true;
            }
          }
        }

        if (_openned || OpenSession)
        {
          if (!_openned)
          {
            // Alternative Create 
            _sb.Length = 0;
            // The builder was reset to length 0, so only the INSERT text is sent. The new row
            // starts at WGDB.Now with every amount 0, and GTDS_FINISHED is not in the column list.
            _sb.AppendLine("INSERT INTO   GAMING_TABLES_DEALER_SESSIONS ");
            _sb.AppendLine("            ( GTDS_USER_ID ");
            _sb.AppendLine("            , GTDS_GAMING_TABLE_ID ");
            _sb.AppendLine("            , GTDS_GAMING_TABLE_SESSION_ID ");
            _sb.AppendLine("            , GTDS_STARTED ");
            _sb.AppendLine("            , GTDS_FILLS_CHIPS_AMOUNT ");
            _sb.AppendLine("            , GTDS_CREDITS_CHIPS_AMOUNT ");
            _sb.AppendLine("            , GTDS_DROP_CHIPS_AMOUNT ");
            _sb.AppendLine("            , GTDS_FILLS_AMOUNT ");
            _sb.AppendLine("            , GTDS_CREDITS_AMOUNT ");
            _sb.AppendLine("            , GTDS_DROP_AMOUNT ) ");
            _sb.AppendLine("     VALUES ( @pUserId ");
            _sb.AppendLine("            , @pGamingTableId ");
            _sb.AppendLine("            , @pGamingTableSessionId ");
            _sb.AppendLine("            , @pStarted ");
            _sb.AppendLine("            , @pFillsChipsAmount ");
            _sb.AppendLine("            , @pCreditsChipsAmount ");
            _sb.AppendLine("            , @pDropChipsAmount ");
            _sb.AppendLine("            , @pFillsChipsAmount ");
            _sb.AppendLine("            , @pCreditsChipsAmount ");
            _sb.AppendLine("            , @pDropChipsAmount )");
            // SCOPE_IDENTITY() returns the identity created by this INSERT in the same scope. The
            // output parameter carries it back to the client.
            _sb.AppendLine(" SET @pGamingTableDealerSessionId = SCOPE_IDENTITY() ");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = GT_Session.UserId;
              _sql_cmd.Parameters.Add("@pGamingTableId", SqlDbType.BigInt).Value = GT_Session.GamingTableId;
              _sql_cmd.Parameters.Add("@pGamingTableSessionId", SqlDbType.BigInt).Value = GT_Session.GamingTableSessionId;
              _sql_cmd.Parameters.Add("@pStarted", SqlDbType.DateTime).Value = WGDB.Now;
              _sql_cmd.Parameters.Add("@pFillsChipsAmount", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pCreditsChipsAmount", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pDropChipsAmount", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pFillsAmount", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pCreditsAmount", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pDropAmount", SqlDbType.Money).Value = 0;
              // Declared as Output so ExecuteNonQuery fills its Value with the new identity.
              _group_id_output = _sql_cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt);
              _group_id_output.Direction = ParameterDirection.Output;

              // ExecuteNonQuery returns the number of rows inserted; any count other than one is
              // reported as false.
              if (_sql_cmd.ExecuteNonQuery() != 1)
              {
                return false;
              }
            }
            // After an insert, only the id is copied back to the object. Started and the amounts
            // keep the values the constructor left.
            GT_Session.m_gaming_table_dealer_session_id = (Int64)_group_id_output.Value;
          }
          else
          {
            // Reached only for a session that was already open; reads its per-currency rows by
            // dealer session id. A session with no per-currency rows still returns true.
            _sb.Length = 0;
            _sb.AppendLine("SELECT   GTDSC_ISO_CODE  ");
            _sb.AppendLine("       , GTDSC_CAGE_CURRENCY_TYPE ");
            _sb.AppendLine("       , GTDSC_FILLS_AMOUNT ");
            _sb.AppendLine("       , GTDSC_CREDITS_AMOUNT ");
            _sb.AppendLine("       , GTDSC_DROP_AMOUNT ");
            _sb.AppendLine("  FROM   GAMING_TABLES_DEALER_SESSIONS_BY_CURRENCY ");
            _sb.AppendLine(" WHERE   GTDSC_DEALER_SESSION_ID    = @pGamingTableDealerSessionId");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt).Value = GT_Session.GamingTableDealerSessionId;

              using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
              {
                while (_sql_reader.Read())
                {
                  CurrencyIsoType _currency_type = new CurrencyIsoType();
                  GamingTablesDelearSessionsCurrencyType _currency_amount = new GamingTablesDelearSessionsCurrencyType();

                  // Get IsoCode + Type
                  _currency_type.IsoCode = _sql_reader.GetString(0);
                  _currency_type.Type = (CurrencyExchangeType)_sql_reader.GetInt32(1);

                  // Get Amount
                  _currency_amount.FillsAmount = _sql_reader.GetSqlMoney(2);
                  _currency_amount.CreditsAmount = _sql_reader.GetSqlMoney(3);
                  _currency_amount.DropAmount = _sql_reader.GetSqlMoney(4);
                }

              }
            }
          }
          // True covers both the loaded case and the newly inserted case.
          return true;
        } // (_openned || OpenSession)
      }
      catch (Exception _ex)
      {
        // Any exception is logged and turned into false. The out value stays the partly filled
        // instance, not null.
        Log.Exception(_ex);
      }

      return false;
    } // GetOrOpenSession

    //------------------------------------------------------------------------------
    // PURPOSE: Close GamingTablesDealerSession
    //
    //  PARAMS:
    //      - INPUT: 
    //            - SqlTransaction: DB Trasaction
    //
    // RETURNS: 
    //      - True: Session successfully closed
    //      - False: Impossible to close session
    //
    public Boolean CloseSession(SqlTransaction Trx)
    {
      StringBuilder _sb = new StringBuilder();

      try
      {
        // Step one stamps the finish time on this dealer session by id. If no row is updated, as
        // with an id of 0, the method returns false before the play rows are touched.
        _sb.AppendLine("UPDATE   GAMING_TABLES_DEALER_SESSIONS ");
        _sb.AppendLine("   SET   GTDS_FINISHED = @pFinished ");
        _sb.AppendLine(" WHERE   GTDS_DEALER_SESSION_ID = @pGamingTableDealerSessionId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt).Value = this.GamingTableDealerSessionId;
          _sql_cmd.Parameters.Add("@pFinished", SqlDbType.DateTime).Value = WGDB.Now;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        _sb.Length = 0;
        // Step two closes every open GT_PLAY_SESSIONS_BY_DEALER row of this user, not only those
        // of this table or table session. Its row count is ignored, so a dealer with no open play
        // rows still closes successfully.
        _sb.AppendLine("UPDATE   GT_PLAY_SESSIONS_BY_DEALER ");
        _sb.AppendLine("   SET   GPSD_FINISH = @pFinished ");
        _sb.AppendLine(" WHERE   GPSD_USER_ID = @pUserId ");
        _sb.AppendLine("	 AND   GPSD_FINISH IS NULL");


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = this.UserId;
          _sql_cmd.Parameters.Add("@pFinished", SqlDbType.DateTime).Value = WGDB.Now;

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Only the exception message is logged before false is returned. If step one already ran,
        // its update stays in Trx unless the caller rolls back.
        Log.Error(String.Format("Dealer CloseSession failed. {0}", _ex.Message));
      }

      return false;
    } // CloseSession

    //------------------------------------------------------------------------------
    // PURPOSE: Update session values
    //
    //  PARAMS:
    //      - INPUT: 
    //              - UpdateType
    //              - Amount
    //              - Trx      
    //
    // RETURNS: 
    //      - True: Session data have been updated correctly.
    //      - False: Imposible to update session amounts
    //
    public Boolean UpdateSession(GTDS_UPDATE_TYPE UpdateType, Currency Amount, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Currency _new_value= 0;

      _sb = new StringBuilder();

      try
      {
        // The SQL is built in three parts: UPDATE, then a SET and OUTPUT pair chosen by
        // UpdateType, then WHERE. OUTPUT INSERTED returns the column value after the increment, so
        // the object is synced without a second SELECT.
        _sb.AppendLine("    UPDATE   GAMING_TABLES_DEALER_SESSIONS ");

        switch (UpdateType)
        {
          case GTDS_UPDATE_TYPE.FillIn_Chips:
            // Amount is added, so a negative Amount subtracts. For example, a column holding 50
            // with Amount 20 becomes 70 in the row and in FillChipsAmount; with Amount -20 it
            // becomes 30.
            _sb.AppendLine("   SET   GTDS_FILLS_CHIPS_AMOUNT = GTDS_FILLS_CHIPS_AMOUNT + (@pAmount) ");
            _sb.AppendLine("OUTPUT   INSERTED.GTDS_FILLS_CHIPS_AMOUNT ");
            break;
          case GTDS_UPDATE_TYPE.FillOut_Chips:
            _sb.AppendLine("   SET   GTDS_CREDITS_CHIPS_AMOUNT = GTDS_CREDITS_CHIPS_AMOUNT + (@pAmount) ");
            _sb.AppendLine("OUTPUT   INSERTED.GTDS_CREDITS_CHIPS_AMOUNT ");
            break;
          case GTDS_UPDATE_TYPE.Drop_Chips:
            _sb.AppendLine("   SET   GTDS_DROP_CHIPS_AMOUNT = GTDS_DROP_CHIPS_AMOUNT + (@pAmount) ");
            _sb.AppendLine("OUTPUT   INSERTED.GTDS_DROP_CHIPS_AMOUNT ");
            break;
          case GTDS_UPDATE_TYPE.FillIn:
            _sb.AppendLine("   SET   GTDS_FILLS_AMOUNT = GTDS_FILLS_AMOUNT + (@pAmount) ");
            _sb.AppendLine("OUTPUT   INSERTED.GTDS_FILLS_AMOUNT ");
            break;
          case GTDS_UPDATE_TYPE.FillOut:
            _sb.AppendLine("   SET   GTDS_CREDITS_AMOUNT = GTDS_CREDITS_AMOUNT + (@pAmount) ");
            _sb.AppendLine("OUTPUT   INSERTED.GTDS_CREDITS_AMOUNT ");
            break;
          case GTDS_UPDATE_TYPE.Drop:
            _sb.AppendLine("   SET   GTDS_DROP_AMOUNT = GTDS_DROP_AMOUNT + (@pAmount) ");
            _sb.AppendLine("OUTPUT   INSERTED.GTDS_DROP_AMOUNT ");
            break;
          default:
            // An unknown UpdateType returns false before any SQL runs.
            return false;
        }
       
        // Filters by id only, so finished rows are updated as well. An id with no row gives no
        // OUTPUT row, and the method returns false.
        _sb.AppendLine("     WHERE   GTDS_DEALER_SESSION_ID = @pGamingTableDealerSessionId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt).Value = this.GamingTableDealerSessionId;
          // Amount.SqlMoney passes the value as SQL money.
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount.SqlMoney;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }
            _new_value = _sql_reader.GetSqlMoney(0);
          }
        }
        // Mirrors the first switch so the property for the updated column takes the value returned
        // by OUTPUT. The first switch has already returned for any other type.
        switch (UpdateType)
        {
          case GTDS_UPDATE_TYPE.FillIn_Chips:
            this.FillChipsAmount = _new_value;
            break;
          case GTDS_UPDATE_TYPE.FillOut_Chips:
            this.CreditChipsAmount = _new_value;
            break;
          case GTDS_UPDATE_TYPE.Drop_Chips:
            this.DropChipsAmount = _new_value;
            break;
          case GTDS_UPDATE_TYPE.FillIn:
            this.FillAmount = _new_value;
            break;
          case GTDS_UPDATE_TYPE.FillOut:
            this.CreditAmount = _new_value;
            break;
          case GTDS_UPDATE_TYPE.Drop:
            this.DropAmount = _new_value;
            break;
        }
        return true;
      }
      catch (Exception _ex)
      {
        // Errors are logged and give false. The in-memory amounts are set only after a successful
        // read, so they keep their earlier values.
        Log.Exception(_ex);
      }

      return false;
    } // UpdateSession

    //------------------------------------------------------------------------------
    // PURPOSE: Update session By Currency values
    //
    //  PARAMS:
    //      - INPUT: 
    //              - UpdateType
    //              - Amount
    //              - PlaysessionIsoType
    //              - Trx 
    //
    // RETURNS: 
    //      - True: Session data have been updated correctly.
    //      - False: Imposible to update session amounts
    //
    public Boolean UpdateSessionByCurrency(GTDS_UPDATE_TYPE UpdateType, Currency Amount, CurrencyIsoType PlaySessionIsoType, SqlTransaction Trx)
    {
      StringBuilder _sb = new StringBuilder();
      try
      {
        // Amount arrives in the play session's currency. Only the dealer session total is
        // converted to the national currency; the per-currency row gets the unconverted Amount.
        // For example, 100 of a foreign currency that exchanges to 90 national adds 90 to the
        // dealer total and 100 to that currency's row.
        Currency _national_amount = Amount;
        // When the ISO code already equals the national currency, no exchange call is made and
        // both updates use the same value.
        if (PlaySessionIsoType.IsoCode != CurrencyExchange.GetNationalCurrency())
        {
          _national_amount = WELVOLIA.CommonA.CurrencyExchange.GetExchange(_national_amount, PlaySessionIsoType.IsoCode, CurrencyExchange.GetNationalCurrency(), Trx);
        }

        // The total is updated first, and if that fails nothing else runs. Once it has succeeded,
        // a later failure returns false, but the total increment and the changed property remain,
        // the increment within Trx until the caller rolls back.
        if (!UpdateSession(UpdateType, _national_amount, Trx))
        {
          return false;
        }

        // Checks whether a row exists for this session, ISO code and currency type; those three
        // values together pick the per-currency row.
        Boolean _session_currency_exist = false;
        _sb.AppendLine(" SELECT    GTDSC_DEALER_SESSION_ID ");
        _sb.AppendLine("  FROM   GAMING_TABLES_DEALER_SESSIONS_BY_CURRENCY ");
        _sb.AppendLine(" WHERE   GTDSC_DEALER_SESSION_ID    = @pGamingTableDealerSessionId");
        _sb.AppendLine("   AND   GTDSC_ISO_CODE    = @pIsoCode");
        _sb.AppendLine("   AND   GTDSC_CAGE_CURRENCY_TYPE = @pType");      
        
        using(SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt).Value = this.GamingTableDealerSessionId;
          _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NChar).Value = PlaySessionIsoType.IsoCode;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = PlaySessionIsoType.Type;
        
          using(SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              _session_currency_exist = true;
            }            
          }
        }   
        
        // A missing row is inserted with all three amounts at 0, so the UPDATE below has a row to
        // add to.
        if (!_session_currency_exist)
        {
          _sb.Length = 0;
          _sb.AppendLine("INSERT INTO   GAMING_TABLES_DEALER_SESSIONS_BY_CURRENCY ");
          _sb.AppendLine("            ( GTDSC_DEALER_SESSION_ID ");
          _sb.AppendLine("            , GTDSC_ISO_CODE ");
          _sb.AppendLine("            , GTDSC_CAGE_CURRENCY_TYPE ");
          _sb.AppendLine("            , GTDSC_FILLS_AMOUNT ");
          _sb.AppendLine("            , GTDSC_CREDITS_AMOUNT ");
          _sb.AppendLine("            , GTDSC_DROP_AMOUNT) ");
          _sb.AppendLine("     VALUES ( @pGamingTableDealerSessionId ");
          _sb.AppendLine("            , @pIsoCode ");
          _sb.AppendLine("            , @pType ");
          _sb.AppendLine("            , @pFillsAmount ");
          _sb.AppendLine("            , @pCreditsAmount ");
          _sb.AppendLine("            , @pDropAmount )");
          _sb.AppendLine(" SET @pGamingTableDealerSessionId = SCOPE_IDENTITY() ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt).Value = this.GamingTableDealerSessionId;
            _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NChar).Value = PlaySessionIsoType.IsoCode;
            _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = PlaySessionIsoType.Type;
            _sql_cmd.Parameters.Add("@pFillsAmount", SqlDbType.Money).Value = 0;
            _sql_cmd.Parameters.Add("@pCreditsAmount", SqlDbType.Money).Value = 0;
            _sql_cmd.Parameters.Add("@pDropAmount", SqlDbType.Money).Value = 0;

            // Any result other than one inserted row returns false.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
          }
        }   
            
        _sb.Length = 0;
        _sb.AppendLine("    UPDATE   GAMING_TABLES_DEALER_SESSIONS_BY_CURRENCY ");

        // Chip and plain kinds share the per-currency columns. FillIn and FillIn_Chips both add to
        // GTDSC_FILLS_AMOUNT, and the credits and drop pairs work the same way.
        switch (UpdateType)
        {
          case GTDS_UPDATE_TYPE.FillIn_Chips:
            _sb.AppendLine("   SET   GTDSC_FILLS_AMOUNT = GTDSC_FILLS_AMOUNT + (@pAmount) ");
            break;
          case GTDS_UPDATE_TYPE.FillOut_Chips:
            _sb.AppendLine("   SET   GTDSC_CREDITS_AMOUNT = GTDSC_CREDITS_AMOUNT + (@pAmount) ");
            break;
          case GTDS_UPDATE_TYPE.Drop_Chips:
            _sb.AppendLine("   SET   GTDSC_DROP_AMOUNT = GTDSC_DROP_AMOUNT + (@pAmount) ");
            break;
          case GTDS_UPDATE_TYPE.FillIn:
            _sb.AppendLine("   SET   GTDSC_FILLS_AMOUNT = GTDSC_FILLS_AMOUNT + (@pAmount) ");
            break;
          case GTDS_UPDATE_TYPE.FillOut:
            _sb.AppendLine("   SET   GTDSC_CREDITS_AMOUNT = GTDSC_CREDITS_AMOUNT + (@pAmount) ");
            break;
          case GTDS_UPDATE_TYPE.Drop:
            _sb.AppendLine("   SET   GTDSC_DROP_AMOUNT = GTDSC_DROP_AMOUNT + (@pAmount) ");
            break;
          default:
            // Not reached for any type UpdateSession accepted, because UpdateSession already
            // returned false for the others.
            return false;
        }

        _sb.AppendLine(" WHERE   GTDSC_DEALER_SESSION_ID    = @pGamingTableDealerSessionId");
        _sb.AppendLine("   AND   GTDSC_ISO_CODE    = @pIsoCode");
        _sb.AppendLine("   AND   GTDSC_CAGE_CURRENCY_TYPE = @pType");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pGamingTableDealerSessionId", SqlDbType.BigInt).Value = this.GamingTableDealerSessionId;
          _sql_cmd.Parameters.Add("@pIsoCode", SqlDbType.NChar).Value = PlaySessionIsoType.IsoCode;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = PlaySessionIsoType.Type;
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Amount.SqlMoney;

          // Exactly one row must change. If more than one row shares the same session, ISO code
          // and type, the count is above one and false is returned.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateSessionByCurrency

    //------------------------------------------------------------------------------
    // PURPOSE: Get Play Session Information
    //
    //  PARAMS:
    //      - INPUT:
    //            - PlaySessionId: Session ID to get
    //            - SqlTransaction: DB Trasaction
    //
    //      - OUTPUT:
    //            - UserId: Dealer value
    //
    // RETURNS: 
    //      - True: Session successfully got
    //      - False: Impossible to get session
    //
    public static Boolean GetActivePlayerSession(out Int32 UserId, Int64 PlaySessionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Zero is the value the caller sees on a false return.
      UserId = 0;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   GPSD_USER_ID    ");
      _sb.AppendLine("  FROM   GT_PLAY_SESSIONS_BY_DEALER ");
      // Finds the dealer user on an open by-dealer row for the given play session. If several are
      // open, the first row read is used. There is no catch here, so SQL errors reach the caller.
      _sb.AppendLine(" WHERE   GPSD_PLAY_SESSION_ID = @pPlaySessionId");
      _sb.AppendLine("	 AND   GPSD_FINISH IS NULL");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

        using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
        {
          if (!_sql_reader.Read())
          {
            return false;
          }

          UserId = _sql_reader.GetInt32(0);
        }
      }

      return true;
    } // GetActivePlayerSession
  }
}
