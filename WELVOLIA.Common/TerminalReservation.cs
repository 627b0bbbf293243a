/*
 * Keeps terminal reservations in step across three places: the account's AC_EGM_RESERVED column,
 * the reservation columns and RESERVED_TERMINAL flag bit on TERMINALS, and history rows in
 * RESERVED_TERMINAL_TRANSACTION. Reserve runs an ordered chain of eligibility checks inside the
 * caller's transaction and then writes the account, the terminal, a history row and a pending
 * refresh event, in that order. Remove, Release, ReleaseAll and RemoveReserveFromUI undo the
 * account and terminal columns and close or restatus the history row. CheckStatus and
 * CheckExpiration read the flag bit, and the calendar queries read one Monday-to-Monday week of
 * GUI reservations. Most methods run on a SqlTransaction they are given and never commit it, so
 * committing or rolling back is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.PlaySafe;
using Bralavia.Logger;
using Bralavia.Database;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Stateless holder of static reservation operations and their nested result types; all state
  /// lives in the database and each call rebuilds its SQL text.
  /// </summary>
  public class TerminalReservation
  {

    /// <summary>
    /// Answer of CheckStatus for a terminal and account pair. It is built from the terminal's flag
    /// bit and TE_RESERVE_ACCOUNT_ID, not from the history table.
    /// </summary>
    public enum TerminalReservationStatus
    {
      /// <summary>
      /// Also what CheckStatus returns when the terminal row is missing or a query throws, so
      /// callers cannot tell those cases from a free terminal.
      /// </summary>
      NotReserved = 0,
      /// <summary>
      /// Flag bit set and TE_RESERVE_ACCOUNT_ID equals the asking account.
      /// </summary>
      ReservedByAccount = 1,
      /// <summary>
      /// Flag bit set, but the row count for this terminal with the asking account is not 1, so a
      /// NULL TE_RESERVE_ACCOUNT_ID also lands here.
      /// </summary>
      ReservedByAnotherAccount = 2,
      /// <summary>
      /// Flag bit clear on this terminal, but some terminal row has TE_RESERVE_ACCOUNT_ID equal to
      /// the account; CheckStatus then returns that terminal's id through ReservedTerminalId.
      /// </summary>
      AccountHasAnotherTerminalReserved = 3,
      UndefinedError = 9999
    }
    
    /// <summary>
    /// Shared row shape: Reserve fills TerminalID, AccountID and Level as a request for
    /// TerminalCanBeReserved, while ReservedTerminalsList fills TerminalID, AccountID and
    /// TerminalName from open history rows.
    /// </summary>
    public class ReservedTerminal
    {
      public Int32 TerminalID { get; set; }
      public Int64 AccountID { get; set; }
      public String TerminalName { get; set; }
      /// <summary>
      /// Account level copied from Reserve's AccountLevel argument.
      /// </summary>
      public Int32 Level { get; set; }
    }
    
    /// <summary>
    /// One calendar entry as read by the weekly GUI-reservation queries; the same history row can
    /// appear twice in the combined list, once per Type.
    /// </summary>
    public class ReserveTerminalForCalendar
    {
        public Int64 ReserveId { get; set; }
        public Int32 TerminalID { get; set; }
        public Int64 AccountId { get; set; }
        public String HolderName { get; set; }
        public String TerminalName { get; set; }
        /// <summary>
        /// Taken straight from RTT_START_RESERVED.
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Computed in SQL as start plus RTT_MINUTES_RESERVE; a 10:00 start with 30 minutes gives
        /// 10:30.
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Computed in SQL as RTT_EXPIRES minus RTT_MINUTES_RESERVE; an expiry of 18:00 with 45
        /// minutes gives 17:15.
        /// </summary>
        public DateTime StartDateExpired { get; set; }
        /// <summary>
        /// Taken straight from RTT_EXPIRES.
        /// </summary>
        public DateTime EndDateExpired { get; set; }
        public Int32 MinutesReserve { get; set; }
        /// <summary>
        /// Terminal when the row was found by terminal id and Account when found by account id.
        /// </summary>
        public ReserveTerminalForCalendarType Type { get; set; }
    }

    public class ProviderList
    {
      public Int32 [] Terminals { get; set; }
    }

    /// <summary>
    /// Response shape for the release paths and TerminalCanBeReserved. The release paths use Code 1
    /// for success and -1 for failure, while TerminalCanBeReserved uses 1 and 2.
    /// </summary>
    public class ReservedTerminalResponse
    {
      public Int32 Code { get; set; }
      public String Message { get; set; }
      /// <summary>
      /// Whether the operation ran; TerminalCanBeReserved sets it true in both of its outcomes.
      /// </summary>
      public Boolean Success { get; set; }
      /// <summary>
      /// The answer itself, for example whether the terminal can be reserved, read by Reserve
      /// together with Success.
      /// </summary>
      public Boolean Result { get; set; }
      /// <summary>
      /// Filled by ReleaseAll with released names, then a "|" and the failed names when there are
      /// any.
      /// </summary>
      public String MessageExtended { get; set; } 
      public String XmlProviderList { get; set; }
                        
    }
        
    /// <summary>
    /// Out value of Reserve. The two coin-in strings are already formatted in the national currency
    /// and are filled only with MinimumCoinInNotReached.
    /// </summary>
    public class ReserveTerminalResultData
    {
      public ReserveTerminalResult ErrorCode { get; set; }
      public string MinimumCoinIn { get; set; }
      public string CurrentCoinIn { get; set; }
    }

    /// <summary>
    /// Outcome codes of Reserve, turned into user text by GetErrorMessage. Reserve returns true
    /// together with any of these when a rule refused the request, and false when a database step
    /// failed.
    /// </summary>
    public enum ReserveTerminalResult
    {
      /// <summary>
      /// Only code that Reserve sets after all writes succeed.
      /// </summary>
      Ok = 0,
      UnknownError = 1,
      /// <summary>
      /// Set by ManageReservedByAccount when the terminal's flag bit is set, whoever holds it.
      /// </summary>
      AlreadyReserved = 2,
      NoTrackDataAccount = 3,
      /// <summary>
      /// Used both when the account holds another terminal and the general parameter forbids
      /// switching, and when any account row already points at this terminal.
      /// </summary>
      AccountHasAlreadyAReservation = 4,
      AccountHasNoSessionOnTerminal = 5,
      TerminalOnAnothersAccountSession = 6,
      /// <summary>
      /// Set when the terminal has no TERMINAL_GROUPS row of the CASHDESK_USER element type at all.
      /// </summary>
      TerminalNotReservable = 7,
      /// <summary>
      /// Set when no enabled RESERVED_TERMINAL_CONFIGURATION row matches the account's holder
      /// level.
      /// </summary>
      AccountCantReserve = 8,
      MinimumCoinInNotReached = 9,
      /// <summary>
      /// Set when the terminal has no TERMINAL_GROUPS row whose element id equals the account
      /// level; GetErrorMessage shows it with the AccountCantReserve text.
      /// </summary>
      MinimumLevelRequired = 10, 
      /// <summary>
      /// Returned before any query runs, when reservation is switched off.
      /// </summary>
      ReservationNotEnabled = 999
    }

    /// <summary>
    /// Starting value of ExpirationMinutes in GetMaxMinutesAndCoinInConfigFromAccount; it is what
    /// callers see in the out value when the configuration row is missing or the query throws.
    /// </summary>
    private const Int32 DEFAULT_MINUTES_RESERVED = 10;

    /// <summary>
    /// Tells which weekly query produced a calendar entry.
    /// </summary>
    public enum ReserveTerminalForCalendarType
    {
        Terminal = 0,
        Account = 1
    }

    /// <summary>
    /// Tries to reserve TerminalId for AccountId inside SqlTrx. Checks run in a fixed order and the
    /// first one that refuses returns true with its code in ErrorData. A false return means a
    /// database step failed or an exception occurred; rows written before that point stay in SqlTrx
    /// and only the caller's rollback removes them. ExpirationMinutes reports the configured
    /// reservation length on success.
    /// </summary>
    public static bool Reserve(Int32 TerminalId, Int64 AccountId, Int32 AccountLevel, out ReserveTerminalResultData ErrorData, out Int32 ExpirationMinutes, SqlTransaction SqlTrx)
    {
      int _num_rows;
      decimal _coin_in_minimum;
      decimal _current_coin_in;
      ReservedTerminalResponse _response;

      // Early false returns that do not set their own code, such as several open sessions or an
      // exception before the configuration lookup, leave this UnknownError in place.
      ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.UnknownError };
      ExpirationMinutes = 0;

      try
      {

        // Checked first, so a disabled feature never touches the database and still counts as a
        // completed call.
        if (!WELVOLIA.CommonA.Misc.IsTerminalReservationEnabled())
        {
          ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.ReservationNotEnabled };
          return true;
        }

        // Only asks whether the terminal belongs to any CASHDESK_USER group; the level-specific
        // check follows.
        _response = TerminalCanBeReserved(new ReservedTerminal()
        {
          TerminalID = TerminalId,
          AccountID = AccountId,
          Level = AccountLevel
        }, SqlTrx);
        
        // TerminalCanBeReserved reports Success true on both outcomes, so in practice Result
        // decides this branch.
        if(!_response.Success || !_response.Result)
        {
          ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.TerminalNotReservable };
          return true;
        }

        // Requires an exact match between TG_ELEMENT_ID and the account level, not a minimum. An
        // account of level 3 on a terminal grouped only for levels 2 and 4 gets
        // MinimumLevelRequired.
        StringBuilder _terminal_has_allow_reserve_sb = new StringBuilder();
        _terminal_has_allow_reserve_sb.Append("SELECT  TG_TERMINAL_ID                        ");
        _terminal_has_allow_reserve_sb.Append("FROM    TERMINAL_GROUPS                       ");
        _terminal_has_allow_reserve_sb.Append("WHERE   TG_TERMINAL_ID    = @pTerminalID      ");
        _terminal_has_allow_reserve_sb.Append("AND     TG_ELEMENT_ID     = @pLevel           "); 
        _terminal_has_allow_reserve_sb.Append("AND     TG_ELEMENT_TYPE   = @pElementType     ");
          
        using (SqlCommand _sql_cmd = new SqlCommand(_terminal_has_allow_reserve_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalID", SqlDbType.BigInt).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pLevel", SqlDbType.BigInt).Value = AccountLevel;
          _sql_cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = (EXPLOIT_ELEMENT_TYPE)EXPLOIT_ELEMENT_TYPE.CASHDESK_USER;
          // ExecuteScalar returns null when no row matches, which is the refusal case.
          if (_sql_cmd.ExecuteScalar() == null)
          {
            ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.MinimumLevelRequired };

            return true;
          }
        }

        // Checks if another account has an open session on terminal

        StringBuilder _sb_check_exist_session = new StringBuilder();

        _sb_check_exist_session.AppendLine("SELECT   COUNT(*)                                   ");
        _sb_check_exist_session.AppendLine("  FROM   PLAY_SESSIONS                              ");
        _sb_check_exist_session.AppendLine(" WHERE   PS_STATUS      =  @pPlaySessionStatusOpened");
        _sb_check_exist_session.AppendLine("   AND   PS_TERMINAL_ID =  @pTerminalId             ");
        _sb_check_exist_session.AppendLine("   AND   PS_ACCOUNT_ID  != @pAccountID              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_check_exist_session.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionStatusOpened", SqlDbType.Int).Value = PlaySessionStatus.Opened;
          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;

          // COUNT(*) always yields one int row, so the cast has a value even when no session
          // exists.
          _num_rows = (int)_sql_cmd.ExecuteScalar();

          // Any open session by a different account blocks the reservation, whatever the asking
          // account is doing.
          if (_num_rows != 0)
          {
            ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.TerminalOnAnothersAccountSession };

            return true;
          }
        }

        // Outside TITO mode the account must itself be playing on the terminal with exactly one
        // open session; in TITO mode this check is skipped and the coin-in lookup below may find
        // no session and use zero.
        if (!TITO.Utils.IsTitoMode())
        {
          StringBuilder _sb_account_has_session_on_terminal = new StringBuilder();

          _sb_account_has_session_on_terminal.AppendLine("SELECT   COUNT(*)                                  ");
          _sb_account_has_session_on_terminal.AppendLine("  FROM   PLAY_SESSIONS                             ");
          _sb_account_has_session_on_terminal.AppendLine(" WHERE   PS_STATUS      = @pPlaySessionStatusOpened");
          _sb_account_has_session_on_terminal.AppendLine("   AND   PS_TERMINAL_ID = @pTerminalId             ");
          _sb_account_has_session_on_terminal.AppendLine("   AND   PS_ACCOUNT_ID  = @pAccountID              ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb_account_has_session_on_terminal.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pPlaySessionStatusOpened", SqlDbType.Int).Value = PlaySessionStatus.Opened;
            _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;
            _num_rows = (int)_sql_cmd.ExecuteScalar();

            // No open session of this account on this terminal: a refusal, returned as a completed
            // call.
            if (_num_rows == 0)
            {
              ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.AccountHasNoSessionOnTerminal };

              return true;
            }

            // More than one open session for the same pair is treated as an inconsistent state:
            // logged, and false is returned with ErrorData still UnknownError.
            if (_num_rows > 1)
            {
              Log.Warning(String.Format("Error reserving Terminal [TerminalID: {0} - AccountId: {1}]:  The account has several open play sessions on the terminal!", TerminalId, AccountId));
              return false;
            }
          }
        }

        //Action for ReservedByAccount.
        if (ManageReservedByAccount(TerminalId, AccountId, ref ErrorData, SqlTrx))
        {
          // ManageReservedByAccount returns true only after it has put a refusal code in
          // ErrorData. A false return means go on, possibly after it has already released the
          // account's reservation on another terminal.
          return true;
        }

        // Check to see if the terminal is already reserved by an account

        StringBuilder _sb_account_has_already_a_reservation = new StringBuilder();

        // Counts accounts of any holder whose AC_EGM_RESERVED points at this terminal, so a stale
        // account column blocks the terminal even when the terminal's flag bit is clear.
        _sb_account_has_already_a_reservation.AppendLine("SELECT   COUNT(*)                      ");
        _sb_account_has_already_a_reservation.AppendLine("  FROM   ACCOUNTS                      ");
        _sb_account_has_already_a_reservation.AppendLine(" WHERE   AC_EGM_RESERVED = @pTerminalId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_account_has_already_a_reservation.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;

          _num_rows = (int)_sql_cmd.ExecuteScalar();

          if (_num_rows > 0)
          {
            ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.AccountHasAlreadyAReservation };

            return true;
          }
        }

        // Get Maximum reserve time and coin in needed from defined data for account level
        if (!GetMaxMinutesAndCoinInConfigFromAccount(AccountId, SqlTrx, out ExpirationMinutes, out _coin_in_minimum, out ErrorData))
        {
          // A missing configuration or a failed lookup ends the call with false; ErrorData then
          // carries whatever GetMaxMinutesAndCoinInConfigFromAccount put there.
          return false;
        }

        // Stays zero when no open session row exists, so any positive configured minimum then
        // refuses the reservation.
        _current_coin_in = 0;

        StringBuilder _sb_account_has_coins = new StringBuilder();
        // The newest open session of this account on this terminal, by highest PS_PLAY_SESSION_ID,
        // supplies the played amount compared against the minimum.
        _sb_account_has_coins.AppendLine("  SELECT   TOP 1 PS_PLAYED_AMOUNT                        ");
        _sb_account_has_coins.AppendLine("    FROM   PLAY_SESSIONS                                 ");
        _sb_account_has_coins.AppendLine("   WHERE   PS_STATUS      =  @pPlaySessionStatusOpened   ");
        _sb_account_has_coins.AppendLine("     AND   PS_TERMINAL_ID =  @pTerminalId                ");
        _sb_account_has_coins.AppendLine("     AND   PS_ACCOUNT_ID  =  @pAccountID                 ");
        _sb_account_has_coins.AppendLine("ORDER BY   PS_PLAY_SESSION_ID DESC                       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_account_has_coins.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionStatusOpened", SqlDbType.Int).Value = PlaySessionStatus.Opened;
          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;

          if (_sql_cmd.ExecuteScalar() != null)
          {
            _current_coin_in = (decimal)_sql_cmd.ExecuteScalar();
          }
        }

        // Check to see if the minimum in requirement is met
        if (_current_coin_in < _coin_in_minimum)
        {
          // Strict comparison, so equal amounts pass. With a minimum of 500 and 320 played, both
          // amounts are formatted in the national currency, and GetErrorMessage later shows the
          // minimum.
          ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.MinimumCoinInNotReached, CurrentCoinIn = Currency.Format(_current_coin_in, CurrencyExchange.GetNationalCurrency()).ToString(), MinimumCoinIn = Currency.Format(_coin_in_minimum, CurrencyExchange.GetNationalCurrency()).ToString() };
          return true;
        }

        // Reserve account column

        if (!ReserveUpdateAccount(TerminalId, AccountId, SqlTrx))
        {
          // Writes begin here. The account is written first, then the terminal, then history, then
          // the event, and each failure returns false with the earlier writes still pending in
          // SqlTrx.
          return false;
        }

        // Reserve columns en terminal table
        if (!ReserveUpdateTerminal(TerminalId, AccountId, WGDB.Now.AddMinutes(ExpirationMinutes), SqlTrx))
        {
          // The terminal's expiry is WGDB.Now plus the configured minutes, so 15 minutes at 20:00
          // gives 20:15. CheckExpiration later compares that stored value with the server's
          // GetDate().
          return false;
        }

        //Insert Reserved Terminal Transaction
        if (!ReserveInsert(TerminalId, AccountId, WGDB.Now, DateTime.MinValue, ExpirationMinutes, WELVOLIA.Common.ReservedTerminal.ReserveType.PlayerOnTerminal, ExpirationMinutes, SqlTrx))
        {
          // Opens the history row as PlayerOnTerminal with ExpirationMinutes in both
          // RTT_MAX_MINUTES and RTT_MINUTES_RESERVE. CheckExistReserveTerminalInDate measures
          // player rows by RTT_MAX_MINUTES.
          return false;
        }

        //Insert Event
        if (!PlaySafeBusinessLogic.InsertPendingEvent(TerminalId, PlaySafeCommon.Events.RefreshStatus, SqlTrx))
        {
          // Queues a RefreshStatus event for the terminal in the same transaction, so it only
          // takes effect if the caller commits.
          return false;
        }

        // Only reached when every check passed and all four writes reported success.
        ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.Ok };

        return true;

      }
      catch (Exception ex)
      {
        // Exceptions are logged and turned into the false return below; they never propagate to
        // the caller.
        Log.Exception(ex);
        Log.Warning("Exception throw: Error reserving Terminal . TerminalID: " + TerminalId);
      }

      return false;
    }

    /// <summary>
    /// Runs before any reservation write. It first releases the account's newest lapsed or canceled
    /// reservation, then classifies the terminal with CheckStatus. True means a refusal code is now
    /// in ErrorData; false means Reserve may continue.
    /// </summary>
    private static Boolean ManageReservedByAccount(Int32 TerminalId, Int64 AccountId, ref ReserveTerminalResultData _error_data, SqlTransaction SqlTrx)
    {
      Int32 _reservedTerminalId;

      // Must come before CheckStatus. Releasing clears terminal columns left behind by a lapsed or
      // canceled reservation, which CheckStatus would otherwise read as the account holding
      // another terminal.
      ReleaseLastLapsedOrCanceledReservation(AccountId, SqlTrx);

      switch (CheckStatus(TerminalId, AccountId, out _reservedTerminalId, SqlTrx))
      {
        // A terminal whose flag is set is refused even when the asking account already holds it.
        case TerminalReservationStatus.ReservedByAccount:
        case TerminalReservationStatus.ReservedByAnotherAccount:
          _error_data = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.AlreadyReserved };
          return true;

        // Switching is allowed only when the Terminal/AllowStartCardSessionWithAnotherReserve
        // general parameter is true; it defaults to false when not configured.
        case TerminalReservationStatus.AccountHasAnotherTerminalReserved:
          if (!GeneralParam.GetBoolean("Terminal", "AllowStartCardSessionWithAnotherReserve", false))
          {
            _error_data = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.AccountHasAlreadyAReservation };
            return true;
          }

          // The old terminal's reservation is closed as Completed and that terminal gets its own
          // refresh event; the method then returns false so Reserve goes on to reserve the new
          // terminal.
          Remove(_reservedTerminalId, SqlTrx, WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed);
          PlaySafeBusinessLogic.InsertPendingEvent(_reservedTerminalId, PlaySafeCommon.Events.RefreshStatus, SqlTrx);
          break;
      }

      return false;
    }

    /// <summary>
    /// Looks up the reservation length and minimum coin-in for the account's holder level by
    /// joining ACCOUNTS to RESERVED_TERMINAL_CONFIGURATION, considering only rows with RTC_ENABLED
    /// = 1. Returns true only when a row was found; false also on exception.
    /// </summary>
    public static Boolean GetMaxMinutesAndCoinInConfigFromAccount(Int64 AccountId, SqlTransaction SqlTrx, out Int32 ExpirationMinutes, out decimal CoinIn, out ReserveTerminalResultData ErrorData)
    {
      // Out values are set before the query, so a failure still hands back 10 minutes and zero
      // coin-in.
      ExpirationMinutes = DEFAULT_MINUTES_RESERVED;
      CoinIn = 0;
      ErrorData = new ReserveTerminalResultData();

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.Append("     SELECT   RTC_MINUTES                        ");
        _sb.Append("            , RTC_COIN_IN                        ");
        _sb.Append("       FROM   ACCOUNTS                           ");
        _sb.Append(" INNER JOIN   RESERVED_TERMINAL_CONFIGURATION    ");
        _sb.Append("         ON   AC_HOLDER_LEVEL = RTC_HOLDER_LEVEL ");
        _sb.Append("      WHERE   AC_ACCOUNT_ID = @pAccountId        ");
        _sb.Append("        AND   RTC_ENABLED = @pEnabled            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.Text;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pEnabled", SqlDbType.Int).Value = 1;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read if several match. A row whose RTC_MINUTES is NULL counts
            // as no configuration.
            if (_reader.Read() && !_reader.IsDBNull(0))
            {
              ExpirationMinutes = _reader.GetInt32(0);
              CoinIn = _reader.GetDecimal(1);
              _reader.Close();
            }
            else
            {
              // Missing configuration is the one case that sets a specific code here.
              ErrorData = new ReserveTerminalResultData { ErrorCode = ReserveTerminalResult.AccountCantReserve };
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Points the account's AC_EGM_RESERVED at the terminal. It succeeds only when exactly one
    /// account row was updated, so an unknown AccountId gives false.
    /// </summary>
    public static Boolean ReserveUpdateAccount(Int32 TerminalId, Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb_reserve_accounts_field = new StringBuilder();

        _sb_reserve_accounts_field.AppendLine("UPDATE   ACCOUNTS                      ");
        _sb_reserve_accounts_field.AppendLine("   SET   AC_EGM_RESERVED = @pTerminalId");
        _sb_reserve_accounts_field.AppendLine(" WHERE   AC_ACCOUNT_ID   = @pAccountID ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_reserve_accounts_field.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Warning(String.Format("Exception throw: Error on ReserveUpdateAccount. TerminalID: {0} - AccountId: {1}", TerminalId, AccountId));
      }
      return false;
    }

    /// <summary>
    /// Marks the terminal as reserved: the flag bit is ORed in, and the holder and expiry columns
    /// are set. It succeeds only when exactly one terminal row was updated.
    /// </summary>
    public static Boolean ReserveUpdateTerminal(Int32 TerminalId, Int64 AccountId, DateTime ExpirationDate, SqlTransaction SqlTrx)
    {
      try
      {
        // Reserve all assigned columns into the terminals table

        StringBuilder _sb_reserve_terminals_table_and_columns = new StringBuilder();

        _sb_reserve_terminals_table_and_columns.AppendLine("UPDATE   TERMINALS                                ");
        // Bitwise OR keeps every other flag bit as it was, and setting a bit that is already set
        // changes nothing.
        _sb_reserve_terminals_table_and_columns.AppendLine("   SET   TE_SAS_FLAGS |=  @pReserveTerminalFlag   ");
        _sb_reserve_terminals_table_and_columns.AppendLine("       , TE_RESERVE_ACCOUNT_ID = @pAccountID      ");
        _sb_reserve_terminals_table_and_columns.AppendLine("       , TE_RESERVATION_EXPIRES = @pExpirationDate");
        _sb_reserve_terminals_table_and_columns.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_reserve_terminals_table_and_columns.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pReserveTerminalFlag", SqlDbType.Int, 4).Value = (int)SAS_FLAGS.RESERVED_TERMINAL;
          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pExpirationDate", SqlDbType.DateTime).Value = ExpirationDate;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Warning(String.Format("Exception throw: Error on ReserveUpdateTerminal. TerminalID: {0} - AccountId: {1} - ExpirationDate: {2}", TerminalId, AccountId, ExpirationDate));
      }
      return false;
    }

    /// <summary>
    /// Opens a PlayerOnTerminal history row starting now with RTT_MINUTES_RESERVE 0. Message gets
    /// the resource text on success or an exception's text; it stays empty when ReserveInsert
    /// itself reports false.
    /// </summary>
    public static Boolean ReserveInsertFromTerminal(Int32 TerminalId, Int64 AccountId, Int32 ExpirationMinutes, SqlTransaction SqlTrx, out String Message)
    {
      Message = String.Empty;
      try
      {
        if (!ReserveInsert(TerminalId, AccountId, WGDB.Now, DateTime.MinValue, ExpirationMinutes, WELVOLIA.Common.ReservedTerminal.ReserveType.PlayerOnTerminal, 0, SqlTrx))
        {
          return false;
        }

        Message = Resource.String("STR_RESERVATION_MSG_INSERT_IN_RESERVED_TERMINAL_CONFIG_OK");
        return true;
      }
      catch (Exception _ex)
      {
        Message = _ex.Message;
      }

      return false;
    }

    /// <summary>
    /// Appends one history row with status Reserved and returns true whatever the affected row
    /// count; false only on exception. RTT_END_RESERVED is not written, and Remove and
    /// ReservedTerminalsList treat a NULL end as an open reservation.
    /// </summary>
    public static Boolean ReserveInsert(Int32 TerminalId, Int64 AccountId, System.DateTime Start, System.DateTime End, Int32 ExpirationMinutes, WELVOLIA.Common.ReservedTerminal.ReserveType ReserveType, Int32 MinutesReserve, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   RESERVED_TERMINAL_TRANSACTION ");
        _sb.AppendLine("            ( RTT_ACCOUNT_ID                ");
        _sb.AppendLine("            , RTT_TERMINAL_ID               ");
        _sb.AppendLine("            , RTT_START_RESERVED            ");
        _sb.AppendLine("            , RTT_START_UTC                 ");
        _sb.AppendLine("            , RTT_MAX_MINUTES               ");
        _sb.AppendLine("            , RTT_STATUS                    ");
        _sb.AppendLine("            , RTT_TYPE                      ");
        _sb.AppendLine("            , RTT_MINUTES_RESERVE )         ");
        _sb.AppendLine("     VALUES                                 ");
        _sb.AppendLine("            ( @pAccountID                   ");
        _sb.AppendLine("            , @pTerminalID                  ");
        _sb.AppendLine("            , @pStartReserved               ");
        _sb.AppendLine("            , @pStartUtc                    ");
        _sb.AppendLine("            , @pMaxMinutes                  ");
        _sb.AppendLine("            , @pStatus                      ");
        _sb.AppendLine("            , @pType                        ");
        _sb.AppendLine("            , @pMinutesReserve )            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {

          _sql_cmd.CommandType = CommandType.Text;

          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalID", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pStartReserved", SqlDbType.DateTime).Value = Start;
          // DateTime.ToUniversalTime treats a value of unspecified kind as local time, so the UTC
          // column depends on the kind of Start the caller passes.
          _sql_cmd.Parameters.Add("@pStartUtc", SqlDbType.DateTime).Value = Start.ToUniversalTime();
          _sql_cmd.Parameters.Add("@pMaxMinutes", SqlDbType.Int).Value = ExpirationMinutes;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Reserved;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = ReserveType;
          _sql_cmd.Parameters.Add("@pMinutesReserve", SqlDbType.Int).Value = MinutesReserve;

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Overwrites every field of one history row selected by TransactionId. The end columns are
    /// written only when End is not DateTime.MinValue, so passing MinValue leaves any existing end
    /// values untouched.
    /// </summary>
    public static Boolean ReserveUpdate(Int64 TransactionId, Int32 TerminalId, Int64 AccountId, System.DateTime Start, System.DateTime End, Int32 ExpirationMinutes, WELVOLIA.Common.ReservedTerminal.ReservedStatusType ReservedStatusType, WELVOLIA.Common.ReservedTerminal.ReserveType ReserveType, Int32 MinutesReserve, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   RESERVED_TERMINAL_TRANSACTION         ");
        _sb.AppendLine("    SET   RTT_ACCOUNT_ID      = @pAccountID      ");
        _sb.AppendLine("        , RTT_TERMINAL_ID     = @pTerminalID     ");
        _sb.AppendLine("        , RTT_START_RESERVED  = @pStartReserved  ");
        _sb.AppendLine("        , RTT_START_UTC       = @pStartUtc       ");
        _sb.AppendLine("        , RTT_MAX_MINUTES     = @pMaxMinutes     ");
        _sb.AppendLine("        , RTT_STATUS          = @pStatus         ");
        _sb.AppendLine("        , RTT_TYPE            = @pType           ");
        _sb.AppendLine("        , RTT_MINUTES_RESERVE = @pMinutesRserve  ");

        // The SQL text and the parameter list must use the same condition, or the command would
        // reference parameters that were never added.
        if(End != DateTime.MinValue)
        {
          _sb.AppendLine("        , RTT_END_RESERVED    = @pEndReserved    ");
          _sb.AppendLine("        , RTT_END_UTC         = @pEndUtc         ");
          _sb.AppendLine("        , RTT_TOTAL_MINUTES   = @pTotalMinutes   ");
        }

        _sb.AppendLine("  WHERE   RTT_TRANSACTION_ID  = @pTrasnactionId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {

          _sql_cmd.CommandType = CommandType.Text;

          _sql_cmd.Parameters.Add("@pTrasnactionId", SqlDbType.BigInt).Value = TransactionId;
          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalID", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pStartReserved", SqlDbType.DateTime).Value = Start;
          _sql_cmd.Parameters.Add("@pStartUtc", SqlDbType.DateTime).Value = Start.ToUniversalTime();
          _sql_cmd.Parameters.Add("@pMaxMinutes", SqlDbType.Int).Value = ExpirationMinutes;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ReservedStatusType;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = ReserveType;
          _sql_cmd.Parameters.Add("@pMinutesRserve", SqlDbType.Int).Value = MinutesReserve;

          if (End != DateTime.MinValue)
          {
            _sql_cmd.Parameters.Add("@pEndReserved", SqlDbType.DateTime).Value = End;
            _sql_cmd.Parameters.Add("@pEndUtc", SqlDbType.DateTime).Value = End.ToUniversalTime();
            // Whole-minute spans convert directly: Start 10:00 and End 11:30 give 90.
            _sql_cmd.Parameters.Add("@pTotalMinutes", SqlDbType.Int).Value = (End - Start).TotalMinutes;
          }

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Closes by terminal only: ReserveId 0 makes the full overload update every open history row
    /// of the terminal instead of one row.
    /// </summary>
    public static Boolean Remove(Int32 TerminalId, SqlTransaction SqlTrx, WELVOLIA.Common.ReservedTerminal.ReservedStatusType Type = WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed)
    {
      return Remove(TerminalId, 0, SqlTrx, Type);
    }

    /// <summary>
    /// Releases a terminal. It clears any account pointing at it, then the terminal's flag and
    /// columns, then closes history: one row through CloseReserve when ReserveId is positive,
    /// otherwise all open rows of the terminal. Only the first two steps can make it return false;
    /// failures while closing history are logged and it still returns true.
    /// </summary>
    public static Boolean Remove(Int32 TerminalId, Int64 ReserveId, SqlTransaction SqlTrx, WELVOLIA.Common.ReservedTerminal.ReservedStatusType Type = WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed)
    {
      StringBuilder _sb;
      DateTime _start_date;

      _start_date = DateTime.MinValue;

      try
      {
        // Succeeds even when no account pointed at the terminal.
        if (!RemoveReserveToAccount(TerminalId, SqlTrx))
        {
          return false;
        }

        // Fails when the terminal row does not exist; the account column cleared just before stays
        // cleared within SqlTrx.
        if (!RemoveReserveToTerminal(TerminalId, SqlTrx))
        {
          return false;
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Warning("Exception throw: Error on CleanReserve. TerminalID: " + TerminalId);
        return false;
      }

      // Get Start Date
      _sb = new StringBuilder();
      // Start of the terminal's open history row, used only by the update path below. With several
      // open rows, the first row read supplies the date.
      _sb.Append("SELECT         RTT_START_RESERVED                      ");
      _sb.Append("  FROM         RESERVED_TERMINAL_TRANSACTION           ");
      _sb.Append(" WHERE         RTT_TERMINAL_ID   = @pTerminalId        ");
      _sb.Append("   AND         RTT_END_RESERVED IS NULL                ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.Text;

          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // _start_date stays DateTime.MinValue when there is no open row; the update below then
            // matches no rows, so that value is never stored.
            if (_reader.Read())
            {
              if (!_reader.IsDBNull(0))
              {
                _start_date = _reader.GetDateTime(0);
                _reader.Close();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Warning("Exception throw: Error on CleanReserve during getting start date from transaction. TerminalID: " + TerminalId);
      }

      // With a positive ReserveId, CloseReserve computes the total minutes in SQL, and the start
      // date read above is not used.
      if(ReserveId > 0)
      {
        CloseReserve(ReserveId, SqlTrx, Type);
      }      
      else
      { 
        // Update Reserved Terminal Transaction
        _sb = new StringBuilder();
        // Closes every still-open history row of the terminal with the given status, using the
        // time WGDB.Now returns as the end time.
        _sb.Append("UPDATE   RESERVED_TERMINAL_TRANSACTION           ");
        _sb.Append("   SET                                           ");
        _sb.Append("         RTT_END_RESERVED  =  @pEndReserved      ");
        _sb.Append("        ,RTT_END_UTC       =  @pEndUtc           ");
        _sb.Append("        ,RTT_TOTAL_MINUTES =  @pTotalMinutes     ");
        _sb.Append("        ,RTT_STATUS        =  @pStatus           ");
        _sb.Append(" WHERE   RTT_TERMINAL_ID   =  @pTerminalId       ");
        _sb.Append("   AND   RTT_END_RESERVED  IS NULL               ");

        try
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.CommandType = CommandType.Text;

            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
            _sql_cmd.Parameters.Add("@pEndReserved", SqlDbType.DateTime).Value = WGDB.Now;
            _sql_cmd.Parameters.Add("@pEndUtc", SqlDbType.DateTime).Value = WGDB.Now.ToUniversalTime();
            // The cast truncates: a start of 14:05:00 ended at 14:47:50 gives 42.83 minutes,
            // stored as 42.
            _sql_cmd.Parameters.Add("@pTotalMinutes", SqlDbType.Int).Value = (Int32)(WGDB.Now - _start_date).TotalMinutes;
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Type;

            _sql_cmd.ExecuteNonQuery();
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          Log.Warning("Exception throw: Error on CleanReserve during updating transaction data. TerminalID: " + TerminalId);
        }
      }
      // Reached also when reading the start date or updating history threw, since those failures
      // are only logged.
      return true;
    }

    /// <summary>
    /// Closes one history row by id with the end time, status and total minutes, and returns true
    /// even when no row has that id.
    /// </summary>
    public static Boolean CloseReserve(Int64 ReserveId, SqlTransaction SqlTrx, WELVOLIA.Common.ReservedTerminal.ReservedStatusType Type = WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.Append(" UPDATE   RESERVED_TERMINAL_TRANSACTION                                             ");
        _sb.Append("    SET   RTT_END_RESERVED   =  @pEndReserved                                       ");
        _sb.Append("        , RTT_END_UTC        =  @pEndUtc                                            ");
        // DATEDIFF(minute) counts minute boundaries crossed rather than elapsed time, so 10:59:50
        // to 11:00:10 gives 1, and 11:00:00 to 11:00:59 gives 0.
        _sb.Append("        , RTT_TOTAL_MINUTES  =  DATEDIFF(minute, RTT_START_RESERVED, @pEndReserved) ");
        _sb.Append("        , RTT_STATUS         =  @pStatus                                            ");
        _sb.Append("  WHERE   RTT_TRANSACTION_ID =  @pReserveId                                         ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.Text;

          _sql_cmd.Parameters.Add("@pReserveId", SqlDbType.BigInt).Value = ReserveId;
          _sql_cmd.Parameters.Add("@pEndReserved", SqlDbType.DateTime).Value = WGDB.Now;
          _sql_cmd.Parameters.Add("@pEndUtc", SqlDbType.DateTime).Value = WGDB.Now.ToUniversalTime();
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Type;
          _sql_cmd.ExecuteNonQuery();
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Warning(String.Format("Exception throw: Error on CleanReserve during updating transaction data. ReserveId: {0}", ReserveId));
      }

      return false;
    }

    /// <summary>
    /// Clears AC_EGM_RESERVED on every account that points at the terminal; zero matching accounts
    /// still counts as success.
    /// </summary>
    public static Boolean RemoveReserveToAccount(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   ACCOUNTS                         ");
        _sb.AppendLine("   SET   AC_EGM_RESERVED = NULL           ");
        _sb.AppendLine(" WHERE   AC_EGM_RESERVED = @pTerminalId   ");

        // Remove the reserved from account
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    }

    /// <summary>
    /// Clears the terminal's flag bit, holder and expiry. Unlike the account step, it requires
    /// exactly one updated row and returns false otherwise.
    /// </summary>
    public static Boolean RemoveReserveToTerminal(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   TERMINALS                                                  ");
        // ANDing with the complement of the flag mask clears only that bit; convert(int) makes the
        // complement work on an int, matching the column's bit layout.
        _sb.AppendLine("   SET   TE_SAS_FLAGS &= ~(convert (int, @pReserveTerminalFlag))    ");
        _sb.AppendLine("       , TE_RESERVE_ACCOUNT_ID  = NULL                              ");
        _sb.AppendLine("       , TE_RESERVATION_EXPIRES = NULL                              ");
        _sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId                              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pReserveTerminalFlag", SqlDbType.Int, 4).Value = (int)SAS_FLAGS.RESERVED_TERMINAL;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;
          // Remove the reserved
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    }

    // PURPOSE: Remove the reserve by account.
    //  PARAMS:
    //      - INPUT:
    //         - TerminalId
    //          - AccountId
    // RETURNS:
    //      - True with database query was succesfully, false on error
    public static Boolean RemoveReserveToAccountWithAccount(Int32 TerminalId, Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   ACCOUNTS                         ");
        _sb.AppendLine("   SET   AC_EGM_RESERVED = NULL           ");
        _sb.AppendLine(" WHERE   AC_EGM_RESERVED = @pTerminalId   ");
        // The extra account filter leaves the column alone when a different account points at the
        // terminal; zero updated rows still returns true.
        _sb.AppendLine(" AND   AC_ACCOUNT_ID = @pAccountId   ");

        // Remove the reserved from account
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.Int, 4).Value = AccountId;
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    }

    // PURPOSE: Remove the reserve by account.
    //  PARAMS:
    //      - INPUT:
    //         - TerminalId
    //          - AccountId
    // RETURNS:
    //      - True with database query was succesfully, false on error
    public static Boolean RemoveReserveToTerminalWithAccount(Int32 TerminalId, Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   TERMINALS                                                  ");
        _sb.AppendLine("   SET   TE_SAS_FLAGS &= ~(convert (int, @pReserveTerminalFlag))    ");
        _sb.AppendLine("       , TE_RESERVE_ACCOUNT_ID  = NULL                              ");
        _sb.AppendLine("       , TE_RESERVATION_EXPIRES = NULL                              ");
        _sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId                              ");
        // The account filter means the flag bit and columns stay as they are when another account
        // holds the terminal. There is no row-count check, so a non-match is still success.
        _sb.AppendLine(" AND   TE_RESERVE_ACCOUNT_ID = @pAccountlId                              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pReserveTerminalFlag", SqlDbType.Int, 4).Value = (int)SAS_FLAGS.RESERVED_TERMINAL;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pAccountlId", SqlDbType.Int, 4).Value = AccountId;
          // Remove the reserved
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    }

    /// <summary>
    /// Sets only RTT_STATUS on one history row. The end and total columns are left as they are, so
    /// a row with a NULL end still counts as open for Remove.
    /// </summary>
    public static Boolean ChangeStatusReserve(Int64 ReserveId, WELVOLIA.Common.ReservedTerminal.ReservedStatusType ReservedStatusType, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.Append("UPDATE   RESERVED_TERMINAL_TRANSACTION        ");
        _sb.Append("   SET   RTT_STATUS          =  @pStatus      ");
        _sb.Append(" WHERE   RTT_TRANSACTION_ID  =  @pReserveId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.CommandType = CommandType.Text;

          _sql_cmd.Parameters.Add("@pReserveId", SqlDbType.BigInt).Value = ReserveId;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = ReservedStatusType;
          _sql_cmd.ExecuteNonQuery();
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    }

    /// <summary>
    /// Cancels one reservation from the user interface in its own DB_TRX. For a current reservation
    /// it first clears the account and terminal columns; for a future one it only changes the
    /// history status. Commit is reached only after every step succeeds, and every failure gives
    /// Code -1 with the terminal name in the message.
    /// </summary>
    public static ReservedTerminalResponse RemoveReserveFromUI(Int64 ReserveId, Int32 TerminalId, String TerminalName, WELVOLIA.Common.ReservedTerminal.ReservedStatusType ReservedStatusType, Boolean IsFutureReserve)
    {

      try
      {

        using (DB_TRX _db = new DB_TRX())
        {
          // A future reservation has not yet written the account or terminal columns, so only its
          // history row is touched.
          if (!IsFutureReserve)
          {
            if (!RemoveReserveToAccount(TerminalId, _db.SqlTransaction))
            {
              return new ReservedTerminalResponse()
              {
                Code = -1,
                Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_NOT_RELEASED", TerminalName),
                Result = false,
                Success = false
              };
            }


            if (!RemoveReserveToTerminal(TerminalId, _db.SqlTransaction))
            {
              return new ReservedTerminalResponse()
              {
                Code = -1,
                Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_NOT_RELEASED", TerminalName),
                Result = false,
                Success = false
              };
            }
          }

          // Restatuses the row without setting its end time.
          if (!ChangeStatusReserve(ReserveId, ReservedStatusType, _db.SqlTransaction))
          {
            return new ReservedTerminalResponse()
            {
              Code = -1,
              Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_NOT_RELEASED", TerminalName),
              Result = false,
              Success = false
            };
          }

          // Single commit point: all three updates become visible together or none do.
          _db.Commit();

        }

        return new ReservedTerminalResponse()
        {
          Code = 1,
          Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_RELEASED", TerminalName),
          Result = true,
          Success = true
        };

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Reached only through the catch, for example when DB_TRX or a resource lookup throws.
      return new ReservedTerminalResponse()
      {
        Code = -1,
        Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_NOT_RELEASED", TerminalName),
        Result = false,
        Success = false
      };
    }

    /// <summary>
    /// Releases one terminal with Remove as Completed. Without SqlTrx it opens its own connection
    /// and transaction and commits and closes them before returning; a supplied transaction is left
    /// for the caller to finish.
    /// </summary>
    public static ReservedTerminalResponse Release(Int32 TerminalId, SqlTransaction SqlTrx = null)
    {
      ReservedTerminalResponse _response;
      SqlConnection _sql_connection = null;

      if (SqlTrx == null)
      {
        _sql_connection = WGDB.Connection();
        SqlTrx = _sql_connection.BeginTransaction();
      }

      Object[] _terminal_name = new Object[1];
      // The name is read before the release and passed as the format argument of the message.
      // GetTerminalName does not catch, so a failure there propagates out of Release.
      _terminal_name[0] = GetTerminalName(TerminalId, SqlTrx);

      if (Remove(TerminalId, SqlTrx, WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed))
      {

        _response = new ReservedTerminalResponse()
        {
          Code = 1,
          Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_RELEASED", _terminal_name),
          Result = true,
          Success = true
        };

      }
      else
      {

        _response = new ReservedTerminalResponse()
        {
          Code = -1,
          Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_NOT_RELEASED", _terminal_name),
          Result = false,
          Success = false
        };

      }

      // Only the transaction opened here is committed; _sql_connection is non-null exactly in that
      // case.
      if (_sql_connection != null)
      {
        try
        {   
          SqlTrx.Commit();
          _sql_connection.Close();
        }
        catch (Exception ex)
        {
          // A commit or close failure is logged and the response built above is still returned.
          Log.Exception(ex);
        }
        finally
        {
          _sql_connection = null;
        }
      }

      return _response;
    }

    /// <summary>
    /// Releases every terminal that has an open history row, one Remove per terminal, and reports
    /// which names succeeded and which failed. The transaction is handled the same way as in
    /// Release. The response always has Code 1 and Success true; failures show only in the texts.
    /// </summary>
    public static ReservedTerminalResponse ReleaseAll(SqlTransaction SqlTrx = null)
    {
      ReservedTerminalResponse _response;
      StringBuilder _sb_result;
      List<ReservedTerminal> _terminal_list;
      List<String> _terminals_ok = new List<String>();
      List<String> _terminals_ko = new List<String>();
      StringBuilder _sb_messages;

      SqlConnection _sql_connection = null;

      if (SqlTrx == null)
      {
        _sql_connection = WGDB.Connection();
        SqlTrx = _sql_connection.BeginTransaction();
      }

      _response = new ReservedTerminalResponse();
      _sb_result = new StringBuilder();
      _sb_messages = new StringBuilder();      
      _terminal_list = new List<ReservedTerminal>();
      // Reads open rows with status 1 joined to TERMINALS, so a terminal with several open rows is
      // listed, and released, once per row.
      _terminal_list = ReservedTerminalsList(SqlTrx);

      if(_terminal_list.Count > 0)
      {
        foreach (ReservedTerminal _Reserved in _terminal_list)
        {
          if (Remove(_Reserved.TerminalID, SqlTrx, WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed))
          {
            _terminals_ok.Add(_Reserved.TerminalName);
          }
          else
          {
            _terminals_ko.Add(_Reserved.TerminalName);
          }
        }        

        if (_terminals_ok.Count > 0)
        {

          // Joins the names with commas: a comma follows each name that differs from the list's
          // last name. T1, T2, T3 gives "T1,T2,T3".
          foreach (string _var in _terminals_ok)
          {
            _sb_result.Append(_var);

            if(!_var.Equals(_terminals_ok[_terminals_ok.Count - 1]))
            {
              _sb_result.Append(",");
            }
          }
        }

        if (_terminals_ko.Count > 0)
        {
          // The "|" separator is added only when something failed, and the OK and KO lines are
          // split on it. Released T1 and T2 with T3 failing gives "T1,T2|T3"; if nothing was
          // released it is "|T3" and the OK line is empty.
          _sb_result.Append("|");


          foreach (string _var in _terminals_ko)
          {
            _sb_result.Append(_var);

            if (!_var.Equals(_terminals_ko[_terminals_ko.Count - 1]))
            {
              _sb_result.Append(","); 
            }
          }

          _sb_messages.AppendLine(Resource.String("STR_RESERVATION_MSG_SOME_TERMINALS_RELEASED"));
          _sb_messages.AppendLine("OK: " + _sb_result.ToString().Split('|')[0].ToString());
          _sb_messages.AppendLine("KO: " + _sb_result.ToString().Split('|')[1].ToString());
        }
        else
        {
          // Every listed terminal was released, so MessageExtended holds only the comma-joined
          // released names.
          _sb_messages.Append(Resource.String("STR_RESERVATION_MSG_ALL_TERMINALS_RELEASED"));
        }

      }
      else
      {
        // Nothing open to release: only the message is set and MessageExtended stays empty.
        _sb_messages.Append(Resource.String("STR_RESERVATION_MSG_ALL_TERMINALS_NOT_SELECTED"));
      }
      _response = new ReservedTerminalResponse()
      {
        Code = 1,
        Message = _sb_messages.ToString(),
        Success = true,
        MessageExtended = _sb_result.ToString()
      };

      if (_sql_connection != null)
      {
        try
        {
          SqlTrx.Commit();
          _sql_connection.Close();
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
        finally
        {
          _sql_connection = null;
        }
      }
      return _response;
    }

    /// <summary>
    /// Convenience overload for callers that have only a code; the coin-in strings are then null.
    /// </summary>
    public static string GetErrorMessage(ReserveTerminalResult MsgErrorCode)
    {
      return GetErrorMessage(new ReserveTerminalResultData { ErrorCode = MsgErrorCode });
    }

    /// <summary>
    /// Turns a ReserveTerminalResult into resource text. Ok and unexpected codes give an empty
    /// string, and unexpected codes are also logged. MinimumCoinInNotReached is the only case that
    /// formats a value into the text.
    /// </summary>
    public static string GetErrorMessage(ReserveTerminalResultData ErrorData)
    {
      string _message = "";

      switch (ErrorData.ErrorCode)
      {
        case ReserveTerminalResult.Ok:
          _message = "";
          break;

        case ReserveTerminalResult.UnknownError:
          _message = Resource.String("STR_RESERVE_TERMINAL_UNKNOWN_ERROR");
          break;

        case ReserveTerminalResult.AlreadyReserved:
          _message = Resource.String("STR_RESERVE_TERMINAL_ALREADY_RESERVED_ERROR");
          break;

        case ReserveTerminalResult.NoTrackDataAccount:
          _message = Resource.String("STR_RESERVE_TERMINAL_NO_TRACK_DATA_ACCOUNT");
          break;

        case ReserveTerminalResult.AccountHasAlreadyAReservation:
          _message = Resource.String("STR_RESERVE_TERMINAL_ACCOUNT_HAS_ALREADY_A_RESERVATION");
          break;

        case ReserveTerminalResult.AccountHasNoSessionOnTerminal:
          _message = Resource.String("STR_RESERVE_TERMINAL_ACCOUNT_HAS_NO_OPEN_PLAYSESSION");
          break;

        case ReserveTerminalResult.TerminalOnAnothersAccountSession:
          _message = Resource.String("STR_RESERVE_TERMINAL_TERMINAL_ON_ANOTHER_ACCOUNT_SESSION");
          break;

        case ReserveTerminalResult.TerminalNotReservable:
          _message = Resource.String("STR_RESERVE_TERMINAL_TERMINAL_NOT_ABLE_TO_RESERVE");
          break;

        case ReserveTerminalResult.AccountCantReserve:
          _message = Resource.String("STR_RESERVE_TERMINAL_ACCOUNT_NOT_ABLE_TO_RESERVE");
          break;

        case ReserveTerminalResult.MinimumCoinInNotReached:
          // Uses the formatted minimum that Reserve stored; the current amount in ErrorData is not
          // shown.
          _message = Resource.String("STR_RESERVE_TERMINAL_RESERVATION_COIN_IN_NOT_REACHED"
                                  , ErrorData.MinimumCoinIn);
          break;

        case ReserveTerminalResult.ReservationNotEnabled:
          _message = Resource.String("STR_RESERVE_TERMINAL_RESERVATION_NOT_ENABLED");
          break;

        case ReserveTerminalResult.MinimumLevelRequired:
          _message = Resource.String("STR_RESERVE_TERMINAL_ACCOUNT_NOT_ABLE_TO_RESERVE");
          break;

        default:
          Log.Warning("Unexpected TerminalReserveResult code: " + ErrorData.ErrorCode);
          _message = "";
          break;
      }

      // Resource texts hold a literal backslash followed by n. Each such pair becomes
      // Environment.NewLine, so "Line1\nLine2" as stored prints on two lines.
      _message = _message.Replace("\\n", Environment.NewLine);

      return _message;
    }

    // PURPOSE: Release the last lapsed or canceled terminal reservation of the account.
    //  PARAMS:
    //      - INPUT:
    //        - AccountId
    public static void ReleaseLastLapsedOrCanceledReservation(Int64 AccountId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        
        _sb = new StringBuilder();
        // Takes the newest history row of the account, by highest transaction id, with one of the
        // five listed statuses, but only while the account's AC_EGM_RESERVED still points at that
        // row's terminal. TOP 1 makes the list below hold at most one entry.
        _sb.AppendLine("SELECT TOP 1 RTT_TERMINAL_ID, RTT_TRANSACTION_ID, RTT_STATUS           ");
        _sb.AppendLine("FROM RESERVED_TERMINAL_TRANSACTION                                     ");
        _sb.AppendLine("INNER JOIN ACCOUNTS ON RTT_ACCOUNT_ID = AC_ACCOUNT_ID                  ");
        _sb.AppendLine("WHERE RTT_ACCOUNT_ID = @pAccountID                                     ");
        _sb.AppendLine("AND RTT_STATUS IN (@pStatusReserved, @pStatusLapsed, @pStatusCanceledFromGUIUser, @pStatusCanceledFromPlayer, @pStatusCanceledFromSystem) ");
        _sb.AppendLine("AND AC_EGM_RESERVED = RTT_TERMINAL_ID                                  ");
        _sb.AppendLine("ORDER BY RTT_TRANSACTION_ID DESC                                       ");

        int _terminal_id;
        Int64 _transaction_id;
        WELVOLIA.Common.ReservedTerminal.ReservedStatusType _status;

        IList<TerminalToReleaseDto> _Terminals;

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pStatusReserved", SqlDbType.Int).Value = (int)WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Reserved;
          _sql_cmd.Parameters.Add("@pStatusLapsed", SqlDbType.Int).Value = (int)WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Lapsed;
          _sql_cmd.Parameters.Add("@pStatusCanceledFromGUIUser", SqlDbType.Int).Value = (int)WELVOLIA.Common.ReservedTerminal.ReservedStatusType.CanceledFromGUIUser;
          _sql_cmd.Parameters.Add("@pStatusCanceledFromPlayer", SqlDbType.Int).Value = (int)WELVOLIA.Common.ReservedTerminal.ReservedStatusType.CanceledFromPlayer;
          _sql_cmd.Parameters.Add("@pStatusCanceledFromSystem", SqlDbType.Int).Value = (int)WELVOLIA.Common.ReservedTerminal.ReservedStatusType.CanceledFromSystem;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Rows are collected before any Remove runs because the reader must be closed before
            // other commands can use the same connection.
            _Terminals = new List<TerminalToReleaseDto>();
            while (_reader.Read())
            {
              _terminal_id = _reader.GetInt32(_reader.GetOrdinal("RTT_TERMINAL_ID"));
              _transaction_id = _reader.GetInt64(_reader.GetOrdinal("RTT_TRANSACTION_ID"));
              _status = (WELVOLIA.Common.ReservedTerminal.ReservedStatusType)_reader.GetInt32(_reader.GetOrdinal("RTT_STATUS"));

              _Terminals.Add(new TerminalToReleaseDto()
              {
                Terminal = _terminal_id,
                Status = _status,
                Transaction = _transaction_id
              });
            }
            _reader.Close();
          }
        }

        if( _Terminals.Count > 0 )
        {
          foreach (var _Terminal in _Terminals)
          {
            // A still-Reserved newest row is kept, so an active reservation is never released
            // here.
            if(_Terminal.Status != WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Reserved)
            {
              // Remove clears the account and terminal columns and, when the transaction id is
              // positive, closes that row through CloseReserve while keeping its own status. A
              // Lapsed row for terminal 7, for example, frees terminal 7 and stays Lapsed with an
              // end time.
              Remove(_Terminal.Terminal, _Terminal.Transaction, SqlTrx, _Terminal.Status);
            }
          }
        }
        
      }
      catch (Exception ex)
      {
        // Failures are logged only; the caller, ManageReservedByAccount, continues as if the
        // release had run.
        Log.Exception(ex);
        Log.Warning("Exception throw: Error on ReleaseReservedTerminalByAccount. AccountId: " + AccountId);
      }               
    }
           
    /// <summary>
    /// Same as the full overload but discards the history status.
    /// </summary>
    public static TerminalReservationStatus CheckStatus(Int32 TerminalId, Int64 AccountId, out Int32 ReservedTerminalId, SqlTransaction SqlTrx)
    {
      WELVOLIA.Common.ReservedTerminal.ReservedStatusType _status;

      return CheckStatus(TerminalId, AccountId, out ReservedTerminalId, out _status, SqlTrx);

    }

    /// <summary>
    /// Classifies the terminal for the account from the terminal's flag bit and
    /// TE_RESERVE_ACCOUNT_ID. Before that, it reports in ReservedStatusType the status of the
    /// terminal's newest history row, or Unknown when there is none. An exception gives
    /// NotReserved, and whatever out values were already set are kept.
    /// </summary>
    public static TerminalReservationStatus CheckStatus(Int32 TerminalId, Int64 AccountId, out Int32 ReservedTerminalId, out WELVOLIA.Common.ReservedTerminal.ReservedStatusType ReservedStatusType, SqlTransaction SqlTrx)
    {
      TerminalReservationStatus _status;
      _status = TerminalReservationStatus.NotReserved;
      ReservedTerminalId = 0;
      ReservedStatusType = WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Unknown;

      try
      {
        // Get last reservation status
        StringBuilder _sb = new StringBuilder();
        // Newest row by highest transaction id; its status is only reported back and does not
        // affect the returned classification.
        _sb.AppendLine("SELECT TOP 1 (RTT_STATUS) ");
        _sb.AppendLine("FROM RESERVED_TERMINAL_TRANSACTION  ");
        _sb.AppendLine("WHERE RTT_TERMINAL_ID = @pTerminalId  ");
        _sb.AppendLine("ORDER BY RTT_TRANSACTION_ID DESC    ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              var _type = _reader.GetInt32(_reader.GetOrdinal("RTT_STATUS"));
              ReservedStatusType = (WELVOLIA.Common.ReservedTerminal.ReservedStatusType)_type ;
            }
            _reader.Close();
          }
        }

        Int32 _sas_flags;
        
        StringBuilder _terminal_data_sb = new StringBuilder();

        _terminal_data_sb.AppendLine("   SELECT   TE_SAS_FLAGS                  ");
        _terminal_data_sb.AppendLine("     FROM   TERMINALS                     ");
        _terminal_data_sb.AppendLine("    WHERE   TE_TERMINAL_ID = @pTerminalId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_terminal_data_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // No such terminal: NotReserved, with ReservedStatusType already taken from history.
            if (!_reader.Read())
            {
              return TerminalReservationStatus.NotReserved;
            }
            _sas_flags = _reader.GetInt32(_reader.GetOrdinal("TE_SAS_FLAGS"));
            _reader.Close();
          }
        }

        if( Terminal.SASFlagActived(_sas_flags, SAS_FLAGS.RESERVED_TERMINAL) )
        {
          StringBuilder _terminal_reserved_sb = new StringBuilder();

          _terminal_reserved_sb.AppendLine("SELECT   COUNT(*)                           ");
          _terminal_reserved_sb.AppendLine("  FROM   TERMINALS                          ");
          _terminal_reserved_sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId      ");
          _terminal_reserved_sb.AppendLine("   AND   TE_RESERVE_ACCOUNT_ID = @pAccountID");

          using (SqlCommand _sql_cmd = new SqlCommand(_terminal_reserved_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;
            // Exactly one matching row means this account holds the terminal; any other count,
            // including a NULL holder, is classed as another account.
            if ((int)_sql_cmd.ExecuteScalar() == 1)
            {
              _status = TerminalReservationStatus.ReservedByAccount;
            }
            else
            {
              _status = TerminalReservationStatus.ReservedByAnotherAccount;
            }
          }
        }
        else
        {
          // Not reserved for this terminal, check if the account has another terminal reserved
          StringBuilder _has_teminal_reserved_sb = new StringBuilder();

          // Without ORDER BY, which terminal is returned when the account holds several is not
          // fixed by the query.
          _has_teminal_reserved_sb.AppendLine("SELECT   TOP 1 TE_TERMINAL_ID               ");
          _has_teminal_reserved_sb.AppendLine("  FROM   TERMINALS                          ");
          _has_teminal_reserved_sb.AppendLine(" WHERE   TE_RESERVE_ACCOUNT_ID = @pAccountID");

          using (SqlCommand _sql_cmd = new SqlCommand(_has_teminal_reserved_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = AccountId;
            
            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                ReservedTerminalId = _reader.GetInt32(_reader.GetOrdinal("TE_TERMINAL_ID"));
                _status = TerminalReservationStatus.AccountHasAnotherTerminalReserved;
              }
              _reader.Close();
            }
          }
        }

        return _status;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Warning("Exception throw: Error on CheckReservationStatus. TerminalID: " + TerminalId);
      }

      return TerminalReservationStatus.NotReserved;
    }

    /// <summary>
    /// True only when the terminal's flag bit is set and TE_RESERVATION_EXPIRES is earlier than the
    /// server's GetDate(). A missing terminal, a clear bit, a NULL or future expiry, and an
    /// exception all give false.
    /// </summary>
    public static Boolean CheckExpiration(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _terminal_data_sb = new StringBuilder();

        _terminal_data_sb.AppendLine("   SELECT   TE_SAS_FLAGS                  ");
        _terminal_data_sb.AppendLine("     FROM   TERMINALS                     ");
        _terminal_data_sb.AppendLine("    WHERE   TE_TERMINAL_ID = @pTerminalId ");

        Int32 _sas_flags;

        using (SqlCommand _sql_cmd = new SqlCommand(_terminal_data_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }
            _sas_flags = _reader.GetInt32(_reader.GetOrdinal("TE_SAS_FLAGS"));
            _reader.Close();
          }
        }

        if (Terminal.SASFlagActived(_sas_flags, SAS_FLAGS.RESERVED_TERMINAL))
        {
          StringBuilder _sb = new StringBuilder();

          _sb.AppendLine("SELECT   COUNT(*)                           ");
          _sb.AppendLine("  FROM   TERMINALS                          ");
          _sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId      ");
          // A NULL expiry never satisfies the comparison, so a reserved terminal without an expiry
          // is never reported as expired.
          _sb.AppendLine("   AND   TE_RESERVATION_EXPIRES < GetDate() ");

          // Have a reservation
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int, 4).Value = TerminalId;

            return ((int)_sql_cmd.ExecuteScalar() == 1);
          }

        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Warning("Exception throw: Error on CheckReserveExpiration. TerminalID: " + TerminalId);
      }
      return false;
    }

    /// <summary>
    /// Counts Reserved rows on the terminal whose period overlaps StartDate to EndDate. GUI
    /// reservations last their own RTT_MINUTES_RESERVE, and player reservations last
    /// RTT_MAX_MINUTES. IsBusy stays true when the query fails.
    /// </summary>
    public static Boolean CheckExistReserveTerminalInDate(Int64 ReserveId, Int32 TerminalId, System.DateTime StartDate, System.DateTime EndDate, SqlTransaction SqlTrx, out Boolean IsBusy)
    {
      IsBusy = true;

      try
      {
        StringBuilder _sb = new StringBuilder();

        // Intervals are half-open. A GUI row starting at 10:00 for 60 minutes conflicts with a
        // request for 10:30–11:30 but not with 11:00–12:00, because start plus minutes must be
        // strictly after the requested start. Only rows with status Reserved count.
        _sb.Append(" SELECT   COUNT(1)                                                               ");
        _sb.Append("   FROM   RESERVED_TERMINAL_TRANSACTION                                          ");
        _sb.Append("  WHERE   RTT_TERMINAL_ID = @pTerminalID                                         ");
        _sb.Append("    AND ( (RTT_START_RESERVED < @pEndDate                                        ");
        _sb.Append("    AND   DATEADD(MINUTE, RTT_MINUTES_RESERVE, RTT_START_RESERVED) > @pStartDate ");
        _sb.Append("    AND   RTT_TYPE = @pTypeGUI )                                                 ");
        _sb.Append("     OR ( RTT_START_RESERVED < @pEndDate                                         ");
        _sb.Append("    AND   DATEADD(MINUTE, RTT_MAX_MINUTES, RTT_START_RESERVED) > @pStartDate     ");
        _sb.Append("    AND   RTT_TYPE = @pTypeTerminal ))                                           ");
        _sb.Append("    AND   RTT_STATUS = @pStatus                                                  ");

        // Any ReserveId of -1 or more excludes that row, so editing a reservation does not collide
        // with itself; callers checking a new reservation pass a value below zero.
        if (ReserveId > -1)
        {
          _sb.Append("    AND   RTT_TRANSACTION_ID <> @pReserveId      ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.Text;

          _cmd.Parameters.Add("@pTerminalID", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pStartDate", SqlDbType.DateTime).Value = StartDate;
          _cmd.Parameters.Add("@pEndDate", SqlDbType.DateTime).Value = EndDate;
          _cmd.Parameters.Add("@pTypeGUI", SqlDbType.Int).Value = WELVOLIA.Common.ReservedTerminal.ReserveType.GUIUser;
          _cmd.Parameters.Add("@pTypeTerminal", SqlDbType.Int).Value = WELVOLIA.Common.ReservedTerminal.ReserveType.PlayerOnTerminal;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Reserved;

          if (ReserveId > -1)
          {
            _cmd.Parameters.Add("@pReserveId", SqlDbType.BigInt).Value = ReserveId;
          }

          // IsBusy is set when at least one row matches; a count of zero leaves it false.
          IsBusy = (int)_cmd.ExecuteScalar() > 0 ? true : false;
        }

        // True means the count ran; the answer itself is in IsBusy.
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Called while handling a terminal message. It uses the cached TerminalInfo.SASFlags to skip
    /// the database when the bit is clear. When CheckExpiration in SqlTrx reports expiry, the
    /// release runs in a separate DB_TRX that is committed only if Remove succeeds. Returns false
    /// only on exception.
    /// </summary>
    public static Boolean ManageReserveFromWCP_MsgGetParameters(Boolean TerminalLoaded, ref Terminal.TerminalInfo TerminalInfo, SqlTransaction SqlTrx)
    {
      try
      {
        //   All messages will call here to check if the terminal reservation has expired.
        if (Terminal.SASFlagActived(TerminalInfo.SASFlags, SAS_FLAGS.RESERVED_TERMINAL))
        {
          if (CheckExpiration(TerminalInfo.TerminalId, SqlTrx))
          {
            using (DB_TRX _db = new DB_TRX())
            {
              if (Remove(TerminalInfo.TerminalId, _db.SqlTransaction, WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed))
              {
                _db.Commit();
              }
            }

            // Clears the bit in the caller's TerminalInfo, passed by ref, so later handling of the
            // same message sees the terminal as free.
            TerminalInfo.SASFlags &= ~(int)SAS_FLAGS.RESERVED_TERMINAL;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Builds one week's calendar by reading the terminal's GUI reservations and then the
    /// account's, both in one DB_TRX that is never committed because it only reads. A reservation
    /// matching both filters appears twice, once per Type; if either read fails the method returns
    /// false with any rows already added.
    /// </summary>
    public static Boolean GetReservesOnWeekForCalendar(Int32 TerminalId, Int64 AccountId, DateTime Date, out List<ReserveTerminalForCalendar> Reserves)
    {
      Reserves = new List<ReserveTerminalForCalendar>();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          List<ReserveTerminalForCalendar> _terminal_reserves;
          if (!GetReservesOnWeekFromTerminalForCalendar(TerminalId, Date, _db_trx.SqlTransaction, out _terminal_reserves))
          {
            return false;
          }

          Reserves.AddRange(_terminal_reserves);

          List<ReserveTerminalForCalendar> _account_reserves;
          if (!GetReservesOnWeekFromAccountForCalendar(AccountId, Date, _db_trx.SqlTransaction, out _account_reserves))
          {
            return false;
          }

          Reserves.AddRange(_account_reserves);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns the terminal's GUI-type reservations whose start falls in the Monday-to-Monday week
    /// containing Date, joined to terminal name and holder name; inner joins drop rows whose
    /// terminal or account is missing.
    /// </summary>
    public static Boolean GetReservesOnWeekFromTerminalForCalendar(Int32 TerminalId, DateTime Date, SqlTransaction SqlTrx, out List<ReserveTerminalForCalendar> Reserves)
    {
      Reserves = new List<ReserveTerminalForCalendar>();

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.Append("     SELECT   RTT_TRANSACTION_ID                                                                ");
        _sb.Append("            , RTT_TERMINAL_ID                                                                   ");
        _sb.Append("            , TERMINALNAME                                                                      ");
        _sb.Append("            , RTT_START_RESERVED                                                                ");
        _sb.Append("            , DATEADD(MINUTE, RTT_MINUTES_RESERVE, RTT_START_RESERVED) AS END_DATE              ");
        _sb.Append("            , RTT_MINUTES_RESERVE                                                               ");
        _sb.Append("            , RTT_ACCOUNT_ID                                                                    ");
        _sb.Append("            , AC_HOLDER_NAME                                                                    ");
        _sb.Append("            , dateadd(minute, - rtt_minutes_reserve, RTT_EXPIRES) AS RTT_EXPIRES_START          ");
        _sb.Append("            , RTT_EXPIRES                                                                       ");
        _sb.Append("       FROM   RESERVED_TERMINAL_TRANSACTION                                                     ");
        _sb.Append(" INNER JOIN   VIEW_TERMINALS                                                                    ");
        _sb.Append("         ON   TERMINALID = RTT_TERMINAL_ID                                                      ");
        _sb.Append(" INNER JOIN   ACCOUNTS                                                                          ");
        _sb.Append("         ON   AC_ACCOUNT_ID = RTT_ACCOUNT_ID                                                    ");
        // SQL Server day 0 falls on a Monday, so flooring the day count to a multiple of 7 gives
        // Monday 00:00 of Date's week. A Wednesday gives the Monday two days earlier.
        _sb.Append("      WHERE   RTT_START_RESERVED >= DATEADD(DAY, DATEDIFF(DAY, 0, @pDate) / 7 * 7, 0)           ");
        // Starting from day 6 and the day before Date, this expression yields the following Monday
        // 00:00. Monday, Wednesday and Sunday of one week all map to the next Monday, so the
        // window holds exactly seven days.
        _sb.Append("        AND   RTT_START_RESERVED < DATEADD(DAY, DATEDIFF(DAY, 6, @pDate - 1) / 7 * 7 + 7, 7)    ");
        _sb.Append("        AND   RTT_TERMINAL_ID = @pTerminalId                                                    ");
        _sb.Append("        AND   RTT_TYPE = @pType                                                                 ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.Text;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
          _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = WELVOLIA.Common.ReservedTerminal.ReserveType.GUIUser;

          _cmd.CommandType = CommandType.Text;
          SqlDataReader _reader = _cmd.ExecuteReader();

          while (_reader.Read())
          {
            // Direct casts throw on a NULL value, for example a NULL RTT_EXPIRES. The catch then
            // returns false, and Reserves keeps the rows added before that.
            Reserves.Add(new ReserveTerminalForCalendar()
            {
              ReserveId = (Int64)_reader["RTT_TRANSACTION_ID"],
              TerminalID = (Int32)_reader["RTT_TERMINAL_ID"],
              TerminalName = (String)_reader["TERMINALNAME"],
              StartDate = (DateTime)_reader["RTT_START_RESERVED"],
              EndDate = (DateTime)_reader["END_DATE"],
              StartDateExpired = (DateTime)_reader["RTT_EXPIRES_START"],
              EndDateExpired = (DateTime)_reader["RTT_EXPIRES"],
              MinutesReserve = (Int32)_reader["RTT_MINUTES_RESERVE"],
              AccountId = (Int64)_reader["RTT_ACCOUNT_ID"],
              HolderName = (String)_reader["AC_HOLDER_NAME"],
              Type = ReserveTerminalForCalendarType.Terminal
            });
          }

          _reader.Close();
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Same weekly window and columns as the terminal query, filtered by account instead and tagged
    /// Account. Rows already returned by the terminal query come back again here when the account
    /// matches.
    /// </summary>
    public static Boolean GetReservesOnWeekFromAccountForCalendar(Int64 AccountId, DateTime Date, SqlTransaction SqlTrx, out List<ReserveTerminalForCalendar> Reserves)
    {

      Reserves = new List<ReserveTerminalForCalendar>();

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.Append("     SELECT   RTT_TRANSACTION_ID                                                                ");
        _sb.Append("            , RTT_TERMINAL_ID                                                                   ");
        _sb.Append("            , TERMINALNAME                                                                      ");
        _sb.Append("            , RTT_START_RESERVED                                                                ");
        _sb.Append("            , DATEADD(MINUTE, RTT_MINUTES_RESERVE, RTT_START_RESERVED) AS END_DATE              ");
        _sb.Append("            , RTT_MINUTES_RESERVE                                                               ");
        _sb.Append("            , RTT_ACCOUNT_ID                                                                    ");
        _sb.Append("            , AC_HOLDER_NAME                                                                    ");
        _sb.Append("            , dateadd(minute, - rtt_minutes_reserve, RTT_EXPIRES) AS RTT_EXPIRES_START          ");
        _sb.Append("            , RTT_EXPIRES                                                                       ");
        _sb.Append("       FROM   RESERVED_TERMINAL_TRANSACTION                                                     ");
        _sb.Append(" INNER JOIN   VIEW_TERMINALS                                                                    ");
        _sb.Append("         ON   TERMINALID = RTT_TERMINAL_ID                                                      ");
        _sb.Append(" INNER JOIN   ACCOUNTS                                                                          ");
        _sb.Append("         ON   AC_ACCOUNT_ID = RTT_ACCOUNT_ID                                                    ");
        _sb.Append("      WHERE   RTT_START_RESERVED >= DATEADD(DAY, DATEDIFF(DAY, 0, @pDate) / 7 * 7, 0)           ");
        _sb.Append("        AND   RTT_START_RESERVED < DATEADD(DAY, DATEDIFF(DAY, 6, @pDate - 1) / 7 * 7 + 7, 7)    ");
        _sb.Append("        AND   RTT_ACCOUNT_ID = @pAccountId                                                      ");
        _sb.Append("        AND   RTT_TYPE = @pType  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.Text;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = Date;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = WELVOLIA.Common.ReservedTerminal.ReserveType.GUIUser;

          _cmd.CommandType = CommandType.Text;
          SqlDataReader _reader = _cmd.ExecuteReader();

          while (_reader.Read())
          {
            Reserves.Add(new ReserveTerminalForCalendar()
            {
              ReserveId = (Int64)_reader["RTT_TRANSACTION_ID"],
              TerminalID = (Int32)_reader["RTT_TERMINAL_ID"],
              TerminalName = (String)_reader["TERMINALNAME"],
              StartDate = (DateTime)_reader["RTT_START_RESERVED"],
              EndDate = (DateTime)_reader["END_DATE"],
              MinutesReserve = (Int32)_reader["RTT_MINUTES_RESERVE"],
              AccountId = (Int64)_reader["RTT_ACCOUNT_ID"],
              HolderName = (String)_reader["AC_HOLDER_NAME"],
              StartDateExpired = (DateTime)_reader["RTT_EXPIRES_START"],
              EndDateExpired = (DateTime)_reader["RTT_EXPIRES"],
              Type = ReserveTerminalForCalendarType.Account
            });
          }

          _reader.Close();
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Maps a history status to its display text; Unknown and any status without a case give an
    /// empty string.
    /// </summary>
    public static String TranslateTypeToString(WELVOLIA.Common.ReservedTerminal.ReservedStatusType Type)
    {
      String _data = String.Empty;

      switch (Type)
      {
        case WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Reserved:
          _data = Resource.String("STR_ENUM_RESERVE_STATUS_RESERVED");
          break;

        case WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Lapsed:
          _data = Resource.String("STR_ENUM_RESERVE_STATUS_LAPSED");
          break;

        case WELVOLIA.Common.ReservedTerminal.ReservedStatusType.Completed:
          _data = Resource.String("STR_ENUM_RESERVE_STATUS_COMPLETED");
          break;

        case WELVOLIA.Common.ReservedTerminal.ReservedStatusType.CanceledFromGUIUser:
          _data = Resource.String("STR_ENUM_RESERVE_STATUS_CANELED_FROM_GUI_USER");
          break;

        case WELVOLIA.Common.ReservedTerminal.ReservedStatusType.CanceledFromSystem:
          _data = Resource.String("STR_ENUM_RESERVE_STATUS_CANCELED_FROM_SYSTEM");
          break;

        case WELVOLIA.Common.ReservedTerminal.ReservedStatusType.CanceledFromPlayer:
          _data = Resource.String("STR_ENUM_RESERVE_STATUS_CANCELED_FROM_PLAYER");
          break;
      }

      return _data;
    }

    /// <summary>
    /// Lists terminals with open history rows, where status is 1 and no end is set, together with
    /// TE_NAME. It returns null, not an empty list, when the query throws.
    /// </summary>
    private static List<ReservedTerminal> ReservedTerminalsList(SqlTransaction SqlTrx)
    {
      List<ReservedTerminal> _Reserved = new List<ReservedTerminal>();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.Append("    SELECT        RTT.RTT_TERMINAL_ID, RTT.RTT_ACCOUNT_ID, T.TE_NAME        ");
        _sb.Append("      FROM        RESERVED_TERMINAL_TRANSACTION RTT                         ");
        _sb.Append("INNER JOIN        TERMINALS T ON RTT.RTT_TERMINAL_ID = T.TE_TERMINAL_ID     ");
        _sb.Append("     WHERE        RTT.RTT_STATUS = 1                                        ");
        _sb.Append("       AND        RTT.RTT_END_RESERVED IS NULL                              ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.Text;

          SqlDataReader _reader = _cmd.ExecuteReader();

          while (_reader.Read())
          {
            ReservedTerminal _item = new ReservedTerminal();
            _item.TerminalID = _reader.GetInt32(0);
            _item.AccountID = _reader.GetInt64(1);
            _item.TerminalName = _reader.GetString(2);
            _Reserved.Add(_item);
          }
          _reader.Close();
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }

      return _Reserved;
    }

    /// <summary>
    /// Returns TE_NAME, or an empty string when the terminal does not exist. It has no catch, so
    /// query errors reach the caller.
    /// </summary>
    private static string GetTerminalName(Int32 TerminalId, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.Append("    SELECT        TE_NAME                             ");
      _sb.Append("      FROM        TERMINALS                           ");
      _sb.Append("     WHERE        TE_TERMINAL_ID = @pTerminalId       ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;

        object _result = _cmd.ExecuteScalar();

        if( _result != null)
        {
          return (string)_result;
        }
      }

      return string.Empty;
    }

    // PURPOSE: checks if the terminal can be reserved.
    //
    //  PARAMS:
    //     - INPUT:
    //               - Request;
    //
    // RETURNS:
    //               - ReservedTerminalResponse;

    private static ReservedTerminalResponse TerminalCanBeReserved(ReservedTerminal Request, SqlTransaction SqlTrx)
    {
      StringBuilder _terminal_level_sb;

      _terminal_level_sb = new StringBuilder();
      // Matches any CASHDESK_USER group row of the terminal whatever its element id, so it only
      // tells whether the terminal takes part in reservation groups at all; Reserve checks the
      // exact level afterwards.
      _terminal_level_sb.Append("SELECT  TG_TERMINAL_ID                        ");
      _terminal_level_sb.Append("FROM    TERMINAL_GROUPS                       ");
      _terminal_level_sb.Append("WHERE   TG_TERMINAL_ID    = @pTerminalID      ");
      _terminal_level_sb.Append("AND     TG_ELEMENT_TYPE   = @pElementType     ");

      using (SqlCommand _sql_cmd = new SqlCommand(_terminal_level_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pTerminalID", SqlDbType.BigInt).Value = Request.TerminalID;
        _sql_cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = (EXPLOIT_ELEMENT_TYPE)EXPLOIT_ELEMENT_TYPE.CASHDESK_USER;
        // Both branches report Success true with Codes 1 and 2, so the answer travels in Result.
        // Exceptions are not caught here and reach Reserve's catch.
        if (_sql_cmd.ExecuteScalar() != null)
        {
          return  new WELVOLIA.Common.TerminalReservation.ReservedTerminalResponse()
          {
            Code = 1,
            Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_CAN_BE_RESERVED"),
            Success = true,
            Result = true
          };
        }
        else
        {
          return new WELVOLIA.Common.TerminalReservation.ReservedTerminalResponse()
          {
            Code = 2,
            Message = Resource.String("STR_RESERVATION_MSG_TERMINAL_CANNOT_BE_RESERVED"),
            Success = true,
            Result = false
          };
        }
      }
    }

    /// <summary>
    /// One row read by ReleaseLastLapsedOrCanceledReservation, kept so the reader can be closed
    /// before Remove runs its own commands.
    /// </summary>
    private class TerminalToReleaseDto
    {
      public WELVOLIA.Common.ReservedTerminal.ReservedStatusType Status { get; set; }
      public int Terminal { get; set; }
      public Int64 Transaction { get; set; }

    }
  }
}
