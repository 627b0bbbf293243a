/*
 * Keeps a cashier session's running balance and closes the session inside a transaction the caller
 * owns. UpdateSessionBalance adds an amount to the balance and returns the new value. It writes
 * either to the CASHIER_SESSIONS row or to a per-currency row, and can reject a result below zero.
 * The CashierSessionClose overloads turn a collected amount into session stats and then run one
 * main routine. That routine checks that a session is open, closes mobile bank sessions, and gets
 * the balance. It then writes per-currency collected rows through SetCashierSessionsByCurrency,
 * saves close and over/short movements, marks the session closed, builds vouchers and registers
 * difference alarms. CloseCashierSession closes a session using its stored balance as the
 * collected amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    #region Methods

    /// <summary>
    /// Update session balance
    /// </summary>
    /// <param name="SQLTransaction"></param>
    /// <param name="CurrentSessionId"></param>
    /// <param name="Increment"></param>
    /// <param name="CurrencyCode"></param>
    /// <param name="Type"></param>
    /// <param name="UserType"></param>
    /// <returns>The new balance</returns>
    public static Currency UpdateSessionBalance(SqlTransaction SQLTransaction, Int64 CurrentSessionId, Currency Increment, string CurrencyCode, CurrencyExchangeType? Type, Bralavia.Enums.GU_USER_TYPE UserType = Bralavia.Enums.GU_USER_TYPE.SYS_SYSTEM)
    {
      bool _is_internal_exchange;
      StringBuilder _sb;

      _is_internal_exchange = WELVOLIA.CommonA.Misc.IsBankTransRefundEnabled();

      // With floor dual currency on, the cashier's current ISO code replaces whatever code was
      // passed, so callers cannot target a different currency in that mode.
      if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && !String.IsNullOrEmpty(CommonCashierInformation.CurrentIsoCode))
      {
        CurrencyCode = CommonCashierInformation.CurrentIsoCode;
      }

      // A null Type becomes CURRENCY here, so Type.Value can be read safely further down when the
      // ISO parameters are added.
      if (!Type.HasValue)
      {
        Type = CurrencyExchangeType.CURRENCY;
      }


      // For now, General Param.
      // Suggestion: To store in GUI_Users if the user supports negative balance session.
      _sb = new StringBuilder();
      // When _is_internal_exchange ends up true, the non-negative balance condition is left out of
      // the UPDATE. It becomes true if any of these hold: the Cashier.Session /
      // AllowNegativeBalance general parameter is set, bank transaction refunds are enabled, or
      // the session came from the API.
      _is_internal_exchange = false;
      _is_internal_exchange = _is_internal_exchange || GeneralParam.GetBoolean("Cashier.Session", "AllowNegativeBalance", false);
      _is_internal_exchange = _is_internal_exchange || WELVOLIA.CommonA.Misc.IsBankTransRefundEnabled();
      _is_internal_exchange = _is_internal_exchange || CommonCashierInformation.IsSessionFromApi;

      // If the session user is of the given type, allow negative balance.
      if (!_is_internal_exchange)
      {
        // Only run when no setting allowed negatives: if the session is open and its user has the
        // given UserType, negatives are allowed too. Errors are logged and rethrown, so the
        // caller's transaction sees the failure.
        try
        {
          // The session must be open and opened by a user of the given type.
          _sb.AppendLine("  SELECT COUNT(*) FROM CASHIER_SESSIONS INNER JOIN GUI_USERS ON CS_USER_ID = GU_USER_ID WHERE CS_SESSION_ID = @p2 AND GU_USER_TYPE = @pType AND CS_STATUS = @pStatusOpen ");

          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
          {
            _sql_command.Parameters.Add("@p2", SqlDbType.BigInt).Value = CurrentSessionId;
            _sql_command.Parameters.Add("@pType", SqlDbType.SmallInt).Value = (Int16)UserType;
            _sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;

            using (SqlDataReader _reader = _sql_command.ExecuteReader())
            {
              // COUNT(*) returns exactly one row, so Read succeeds whenever the query runs and the
              // count alone decides the flag.
              if (_reader.Read() && _reader.GetInt32(0) > 0)
              {
                _is_internal_exchange = true;
              }
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Error("UpdateSessionBalance: Exception checking CS_USER_ID on CurrentSessionID " + CurrentSessionId + ". " );
          Log.Exception(_ex);
          throw;
        }
      }

      _sb = new StringBuilder();

      // The CASHIER_SESSIONS row is used when the currency code is empty. It is also used when
      // dual currency is on, the current ISO code is national and the type is not CASINO_CHIP_RE.
      // Every other case goes to CASHIER_SESSIONS_BY_CURRENCY.
      if ((Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() &&
           CommonCashierInformation.CashierSessionInfo().CurrentIsoCodeIsNacional == true &&
           Type != CurrencyExchangeType.CASINO_CHIP_RE) ||
          string.IsNullOrEmpty(CurrencyCode))
      {
        // National currency or no currency code: -> CASHIER_SESSIONS
        _sb.AppendLine(" UPDATE  CASHIER_SESSIONS ");
        _sb.AppendLine("    SET  CS_BALANCE        = CS_BALANCE + @p1 ");
        // OUTPUT returns the updated balance as a result row. If no row matches, the reader gets
        // no row and the method throws below.
        _sb.AppendLine(" OUTPUT  INSERTED.CS_BALANCE ");
        _sb.AppendLine("  WHERE  CS_SESSION_ID     = @p2 ");
        _sb.AppendLine("    AND  CS_STATUS         = @pStatusOpen ");

        if (!_is_internal_exchange)
        {
          // Example: balance 50 with increment -80 gives -30, so no row is updated, nothing is
          // output, and the "not open or balance is negative" exception is raised.
          _sb.AppendLine("    AND  (CS_BALANCE + @p1 >= 0 )");
        }
      }
      else
      {
        // CASHIER_SESSIONS_BY_CURRENCY:
        //      * If Session Exists &&  Currency Exist -> Update    -->    UPDATE CASHIER_SESSIONS_BY_CURRENCY
        //      * Else -->  INSERT CASHIER_SESSIONS_BY_CURRENCY

        _sb.AppendLine(" IF EXISTS ( SELECT   1  ");
        // Upsert on session, ISO code and type. The UPDATE branch also needs the session to be
        // open in CASHIER_SESSIONS and, unless negatives are allowed, a non-negative result.
        // Failing those returns no row.
        _sb.AppendLine("               FROM   CASHIER_SESSIONS_BY_CURRENCY ");
        _sb.AppendLine("              WHERE   CSC_SESSION_ID = @p2 ");
        _sb.AppendLine("                AND   CSC_ISO_CODE   = @pIsoCode ");
        _sb.AppendLine("                AND   CSC_TYPE       = @p3) ");
        _sb.AppendLine(" UPDATE   CASHIER_SESSIONS_BY_CURRENCY  ");
        _sb.AppendLine("     SET  CSC_BALANCE        = CSC_BALANCE + @p1 ");
        _sb.AppendLine("  OUTPUT  INSERTED.CSC_BALANCE ");
        _sb.AppendLine("   WHERE  CSC_SESSION_ID     = @p2 ");
        if (!_is_internal_exchange)
        {
          _sb.AppendLine("    AND  CSC_BALANCE + @p1 >= 0 ");
        }
        _sb.AppendLine("     AND  CSC_TYPE = @p3  ");
        _sb.AppendLine("     AND  CSC_ISO_CODE = @pIsoCode  ");
        _sb.AppendLine("     AND  EXISTS (  ");
        _sb.AppendLine("                   SELECT CS_SESSION_ID ");
        _sb.AppendLine("                     FROM CASHIER_SESSIONS ");
        _sb.AppendLine("                    WHERE CS_SESSION_ID  =   @p2 ");
        _sb.AppendLine("                      AND CS_STATUS      = @pStatusOpen ) ");

        _sb.AppendLine("  ELSE ");
        // The INSERT branch creates the row with the increment as its balance and 0 collected. It
        // has no open-status or non-negative condition, and its OUTPUT still returns the new
        // balance.
        _sb.AppendLine("     INSERT INTO   CASHIER_SESSIONS_BY_CURRENCY ");
        _sb.AppendLine("                 ( CSC_SESSION_ID ");
        _sb.AppendLine("                 , CSC_ISO_CODE ");
        _sb.AppendLine("                 , CSC_TYPE ");
        _sb.AppendLine("                 , CSC_BALANCE ");
        _sb.AppendLine("                 , CSC_COLLECTED  ");
        _sb.AppendLine("                 ) ");
        _sb.AppendLine("          OUTPUT   INSERTED.CSC_BALANCE ");
        _sb.AppendLine("          VALUES    ");
        _sb.AppendLine("                 ( @p2 ");
        _sb.AppendLine("                 , @pIsoCode ");
        _sb.AppendLine("                 , @p3 ");
        _sb.AppendLine("                 , @p1 ");
        _sb.AppendLine("                 , 0 ");
        _sb.AppendLine("                 ) ");
      }

      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
      {
        _sql_command.Parameters.Add("@p1", SqlDbType.Money, 8, "cs_balance").Value = Increment.SqlMoney;
        _sql_command.Parameters.Add("@p2", SqlDbType.BigInt, 8, "cs_session_id").Value = CurrentSessionId;
        _sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;

        // The ISO and type parameters are added only for a non-empty code. The per-currency SQL is
        // only built when the code is non-empty, so it always has them. In the national branch
        // they are simply unused.
        if (!string.IsNullOrEmpty(CurrencyCode))
        {
          _sql_command.Parameters.Add("@pIsoCode", SqlDbType.VarChar).Value = CurrencyCode;
          _sql_command.Parameters.Add("@p3", SqlDbType.Int).Value = (int)Type.Value;
        }

        using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
        {
          try
          {
            // No output row means the UPDATE matched nothing. The thrown exception is caught just
            // below, logged and rethrown to the caller.
            if (!_sql_reader.Read())
            {
              throw new Exception("UpdateSessionBalance: Can't update Cashier Session Id " + CurrentSessionId + ". It is not open or balance is negative. AllowNegative = " + _is_internal_exchange + ". ");
            }

            return _sql_reader.GetDecimal(0);
          }
          catch (Exception _ex)
          {
            Log.Error("UpdateSessionBalance: Exception with Cashier Session Id " + CurrentSessionId + ". ");
            Log.Exception(_ex);
            throw;
          }
        }
      }
    } // UpdateSessionBalance

    /// <summary>
    ///  Close a cashier session
    /// </summary>
    /// <param name="CollectedAmount"></param>
    /// <param name="SessionInfo"></param>
    /// <param name="CashierUserId"></param>
    /// <param name="VoucherList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static CASHIER_SESSION_CLOSE_STATUS CashierSessionClose(Currency CollectedAmount, CashierSessionInfo SessionInfo, int CashierUserId, out ArrayList VoucherList, SqlTransaction Trx)
    {
      // Same as the main overload with IsCountR false, so the over/short movements and difference
      // alarms stay enabled.
      return CashierSessionClose (CollectedAmount, SessionInfo, CashierUserId, false, out VoucherList, Trx);
    }

    public static CASHIER_SESSION_CLOSE_STATUS CashierSessionClose(Currency CollectedAmount, CashierSessionInfo SessionInfo, int CashierUserId, bool IsCountR, out ArrayList VoucherList, SqlTransaction Trx)
    {
      TYPE_CASHIER_SESSION_STATS _cashier_session_stats;
      string _national_iso_code;

      _national_iso_code = CurrencyExchange.GetNationalCurrency();
      _cashier_session_stats = new TYPE_CASHIER_SESSION_STATS();
      // Session stats are loaded from the database first. The collected amounts and differences
      // are then added on top of them before the close routine runs.
      ReadCashierSessionData(Trx, SessionInfo.CashierSessionId, ref _cashier_session_stats);

      CurrencyIsoType _to_find;
      _to_find = new CurrencyIsoType();
      _to_find.IsoCode = _national_iso_code;
      _to_find.Type = CurrencyExchangeType.CURRENCY;
      _cashier_session_stats.collected.Add(_to_find, CollectedAmount);
      // Difference = collected minus the absolute final balance. Example: 900 collected against a
      // final balance of 1000 gives -100, which later becomes a 100 SHORT movement and an error
      // alarm.
      _cashier_session_stats.collected_diff.Add(_to_find, (Decimal)CollectedAmount - Math.Abs((Decimal)_cashier_session_stats.final_balance));

      foreach (KeyValuePair<CurrencyIsoType, decimal> _set in _cashier_session_stats.currencies_balance)
      {
        // Each other currency or type with a balance and no collected entry gets the same
        // CollectedAmount. Its difference is CollectedAmount minus that balance, e.g. 900 against
        // a balance of 200 gives 700.
        if (!_cashier_session_stats.collected.ContainsKey(_set.Key))
        {
          _cashier_session_stats.collected.Add(_set.Key, CollectedAmount);
          _cashier_session_stats.collected_diff.Add(_set.Key, (Decimal)CollectedAmount - _set.Value);
        }
      }

      // The operation id passed on is 0, so the movements and voucher from this path carry
      // operation id 0.
      return CashierSessionClose(_cashier_session_stats, SessionInfo, CashierUserId, IsCountR, out VoucherList, Trx, 0);
    }

    public static CASHIER_SESSION_CLOSE_STATUS CashierSessionClose(TYPE_CASHIER_SESSION_STATS SessionStats, CashierSessionInfo SessionInfo, int CashierUserId, out ArrayList VoucherList, SqlTransaction Trx, Int64 OperationId)
    {
      // Same as the main overload with IsCountR false.
      return CashierSessionClose(SessionStats, SessionInfo, CashierUserId, false, out VoucherList, Trx, OperationId);
    }
    /// <summary>
    ///  Cashier session close: Update CASHIER_SESSIONS
    /// </summary>
    /// <remarks>
    /// Business Logic: Vouchers.
    /// </remarks>
    public static CASHIER_SESSION_CLOSE_STATUS CashierSessionClose(TYPE_CASHIER_SESSION_STATS SessionStats, CashierSessionInfo SessionInfo, int CashierUserId, bool IsCountR, out ArrayList VoucherList, SqlTransaction Trx, Int64 OperationId)
    {
      // Assigned first so the out parameter has a value on every early return, including the error
      // paths.
      VoucherList = new ArrayList();
      StringBuilder _sb;
      int _num_sessions_open;
      CashierMovementsTable _cashier_movements;
      Currency _add_amount;

      Boolean _is_mb_user;
      Currency _total_collected_currency;
      Currency _collected;
      string _national_iso_code;
      CurrencyIsoType _national_iso_type;
      WELVOLIA.CommonA.CurrencyExchange _currency_exchange;
      int _denomination;
      long _cm_operation_id;

      _national_iso_type = new CurrencyIsoType();
      _cm_operation_id = OperationId;

      // Any exception inside is logged and ends with ERROR at the bottom. The method never commits
      // or rolls back Trx; the caller decides what to do with it.
      try
      {
        // Closing the session when body is gamehall -> it is checks if exist any session open for the gaming table
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
        {
          // In gaming hall mode, open sessions are checked against the session itself. Otherwise
          // they are counted per terminal and cashier user. A failed check returns ERROR before
          // anything is written.
          if (!SessionsCount.CheckSessionOpen(SessionInfo, CASHIER_SESSION_STATUS.OPEN, Trx, out _num_sessions_open))
          {
            // Unexpected error counting user sessions.
            Log.Error("SessionsCount.IsOpen: Error checking opening session. Cashier session id -> " + SessionInfo.CashierSessionId);

            return CASHIER_SESSION_CLOSE_STATUS.ERROR;
          }
        }
        else
        {
          if (!SessionsCount.Count(SessionInfo.TerminalId, CASHIER_SESSION_STATUS.OPEN, CashierUserId, Trx, out _num_sessions_open))
          {
            // Unexpected error counting user sessions.
            Log.Error("SessionsCount.Count: Error count num sessions opened. Cashier session id -> " + SessionInfo.CashierSessionId);
            return CASHIER_SESSION_CLOSE_STATUS.ERROR;
          }
        }

        // No open sessions
        if (_num_sessions_open == 0)
        {
          // Nothing to close: returns SESSIONS_NOT_OPEN without touching balances or movements.
          return CASHIER_SESSION_CLOSE_STATUS.SESSIONS_NOT_OPEN;
        }
        // Mobile bank cash sessions are closed before this session; if that fails, the close stops
        // with ERROR.
        if (!MobileBank.DB_MBCloseAllCashSessions(SessionInfo, CashierUserId, Trx))
        {
          return CASHIER_SESSION_CLOSE_STATUS.ERROR;       
        }

        //Check if session id = 0
        if (SessionInfo.CashierSessionId == 0)
        {
          // A session id of 0 cannot be closed, so ERROR is returned after the log and the reload
          // of SessionInfo.
          Log.Error("Cashier.CashierSessionClose: Error close cashier session. Cashier session id -> " + SessionInfo.CashierSessionId);

          // Because we enter here when cashier screen is open, reload SessionInfo
          SessionInfo = CommonCashierInformation.CashierSessionInfo();

          return CASHIER_SESSION_CLOSE_STATUS.ERROR;
        }

        // Get User Type: For special uses acording with external kiosk
        string _introduced_by;
        Bralavia.Enums.GU_USER_TYPE _user_type;

        // SYS_SYSTEM is the default. A session introduced by "SYS-ExternalKiosk" uses
        // SYS_EXTERNAL_REDEMPTION instead, and the type is passed to the balance call below.
        _user_type = GU_USER_TYPE.SYS_SYSTEM;
        if (GetCashierInfoBySession(SessionInfo.CashierSessionId, Trx, out _introduced_by))
        {
          if (_introduced_by == "SYS-ExternalKiosk")
          {
            _user_type = GU_USER_TYPE.SYS_EXTERNAL_REDEMPTION;
          }
        }

        // Update Cashier Session Balance and FinalBalance
        _add_amount = UpdateSessionBalance(Trx, SessionInfo.CashierSessionId, (Currency)0, _user_type);

        _national_iso_code = CurrencyExchange.GetNationalCurrency();
        _national_iso_type.IsoCode = _national_iso_code;
        _national_iso_type.Type = CurrencyExchangeType.CURRENCY;
        // The national currency's collected amount, or 0 if none, is what gets stored as
        // CS_COLLECTED_AMOUNT when the session is closed.
        _total_collected_currency = SessionStats.collected.ContainsKey(_national_iso_type) ? SessionStats.collected[_national_iso_type] : 0.0m;

        // Save Cashier Session Close Movement
        _cashier_movements = new CashierMovementsTable(SessionInfo);
        // The first close movement records the balance returned above in the cashier's current ISO
        // code.
        _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE, _add_amount, 0, string.Empty, string.Empty, CommonCashierInformation.CurrentIsoCode);

        // Save Movements con Sessions Total By Currency
        foreach (KeyValuePair<CurrencyIsoType, decimal> _kpv in SessionStats.collected)
        {
          // Collected entries with no balance entry get a 0 balance, as long as they are not
          // national currency, so the loop below still writes their collected row and movement.
          if (!SessionStats.currencies_balance.ContainsKey(_kpv.Key) && !_kpv.Key.IsNationalCurrency(_national_iso_code))
               SessionStats.currencies_balance.Add(_kpv.Key, 0);
        }

        foreach (KeyValuePair<CurrencyIsoType, decimal> _kpv in SessionStats.currencies_balance)
        {
          _collected = SessionStats.collected.ContainsKey(_kpv.Key) ? SessionStats.collected[_kpv.Key] : 0.0m;

          // For sessions with pinpad operations, a CARD entry whose collected value equals
          // Withdrawal.Count is replaced by Withdrawal.AmountTotal before it is stored.
          if (SessionStats.m_cashier_session_has_pinpad_operations && _kpv.Key.Type == CurrencyExchangeType.CARD
              && _collected == Withdrawal.Count)
          {
            _collected = Withdrawal.AmountTotal;
          }

          // Writes collected (and, for new rows, balance) per currency and type. National CURRENCY
          // returns early there because it lives in CASHIER_SESSIONS.
          SetCashierSessionsByCurrency(SessionInfo.CashierSessionId, _kpv.Key.IsoCode, _kpv.Key.Type, _kpv.Value,
                                       _collected, Trx);

          // Each type maps to its own close movement kind and cage currency type, and most skip
          // zero balances. CHARITY and the default case always add a movement. CARD adds one only
          // without pinpad operations and when a collected entry exists, even a zero one.
          switch (_kpv.Key.Type)
          {
            case CurrencyExchangeType.CURRENCY:
              if (_kpv.Value != 0)
              {
                _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode);
              }
              break;

            case CurrencyExchangeType.CASINOCHIP:
            // Both chip types are recorded as CASINO_CHIP_RE with ChipsRedimible.
            case CurrencyExchangeType.CASINO_CHIP_RE:
              if (_kpv.Value != 0)
              {
                _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, 0, 0, 0, -1, CurrencyExchangeType.CASINO_CHIP_RE, CageCurrencyType.ChipsRedimible, null, false);
              }
              break;

            case CurrencyExchangeType.CASINO_CHIP_NRE:
              if (_kpv.Value != 0)
              {
                _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, 0, 0, 0, -1, CurrencyExchangeType.CASINO_CHIP_NRE, CageCurrencyType.ChipsNoRedimible, null, false);
              }
              break;

            case CurrencyExchangeType.CASINO_CHIP_COLOR:
              if (_kpv.Value != 0)
              {
                _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, 0, 0, 0, -1, CurrencyExchangeType.CASINO_CHIP_COLOR, CageCurrencyType.ChipsColor, null, false);
              }
              break;

            case CurrencyExchangeType.CHECK:
              if (_kpv.Value != 0)
              {
                _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE_CHECK, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, 0, 0, 0, -1, CurrencyExchangeType.CHECK, null, null, false);
              }
              break;

            case CurrencyExchangeType.CREDITCARD:
              if (_kpv.Value != 0)
              {
                _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE_CREDITCARD, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, 0, 0, 0, -1, CurrencyExchangeType.CREDITCARD, null, null, false);
              }
              break;

            case CurrencyExchangeType.CARD:
              if (!SessionStats.m_cashier_session_has_pinpad_operations && SessionStats.collected.ContainsKey(_kpv.Key))
              {
                _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE_CARD, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, -1, 0, 0, -1, CurrencyExchangeType.CARD, FeatureChips.ConvertToCageCurrencyType(CurrencyExchangeType.CARD), null, false);
              }
              break;

            case CurrencyExchangeType.CHARITY:
              _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE_CHARITY, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, 0, 0, 0, -1, CurrencyExchangeType.CHARITY, null, null, false);
              break;

            default:
              _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSE, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode);
              break;
          }
        }

        // Over / short movements
        if (SessionInfo.UserType == GU_USER_TYPE.USER && !Cage.IsGamingTable(SessionInfo.CashierSessionId) && !IsCountR)
        {
          // Over/short movements apply only to USER sessions that are not gaming tables and not
          // count-R closes. CloseCashierSession passes IsCountR true, so it never gets them.
          foreach (KeyValuePair<CurrencyIsoType, decimal> _kpv in SessionStats.collected_diff)
          {
            // The denomination is 0 by default; CHECK, CREDITCARD, CARD and CHARITY each get a
            // fixed negative marker.
            _denomination = 0;

            switch (_kpv.Key.Type)
            {
              case CurrencyExchangeType.CHECK:
                _denomination = -2;
                break;
              case CurrencyExchangeType.CREDITCARD:
                _denomination = -9;
                break;
              case CurrencyExchangeType.CARD:
                _denomination = -1;
                break;
              case CurrencyExchangeType.CHARITY:
                _denomination = -6;
                break;
            }

            // A negative difference is saved as SHORT with its absolute value, and a positive one
            // as OVER. A zero difference adds no movement. Example: -100 gives SHORT 100.
            if (_kpv.Value < 0)
            {
              _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSING_SHORT, Math.Abs(_kpv.Value), 0, string.Empty, string.Empty, _kpv.Key.IsoCode, _denomination, 0, 0, -1, _kpv.Key.Type, FeatureChips.ConvertToCageCurrencyType(_kpv.Key.Type), null, false);
            }
            else if (_kpv.Value > 0)
            {
              _cashier_movements.Add(_cm_operation_id, CASHIER_MOVEMENT.CASH_CLOSING_OVER, _kpv.Value, 0, string.Empty, string.Empty, _kpv.Key.IsoCode, _denomination, 0, 0, -1, _kpv.Key.Type, FeatureChips.ConvertToCageCurrencyType(_kpv.Key.Type), null, false);
            }
          }
        }

        // All movements are saved at once before the session row changes, so a failed save returns
        // ERROR while the session is still open.
        if (!_cashier_movements.Save(Trx))
        {
          return CASHIER_SESSION_CLOSE_STATUS.ERROR;
        }

        // Close the session
        _sb = new StringBuilder();
        // Sets the closing date from server time, the status to closed and the national collected
        // total. The status condition leaves an already closed session untouched.
        _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                      ");
        _sb.AppendLine("    SET   CS_CLOSING_DATE     = GETDATE()       ");
        _sb.AppendLine("        , CS_STATUS           = @pStatusClosed  ");
        _sb.AppendLine("        , CS_COLLECTED_AMOUNT = @p2             ");
        _sb.AppendLine("  WHERE   CS_SESSION_ID       = @p1             ");
        _sb.AppendLine("    AND   CS_STATUS           = @pStatusOpen    ");

        using (SqlCommand _sql_command_update = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command_update.Parameters.Add("@p1", SqlDbType.BigInt).Value = SessionInfo.CashierSessionId;
          _sql_command_update.Parameters.Add("@p2", SqlDbType.Money).Value = _total_collected_currency.SqlMoney;
          _sql_command_update.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.CLOSED;
          _sql_command_update.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
          _sql_command_update.ExecuteNonQuery();
        }

        // A mismatch between the returned balance and the calculated final balance is only logged
        // as a warning; the close still goes ahead.
        if ((Decimal)_add_amount != (Decimal)SessionStats.final_balance)
        {
          Log.Warning("CashierSessionClose. Cashier Balance discrepancy for session id: " + SessionInfo.CashierSessionId.ToString() + ". In screen (" + _add_amount.ToString() + ") vs Calculated (" + SessionStats.final_balance.ToString() + ").");
        }

        _is_mb_user = false;
        // The collector flag is only checked in gaming hall mode and is passed to the voucher
        // factory.
        if (Misc.IsGamingHallMode())
        {
          _is_mb_user = WELVOLIA.CommonA.GamingHall.GamingHallBL.isCollector(CashierUserId);
        }

        //Build the voucher with the first parameter: Operation Id 
        Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherBuilderCashDeskCloseDto _voucher_input = new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherBuilderCashDeskCloseFactory().Create(_cm_operation_id, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Print, SessionStats, Trx, _is_mb_user);
        // The work mode is taken from the built input itself before CashDeskClose turns it into
        // the vouchers returned in VoucherList.
        _voucher_input.WorkMode = _voucher_input.GetVoucherWorkMode();

        VoucherList = Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherBuilder.CashDeskClose(_voucher_input, Trx); 

        // A non-zero mobile bank balance loss raises an Error alarm. Its text holds the negated
        // loss, and the description names the authorizer when it differs from the user.
        if (SessionStats.mb_total_balance_lost != 0)
        {
          String _in_session_description;
          String _resource;

          _in_session_description = SessionInfo.UserName + "@" + SessionInfo.TerminalName;
          if (SessionInfo.UserName != SessionInfo.AuthorizedByUserName)
          {
            _in_session_description += " - " + Resource.String("STR_VOUCHER_CARD_HANDPAY_SIGN_AUTHORIZED_BY") + ": " + SessionInfo.AuthorizedByUserName;
          }
          _resource = Resource.String("STR_EA_CASH_DESK_CLOSE_MB_DIFF_MISSING", (new Currency(-SessionStats.mb_total_balance_lost)).ToString()); 

          Alarm.Register(AlarmSourceCode.Cashier, (Int64)SessionInfo.UserId, _in_session_description, (UInt32)AlarmCode.Cashier_CashDeskClosingDifferences, _resource, AlarmSeverity.Error, DateTime.MinValue, Trx);

        }

        // Same conditions as the over/short movements. Each non-zero difference registers one
        // alarm: Error when short, Warning when over.
        if (SessionInfo.UserType == GU_USER_TYPE.USER && !Cage.IsGamingTable(SessionInfo.CashierSessionId) && !IsCountR)
        {
          foreach (KeyValuePair<CurrencyIsoType, decimal> _kpv in SessionStats.collected_diff)
          {
            if (_kpv.Value != 0)
            {
              String _in_session_description;
              String _amount_str;
              String _resource;
              AlarmSeverity _severity;

              _in_session_description = SessionInfo.UserName + "@" + SessionInfo.TerminalName;
              if (SessionInfo.UserName != SessionInfo.AuthorizedByUserName)
              {
                _in_session_description += " - " + Resource.String("STR_VOUCHER_CARD_HANDPAY_SIGN_AUTHORIZED_BY") + ": " + SessionInfo.AuthorizedByUserName;
              }

              switch (_kpv.Key.Type)
              {
                case CurrencyExchangeType.CURRENCY:
                  _amount_str = ((Currency)_kpv.Value).ToString();
                  // Differences in a foreign currency are formatted with their own ISO code;
                  // national ones use the default Currency format.
                  if (_kpv.Key.IsoCode != _national_iso_code)
                  {
                    _amount_str = Currency.Format(_kpv.Value, _kpv.Key.IsoCode);
                  }
                  break;
                case CurrencyExchangeType.CARD:
                case CurrencyExchangeType.CHECK:
                case CurrencyExchangeType.CHARITY:
                case CurrencyExchangeType.CREDITCARD:
                  // For card, check, charity and credit card, the exchange description is read
                  // within Trx and placed before the amount.
                  WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(_kpv.Key.Type, _kpv.Key.IsoCode, out _currency_exchange, Trx);
                  _amount_str = _currency_exchange.Description + " " + ((Currency)_kpv.Value).ToString();
                  break;
                default:
                  _amount_str = ((Currency)_kpv.Value).ToString();
                  break;
              }

              _resource = Resource.String(Alarm.ResourceId(AlarmCode.Cashier_CashDeskClosingDifferences), _amount_str);

              if (_kpv.Value < 0)
                _severity = AlarmSeverity.Error;
              else
                _severity = AlarmSeverity.Warning;

              Alarm.Register(AlarmSourceCode.Cashier, (Int64)SessionInfo.UserId, _in_session_description, (UInt32)AlarmCode.Cashier_CashDeskClosingDifferences, _resource, _severity, DateTime.MinValue, Trx);
            }
          }
        }
        return CASHIER_SESSION_CLOSE_STATUS.CLOSED;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Only reached after an exception in the try block.
      return CASHIER_SESSION_CLOSE_STATUS.ERROR;
    } // CashierSessionClose

    /// <summary>
    /// Closes a session using its stored balance as the collected amount. IsCountR is true, so no
    /// over/short movements or difference alarms are made. It returns true only on CLOSED and
    /// discards the voucher list.
    /// </summary>
    public static bool CloseCashierSession(CashierSessionInfo Csi, SqlTransaction SqlTrx, out Currency CashierBalance)
    {
      int _user_id;
      String _user_name;
      int _cage_user_id;
      String _cage_user_name;
      ArrayList _voucher_list;

      // If the cashier info lookup fails, the method returns false before any close is attempted.
      if (!GetCashierInfoBySession(Csi.CashierSessionId, SqlTrx, out _user_id, out _user_name, out _cage_user_id, out _cage_user_name, out CashierBalance))
      {
        return false;
      }

      if (CashierSessionClose(CashierBalance, Csi, _user_id, true, out _voucher_list, SqlTrx) == CASHIER_SESSION_CLOSE_STATUS.CLOSED)
      {
        return true;
      }

      return false;

    } // CloseCashierSession

    public static void SetCashierSessionsByCurrency(Int64 CashierSessionId, String IsoCode, CurrencyExchangeType Type, Currency Balance, Currency Collected, SqlTransaction Trx)
    {
      // The national CURRENCY is kept in CASHIER_SESSIONS, so no per-currency row is written for
      // it.
      if (CurrencyExchange.GetNationalCurrency() == IsoCode && Type == CurrencyExchangeType.CURRENCY)
      {
        return;
      }

      // A positive collected amount zeroes the balance. Balance only reaches the INSERT, so an
      // existing row keeps its balance and only CSC_COLLECTED changes. Example: a new row with
      // balance 200 and collected 150 is inserted as 0 and 150.
      if (Collected > 0)
      {
        Balance = 0;
      }
    
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" IF EXISTS ( SELECT   1  ");
      _sb.AppendLine("               FROM   CASHIER_SESSIONS_BY_CURRENCY ");
      _sb.AppendLine("              WHERE   CSC_SESSION_ID = @pSessionId ");
      _sb.AppendLine("                AND   CSC_ISO_CODE   = @pIsoCode ");
      _sb.AppendLine("                AND   CSC_TYPE       = @pType) ");
      _sb.AppendLine("    UPDATE   CASHIER_SESSIONS_BY_CURRENCY ");
      _sb.AppendLine("       SET   CSC_COLLECTED  = @pCollected ");
      _sb.AppendLine("     WHERE   CSC_SESSION_ID = @pSessionId ");
      _sb.AppendLine("       AND   CSC_ISO_CODE   = @pIsoCode ");
      _sb.AppendLine("       AND   CSC_TYPE       = @pType ");
      _sb.AppendLine("  ELSE ");
      _sb.AppendLine("     INSERT INTO   CASHIER_SESSIONS_BY_CURRENCY ");
      _sb.AppendLine("                 ( CSC_SESSION_ID ");
      _sb.AppendLine("                 , CSC_ISO_CODE ");
      _sb.AppendLine("                 , CSC_TYPE ");
      _sb.AppendLine("                 , CSC_BALANCE ");
      _sb.AppendLine("                 , CSC_COLLECTED  ");
      _sb.AppendLine("                 ) ");
      _sb.AppendLine("          VALUES    ");
      _sb.AppendLine("                 ( @pSessionId ");
      _sb.AppendLine("                 , @pIsoCode ");
      _sb.AppendLine("                 , @pType ");
      _sb.AppendLine("                 , @pBalance ");
      _sb.AppendLine("                 , @pCollected ");
      _sb.AppendLine("                 ) ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
        _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = IsoCode;
        _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (int)Type;
        _cmd.Parameters.Add("@pBalance", SqlDbType.Money).Value = Balance.SqlMoney;
        _cmd.Parameters.Add("@pCollected", SqlDbType.Money).Value = Collected.SqlMoney;

        // Either branch should affect one row. Any other count is only logged, and the close
        // carries on.
        if (_cmd.ExecuteNonQuery() != 1)
        {
          Log.Error(String.Format("SetCashierSessionsByCurrency: Insert or Update CASHIER_SESSIONS_BY_CURRENCY failed. SessionId: {0}", CashierSessionId));
        }
      }
    }
    #endregion Methods
  }
}
