/*
 * Static helpers for handpays, plus the parameter and result types that carry handpay data.
 * UpdatePlaySession and ChangeAccountInHandPayRegisterPendingToPay write inside a transaction the
 * caller owns and never commit or roll it back. GetHandpaysByFilters and the single-argument
 * overloads open their own DB_TRX and only read. GetHandpayByConditions and
 * GetAccountIdFromHandpay match a handpay against existing rows, and CheckUndoByTicketStatus uses
 * GetErrorMessageTicketStatus to explain a refused undo. The database methods catch exceptions,
 * log them and return false instead of throwing. HandpayRegisterOrCancelParameters is filled by
 * the caller, or through Map, and passed between these calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.PSA.BusinessLogic;
using WELVOLIA.Common.PSA;
using WELVOLIA.Common.PSA.ExternalService;
using WELVOLIA.Common.PSA.Services.Requests;
using WELVOLIA.Common.TITA.Device;
using System.Linq;
using WELVOLIA.Common.PSA.Services;
using Bralavia.CommonExtended;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Operations.Application.Dtos;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Operations.Application.Common.Extensions;
using WELVOLIA.Common.Models.Payment;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Handpays
  {
    //------------------------------------------------------------------------------
    // PURPOSE: UpdatePlaySession - Updates the HandPay amount in the PlaySession
    // 
    //  PARAMS:
    //     - INPUT:
    //           - long: PlaySessionId
    //           - decimal: HandpayPaidAmount
    //           - decimal: AddHandpaysAmount
    //           - int: HandpayType
    //           - SqlTransaction Trx: Database Transaction
    // 
    // RETURNS:
    //     - bool: True if is OK, otherwise False
    // 
    public static Boolean UpdatePlaySession(long PlaySessionId, Decimal HandpayPaidAmount, Decimal AddHandpaysAmount, HANDPAY_TYPE HandpayType, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        // ISNULL lets a session whose columns are still NULL start from 0, so its first handpay
        // gives a number and not NULL. When the type's integer value is 1, the added amount goes
        // to the JKP column and the total. When it is 0, it goes to the CC column and the total.
        // Any other value leaves all three unchanged. Example with type value 0, paid 100 and
        // added 100 on a row with CC 50, AMOUNT 200 and PAID NULL: the row ends with PAID 100, CC
        // 150 and AMOUNT 300.
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   PLAY_SESSIONS ");
        _sb.AppendLine("   SET   PS_HANDPAYS_PAID_AMOUNT = ISNULL(PS_HANDPAYS_PAID_AMOUNT, 0) + @pHandpayPaidAmount ");
        _sb.AppendLine("       , PS_HANDPAYS_JKP_AMOUNT  = CASE WHEN @pHandpayType = 1 THEN ISNULL(PS_HANDPAYS_JKP_AMOUNT, 0) + @pHandpayAmount ELSE ISNULL(PS_HANDPAYS_JKP_AMOUNT, 0) END  ");
        _sb.AppendLine("       , PS_HANDPAYS_CC_AMOUNT   = CASE WHEN @pHandpayType = 0 THEN ISNULL(PS_HANDPAYS_CC_AMOUNT, 0)  + @pHandpayAmount ELSE ISNULL(PS_HANDPAYS_CC_AMOUNT, 0)  END  ");
        _sb.AppendLine("       , PS_HANDPAYS_AMOUNT      = CASE WHEN @pHandpayType = 1 THEN ISNULL(PS_HANDPAYS_AMOUNT, 0)     + @pHandpayAmount ELSE  ");
        _sb.AppendLine("                                   CASE WHEN @pHandpayType = 0 THEN ISNULL(PS_HANDPAYS_AMOUNT, 0)     + @pHandpayAmount ELSE ISNULL(PS_HANDPAYS_AMOUNT, 0)  END END ");
        _sb.AppendLine(" WHERE   PS_PLAY_SESSION_ID = @pPlaySessionID ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHandpayPaidAmount", SqlDbType.Money).Value = HandpayPaidAmount;
          // The added amount is bound only for JACKPOT and CANCELLED_CREDITS and is zero for every other
          // type. For those types the CASE branches add 0, so only PS_HANDPAYS_PAID_AMOUNT changes.
          _sql_cmd.Parameters.Add("@pHandpayAmount", SqlDbType.Money).Value = (HandpayType == HANDPAY_TYPE.JACKPOT || HandpayType == HANDPAY_TYPE.CANCELLED_CREDITS) ? AddHandpaysAmount : 0.00m;
          _sql_cmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pHandpayType", SqlDbType.Int).Value = (Int32)HandpayType;

          // Any affected-row count other than one, such as 0 when no session has this id, is
          // logged and reported as failure; rows already changed stay in the caller's transaction.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("Handpays.UpdatePlaySession failed. PlaySessionId: " + PlaySessionId);

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // The exception is swallowed; the caller gets false and must decide whether to roll back
        // its transaction.
        Log.Exception(_ex);
      }

      return false;

    }

    //------------------------------------------------------------------------------
    // PURPOSE : Retrieves list of handpays paid at the time interval requested. 
    //
    //  PARAMS:
    //     - INPUT: start date, final date, interval couple of minutes, status
    //
    // RETURNS: 
    //         result: Handpays are true
    //         Table result = Handpays are
    //
    public static Boolean GetHandpaysByFilters(DateTime initDate, DateTime endDate, Nullable<Int32> status, Nullable<Boolean> onlyExternal, out DataTable result)
    {
      StringBuilder _sb;
      string state;
      Boolean _callback;
      Int32 _tmp_tito_time_period;

      result = null;
      state = null;

      // Minutes used below: a handpay with no matched ticket and an HP_DATETIME older than this
      // many minutes counts as expired in the PENDING, ERROR and PAID filters. The call passes 60,
      // 5 and 999999.
      _tmp_tito_time_period = GeneralParam.GetInt32("Cashier.HandPays", "TimePeriod", 60, 5, 999999);

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine("   SELECT    HP_ID,                                        ");
        _sb.AppendLine("             HP_TERMINAL_ID,                               ");
        _sb.AppendLine("             HP_TYPE,                                      ");
        _sb.AppendLine("             HP_TE_NAME,                                   ");
        _sb.AppendLine("             HP_AMOUNT,                                    ");
        _sb.AppendLine("             TE_EXTERNAL_REQUEST_ID,                       ");
        _sb.AppendLine("             HP_STATUS,                                    ");
        _sb.AppendLine("             HP_DATETIME                                   ");
        _sb.AppendLine("        FROM HANDPAYS                                      ");
        _sb.AppendLine("  LEFT JOIN TERMINALS ON TE_TERMINAL_ID = HP_TERMINAL_ID   ");
        _sb.AppendLine("  LEFT JOIN TICKETS ON TI_TICKET_ID = HP_TICKET_ID         ");
        // BETWEEN includes both ends, so rows stamped exactly at initDate or endDate are returned.
        _sb.AppendLine("       WHERE (HP_DATETIME BETWEEN @initDate AND @endDate)  ");
        _sb.AppendLine("         AND HP_TYPE <> 30                                 ");
        // Only types 0, 1, 2, 10, 20, 1000, 1001 and 1010 pass. For types 1 and 1001 the three
        // level branches together accept any level, NULL included. Type 20 passes only when
        // HP_PAYMENT_MODE is non-NULL and not 2, because a NULL payment mode makes the comparison
        // unknown.
        _sb.AppendLine("         AND ((HP_TYPE = 0) OR (HP_TYPE = 2) OR (HP_TYPE = 1 AND ( ( (HP_LEVEL < 1 OR       HP_LEVEL > 32) AND      HP_LEVEL <> 64) OR      (HP_LEVEL IS NULL) )) OR (HP_TYPE = 1 AND HP_LEVEL BETWEEN 1 AND 32) OR (HP_TYPE = 1 AND HP_LEVEL = 64) OR ( (HP_TYPE = 20 AND HP_PAYMENT_MODE <> 2)) OR (HP_TYPE = 1000) OR (HP_TYPE = 1001 AND ( ( (HP_LEVEL < 1 OR       HP_LEVEL > 32) AND      HP_LEVEL <> 64) OR      (HP_LEVEL IS NULL) )) OR (HP_TYPE = 1001 AND HP_LEVEL BETWEEN 1 AND 32) OR (HP_TYPE = 1001 AND HP_LEVEL = 64) OR (HP_TYPE IN (10,1010))) ");

        // A null status, or any value not listed, falls to default and adds no status condition.
        // TI_STATUS below is NULL when the LEFT JOIN found no ticket for the handpay.
        switch (status)
        {
          // PENDING 
          case (int)HANDPAY_STATUS.PENDING:
            // PENDING: the ticket must not be expired, and a row without a ticket must not be
            // older than the period. The 0xF0 part of HP_STATUS must not equal PAID, and HP_STATUS
            // masked with the four summed flags must equal PENDING.
            state = String.Format(" AND ((NOT (TI_STATUS IS NOT NULL AND TI_STATUS = {0}) " +
                                        "AND NOT (TI_STATUS IS NULL AND DATEADD (MINUTE, {1}, HP_DATETIME) < GETDATE()) " +
                                        "AND NOT (HP_STATUS & {2} = {3})) " +
                                        "AND (HP_STATUS & {4} = {5}))",
                                        (Int32)TITO_TICKET_STATUS.EXPIRED,
                                        _tmp_tito_time_period,
                                        0xF0,
                                        (Int32)HANDPAY_STATUS.PAID,
                                        (Int32)HANDPAY_STATUS.VOIDED + (Int32)HANDPAY_STATUS.CURRENTEOD + (Int32)HANDPAY_STATUS.ERROR + (Int32)HANDPAY_STATUS.CANCELED,
                                        (Int32)HANDPAY_STATUS.PENDING);
            break;

          // ERROR
          case (int)HANDPAY_STATUS.ERROR:
            // Because AND binds tighter than OR, a row whose ticket has the expired status matches
            // on that alone. A row without a ticket must be older than the period and also have
            // the four-flag mask equal to ERROR.
            state = String.Format(" AND (((TI_STATUS IS NOT NULL AND TI_STATUS = {0}) " +
                                         "OR ((TI_STATUS IS NULL AND DATEADD (MINUTE, {1}, HP_DATETIME) < GETDATE())) " +
                                         "AND (HP_STATUS & {2} = {3})))",
                                         (Int32)TITO_TICKET_STATUS.EXPIRED,
                                         _tmp_tito_time_period,
                                         (Int32)HANDPAY_STATUS.VOIDED + (Int32)HANDPAY_STATUS.CURRENTEOD + (Int32)HANDPAY_STATUS.ERROR + (Int32)HANDPAY_STATUS.CANCELED,
                                         (Int32)HANDPAY_STATUS.ERROR);
            break;

          // PAID
          case (int)HANDPAY_STATUS.PAID:
            // PAID uses the same expiry exclusions as PENDING, but the placeholders are ordered
            // differently: {2}/{3} require the four-flag mask to equal PENDING, and {4}/{5}
            // require the 0xF0 part to equal PAID.
            state = String.Format(" AND (((NOT (TI_STATUS IS NOT NULL AND TI_STATUS = {0}) " +
                                        "AND NOT (TI_STATUS IS NULL AND DATEADD (MINUTE, {1}, HP_DATETIME) < GETDATE()) " +
                                        "AND (HP_STATUS & {2} = {3})) " +
                                        "AND (HP_STATUS & {4} = {5})))",
                                        (Int32)TITO_TICKET_STATUS.EXPIRED,
                                        _tmp_tito_time_period,
                                        (Int32)HANDPAY_STATUS.VOIDED + (Int32)HANDPAY_STATUS.CURRENTEOD + (Int32)HANDPAY_STATUS.ERROR + (Int32)HANDPAY_STATUS.CANCELED,
                                        (Int32)HANDPAY_STATUS.PENDING,
                                        0xF0,
                                        (Int32)HANDPAY_STATUS.PAID);
            break;

          // CANCELED
          case (int)HANDPAY_STATUS.CANCELED:
            // CANCELED matches rows whose four-flag mask equals either CANCELED or VOIDED, with no
            // ticket or time checks.
            state = String.Format(" AND ((HP_STATUS & {0} = {1}) OR (HP_STATUS & {2} = {3}))", (Int32)HANDPAY_STATUS.VOIDED + (Int32)HANDPAY_STATUS.CURRENTEOD + (Int32)HANDPAY_STATUS.ERROR + (Int32)HANDPAY_STATUS.CANCELED,
                                       (Int32)HANDPAY_STATUS.CANCELED,
                                       (Int32)HANDPAY_STATUS.VOIDED + (Int32)HANDPAY_STATUS.CURRENTEOD + (Int32)HANDPAY_STATUS.ERROR + (Int32)HANDPAY_STATUS.CANCELED,
                                       (Int32)HANDPAY_STATUS.VOIDED);
            break;

          // CURRENTEOD
          case (int)HANDPAY_STATUS.CURRENTEOD:// Get result to show for status = CURRENTEOD
            state = String.Format(" AND ((HP_STATUS & {0} = {1})) ", (Int32)HANDPAY_STATUS.VOIDED + (Int32)HANDPAY_STATUS.CURRENTEOD + (Int32)HANDPAY_STATUS.ERROR + (Int32)HANDPAY_STATUS.CANCELED, (Int32)HANDPAY_STATUS.CURRENTEOD);
            break;
          // ALL
          default:
            // With no status condition, only the date, type and external filters apply.
            state = string.Empty;
            break;
        }

        _sb.AppendLine(state);

        // checking if thre's a flter for externals
        if(onlyExternal.HasValue && onlyExternal == false)
        {
          _sb.AppendLine("         AND TE_EXTERNAL_REQUEST_ID IS NULL                                 ");
        }
        else if(onlyExternal.HasValue && onlyExternal == true)
        {
          _sb.AppendLine("         AND TE_EXTERNAL_REQUEST_ID IS NOT NULL                             ");
        }

        _sb.AppendLine(" ORDER BY   HP_DATETIME ASC");

        // The transaction is only read through and is disposed without a commit.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@initDate", SqlDbType.DateTime).Value = initDate;
            _cmd.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            _cmd.Parameters.Add("@status", SqlDbType.Int).Value = status.HasValue ? (Object)status : DBNull.Value;

            using (SqlDataReader reader = _cmd.ExecuteReader())
            {
              // If the query throws before this point, result stays null and the method returns
              // false.
              result = new DataTable();
              result.Load(reader);
              _callback = true;
            }
          }
        }

        return _callback;
      }
      catch (Exception _ex)
      {
        Log.Message("Error Handpays -> GetHandpaysByFilters()");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns if exist actual handpay from the HandpayRegisterOrCancelParameters object
    /// </summary>
    /// <param name="handpayRegisterOrCancelParameters">HandpayRegisterOrCancelParameters object containing handpay parameters</param>
    /// <param name="handpayId">out Parameter containing the HandpayId if found, if not returns -1</param>
    /// <param name="dbTransaction">IDbTransaction to execute</param>
    /// <returns>True if exist or false if not found</returns>
    public static Boolean GetHandpayByConditions(HandpayRegisterOrCancelParameters handpayRegisterOrCancelParameters, out Int64 handpayId, IDbTransaction dbTransaction)
    {
      // -1 stays as the out value whenever no row matches or an error occurs.
      handpayId = -1;
      
      try
      {
        StringBuilder sqlGetHandpay = new StringBuilder();

        sqlGetHandpay.AppendLine("SELECT                                ");
        sqlGetHandpay.AppendLine("    hp_id                             ");
        sqlGetHandpay.AppendLine("FROM handpays                         ");
        // WHERE 1=1 lets every following condition start with AND.
        sqlGetHandpay.AppendLine("WHERE 1=1                             ");
        sqlGetHandpay.AppendLine("  AND hp_terminal_id  = @pTerminalId  "); // Verify terminal who register handpay
        sqlGetHandpay.AppendLine("  AND hp_datetime     >= @pDatetime   "); // Verify if datetime is same or up to last registered;
        sqlGetHandpay.AppendLine("  AND hp_type         = @pType        "); // Verify if type of handpays its the same
        sqlGetHandpay.AppendLine("  AND (hp_amount       = @pAmount     "); // Verify if the amount of handpay register is the same (for security of not existing in this period another handpay)
        sqlGetHandpay.AppendLine("  OR  (hp_amount       = 0            ");
        // A row matches with the same terminal and type, at or after the given date, and either
        // the same amount or amount 0 with hp_status exactly equal to CURRENTEOD (a whole-value
        // comparison, not a mask). There is no ORDER BY, so with several matches ExecuteScalar
        // returns the first row the server gives.
        sqlGetHandpay.AppendLine("  AND hp_status       = @pStatus ))  "); // Verify in case register of jackpot  amount is expecting to be registered (can be asociated to an amount)

        // dbTransaction must be a SqlTransaction; any other type makes the cast throw, which is
        // logged and returns false.
        using (SqlCommand commandGetHandpay = new SqlCommand(sqlGetHandpay.ToString(), ((SqlTransaction)dbTransaction).Connection, (SqlTransaction)dbTransaction))
        {
          commandGetHandpay.Parameters.Add("@pDatetime", SqlDbType.DateTime).Value = handpayRegisterOrCancelParameters.HandpayDate;
          commandGetHandpay.Parameters.Add("@pAmount", SqlDbType.Money).Value = handpayRegisterOrCancelParameters.HandpayAmount;
          commandGetHandpay.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = handpayRegisterOrCancelParameters.TerminalId;
          commandGetHandpay.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)handpayRegisterOrCancelParameters.HandpayType;
          commandGetHandpay.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.CURRENTEOD;

          Object _handpay_id_obj = commandGetHandpay.ExecuteScalar();

          if (_handpay_id_obj != null && _handpay_id_obj != DBNull.Value)
          {
            // The unboxing cast succeeds only when hp_id comes back as a 64-bit integer.
            handpayId = (Int64)_handpay_id_obj;

            return true;
          }

        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetHandpayByConditions

    //------------------------------------------------------------------------------
    // PURPOSE : Retrieves account id from a handpay .
    //
    //  PARAMS:
    //     - INPUT: HandpayId
    //
    // RETURNS:
    //     - OUTPUT: AccountId 
    // 

    public static bool GetAccountIdFromHandpay(long handpayId, out long accountId)
    {
      // The overload opens its own DB_TRX and never commits it, which is enough for this read.
      using (DB_TRX Trx = new DB_TRX())
      {
        return GetAccountIdFromHandpay(handpayId, out accountId, Trx.SqlTransaction);
      }
    }

    public static bool GetAccountIdFromHandpay(long handpayId, out long accountId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      accountId = 0;

      try
      {
        _sb = new StringBuilder();

        // The account is taken from a play session on the same terminal whose start-to-finish
        // window contains the handpay time. Example: a handpay at 10:30 on terminal 5 matches a
        // terminal 5 session from 10:00 to 11:00. A session with a NULL PS_FINISHED makes BETWEEN
        // unknown and never matches. TOP 1 without ORDER BY picks an unspecified session if
        // windows overlap.
        _sb.AppendLine("    SELECT TOP 1 PS_ACCOUNT_ID                                            ");
        _sb.AppendLine("    FROM PLAY_SESSIONS                                                    ");
        _sb.AppendLine("    INNER JOIN HANDPAYS ON HP_TERMINAL_ID=PS_TERMINAL_ID                  ");
        _sb.AppendLine("    WHERE HP_DATETIME BETWEEN PS_STARTED AND PS_FINISHED                  ");
        _sb.AppendLine("    AND HP_ID = @phandpayId                                               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@phandpayId", SqlDbType.BigInt).Value = handpayId;

          Object _account_id_obj = _sql_cmd.ExecuteScalar();

          if (_account_id_obj != null && _account_id_obj != System.DBNull.Value)
          {
            accountId = (long)_account_id_obj;
          }

          // True means only that the query ran; when no session matched, accountId stays 0.
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    public bool ChangeAccountInHandPayRegisterPendingToPay(Int64 AccountId_Origin, Int64 AccountId_Target, Int64 SessionId, Int64 TerminalId, SqlTransaction SqlTrx)
    {
            Boolean _first_ok;
            StringBuilder _sql_str;
            Boolean _is_origin_virtual;
            Boolean _is_target_virtual;
            DataTable _dt;

      _first_ok = true;
      _sql_str = new StringBuilder();

      try
      {
        // The return values are ignored. On an error the out value is false, so that account is
        // treated as non-virtual.
        IsAccountVirtual(AccountId_Origin, out _is_origin_virtual, SqlTrx);
        IsAccountVirtual(AccountId_Target, out _is_target_virtual, SqlTrx);

        _sql_str.AppendLine(" SELECT HP_ID, HP_STATUS FROM HANDPAYS	");

        // For a virtual origin, handpays with no account on the same terminal and session are also
        // taken.
        if(!_is_origin_virtual)
        {
          _sql_str.AppendLine(" WHERE HP_ACCOUNT_ID = @pAccountId AND	");
        }
        else
        {
          _sql_str.AppendLine(" WHERE (HP_ACCOUNT_ID IS NULL OR HP_ACCOUNT_ID = @pAccountId) AND ");
        }

        _sql_str.AppendLine("       hp_terminal_id = @pTerminalId AND		");
        _sql_str.AppendLine("       (hp_candidate_play_session_id = @pSessionId OR ");
        // The session may be either the current or the previous candidate session of the handpay.
        _sql_str.AppendLine("        hp_candidate_prev_play_session_id = @pSessionId) ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId_Origin;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;

          {
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              _dt = new DataTable("Temporal");

              _dt.Load(_sql_reader);

              foreach (DataRow _dr in _dt.Rows)
              {
                // Only rows whose status has the PENDING flag, as judged by StatusActivated, are
                // moved; other rows are left untouched.
                if (StatusActivated(Convert.ToInt32(_dr["HP_STATUS"]), HANDPAY_STATUS.PENDING))
                {
                  _sql_str = new StringBuilder();

                  if (!_is_target_virtual)
                  {
                    _sql_str.AppendLine(" UPDATE HANDPAYS SET HP_ACCOUNT_ID = @pAccountId ");
                  }
                  else
                  {
                    // For a virtual target the account is cleared to NULL and no @pAccountId
                    // parameter is bound, since the text no longer uses it.
                    _sql_str.AppendLine(" UPDATE HANDPAYS SET HP_ACCOUNT_ID = NULL ");// Clear account for virtual accounts
                  }

                  _sql_str.AppendLine(" WHERE HP_ID = @pHpId ");

                  using (SqlCommand _sql_cmd_upd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
                  {
                    if (!_is_target_virtual)
                    {
                      _sql_cmd_upd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId_Target;
                    }


                    _sql_cmd_upd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = (Int64)_dr["HP_ID"];

                    // Each update overwrites _first_ok, so the result reflects the last updated
                    // row. When no row is pending the method returns true.
                    _first_ok = (_sql_cmd_upd.ExecuteNonQuery() > 0);
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        // Nothing is rolled back here; updates already run remain in the caller's SqlTrx.
        _first_ok = false;
      }

      return _first_ok;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Checks whether the account is a virtual account.
    //
    //  PARAMS:
    //     - INPUT: AccountId
    //     - OUTPUT: IsVirtual
    //
    // RETURNS: True if the check was done, False on error
    // 
    private Boolean IsAccountVirtual(long AccountId, out Boolean IsVirtual, SqlTransaction Trx)
    {
      StringBuilder _sb;

      IsVirtual = false;

      try
      {
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT  1                                        ");
        _sb.AppendLine("   FROM   ACCOUNTS                                ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId             ");
        // An account counts as virtual only when it exists and its AC_TYPE is the virtual cashier
        // or the virtual terminal type; an unknown id gives false.
        _sb.AppendLine("  AND     AC_TYPE IN ( @pAccountVirtualCashier, @pAccountVirtualTerminal) ");
        
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pAccountVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
          _sql_cmd.Parameters.Add("@pAccountVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;

          Object _account_id_obj = _sql_cmd.ExecuteScalar();

          if (_account_id_obj != null && _account_id_obj != System.DBNull.Value)
          {
            IsVirtual = true;
          }
        }

        // True means the check ran. IsVirtual then tells whether any row was found.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("Handpays.IsAccountAnonymousOrVirtual -> AccountId: {0}", AccountId));
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get the Limit to Allow payment
    //
    //  PARAMS:
    //     - INPUT: UserId
    //     
    //     - OUTPUT: Limit to allow payment (decimal)
    //
    // RETURNS:
    //      - true: if the limit was obtained.
    //      - false: otherwise
    public static Boolean GetHandPaysLimitPayment (Int32 UserId, out decimal LimitToAllowPayment, String IsoCode)
    {
      // Opens a transaction on the connection chosen by LocalPaymentSystem.GetConnectionIdentifier
      // rather than the default one.
      using (DB_TRX _db_trx = new DB_TRX(LocalPaymentSystem.GetConnectionIdentifier()))
      {
        return GetHandPaysLimitPayment(UserId, out LimitToAllowPayment, IsoCode, _db_trx.SqlTransaction);
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get the Limit to Allow payment
    //
    //  PARAMS:
    //     - INPUT: 
    //           - UserId
    //           - Trx
    //     
    //     - OUTPUT: Limit to allow payment (decimal)
    //
    // RETURNS:
    //      - true: if the limit was obtained.
    //      - false: otherwise
    public static Boolean GetHandPaysLimitPayment(Int32 UserId, out decimal LimitToAllowPayment, String IsoCode, SqlTransaction Trx)
    {
      LimitToAllowPayment = 0;
      try
      {
        // The site-wide limit from general params, read with a default of 0, is passed with the
        // user and the currency ISO code; the result comes from UserProfileLimitCurrencies. Both a
        // false return and an exception give false here.
        if (UserProfileLimitCurrencies.GetHandPaysLimitPaymentByUserId(UserId, GeneralParam.GetDecimal("Cashier.HandPays", "LimitToAllowPayment", 0), IsoCode, out LimitToAllowPayment, Trx))
        {
          return true;
        }
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    }// GetHandPaysLimitPayment

    //------------------------------------------------------------------------------
    // PURPOSE: Returns True if HandpayType come representing a Undoable handpay status
    //
    //  PARAMS:
    //     - INPUT: 
    //           - HpParams
    //     
    //     - OUTPUT: 
    //           - ErrorMessage : Description
    // RETURNS:
    //           - Undoable : True or False
    public static bool CheckUndoByTicketStatus(HandpayRegisterOrCancelParameters HpParams, out string ErrorMessage)
    {
      ErrorMessage = string.Empty;

      // Undo is allowed only for a cancel request tied to a ticket (TicketId > 0) whose status is
      // VALID. PENDING_PRINT is also allowed while TITO PendingPrint.AllowToRedeem is on, which is
      // the default when unset.
      if (HpParams.CancelHandpay && HpParams.TicketId > 0)
      {
        if (HpParams.TicketStatus == TITO_TICKET_STATUS.VALID || (HpParams.TicketStatus == TITO_TICKET_STATUS.PENDING_PRINT && GeneralParam.GetBoolean("TITO", "PendingPrint.AllowToRedeem", true)))
        {
          return true;
        }
      }

      // Every refused case gets the same message, filled with ticket details. Replace turns the
      // literal backslash-r-backslash-n sequences from the resource into real line breaks.
      ErrorMessage = Resource.String("STR_UNDO_HANDPAY_WRONG_STATUS", Handpays.GetErrorMessageTicketStatus(HpParams)).Replace("\\r\\n", "\r\n");
      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Returns error message with information of Ticket related with handpay to inform about why unable undo handpay
    //
    //  PARAMS:
    //     - INPUT: 
    //           - HpParams : HandpayRegisterOrCancelParameters with information to show.
    //     
    // RETURNS:
    //           - InformationTicket  : Error Message.
    public static String GetErrorMessageTicketStatus(HandpayRegisterOrCancelParameters HpParams)
    {
      StringBuilder _informationTicket;

      _informationTicket = new StringBuilder();

      // Builds five lines, each " - label: value" ending in a newline. The amount is cast to
      // Currency so it prints in currency format.
      _informationTicket.AppendLine(string.Format(" - {0}: {1}", Resource.String("STR_FRM_VOUCHERS_REPRINT_057"), (Currency)HpParams.HandpayAmount));
      _informationTicket.AppendLine(" - " + Resource.String("STR_FRM_HANDPAYS_027") + ": " + HpParams.HandpayDate.ToString());
      _informationTicket.AppendLine(" - " + Resource.String("STR_FRM_HANDPAYS_028") + ": " + HandpayTypeString(HpParams.HandpayType, HpParams.Level));
      _informationTicket.AppendLine(" - " + Resource.String("STR_FRM_VOUCHERS_REPRINT_069") + ": " + HpParams.TerminalName);
      _informationTicket.AppendLine(" - " + TerminalReport.GetReportColumnName(ReportColumn.Provider) + ": " + HpParams.TerminalProvider);

      return _informationTicket.ToString();
    }

    /// <summary>
    /// Mutable holder of handpay data for registering or cancelling. Fields are public and set
    /// directly by callers or by Map.
    /// </summary>
    public class HandpayRegisterOrCancelParameters
    {
      /// <summary>
      /// NONE and DateTime.MinValue mark a type and date that were never set.
      /// </summary>
      public HANDPAY_TYPE HandpayType = HANDPAY_TYPE.NONE;
      public DateTime HandpayDate = DateTime.MinValue;
      public Decimal HandpayAmount;

      public bool CancelHandpay;
      public long CancelPlaySessionId;
      public long CancelMovementId;

      public CardData CardData;
      public int TerminalId;
      public string TerminalProvider = "";
      public string TerminalName = "";
      public Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher Voucher;

      public Currency SessionPlayedAmount = 0;
      public string DenominationStr = "";
      public string DenominationValue = "";

      public int SiteJackpotAwardedOnTerminalId;
      public int Level;
      public Int64 ProgressiveId;
      public Int64 HandpayId;
      public Int32 Status;
      public Ticket TicketTito { get; set; }
      public bool UpdateAccountBalance = true;
      public bool IsApplyTaxes = true;
      public bool IsTicket;
      public Decimal TaxBaseAmount;
      public Decimal TaxBasePct;
      public Decimal TaxAmount;
      public ENUM_TAX_TYPE TaxType;
      public TITO_TICKET_STATUS TicketStatus;

      public Int64 AccountOperationReasonId;
      public String AccountOperationComment = "";
      public Decimal HandpayAmt0;
      public String HandpayCur0 = "";
      public Decimal HandpayAmt1;
      public String HandpayCur1 = "";
      public String AccountOperationCommentHandPay = "";

      public Int64 AccountId;


      public eRoundMode RoundingMode;
      public Decimal RoundedTaxApplied = 0;

      public long TicketId;
      public bool IsPayWithPaymentTicket = false;

      public Boolean? IsTaxable = null;

      public Boolean PastPayment;

      /// <summary>
      /// Decided once per instance, at construction, from the current TITO mode settings.
      /// </summary>
      public WORK_ME_HOW WorkMeHow = (TITO.Utils.IsTitoMode() && !TITO.Utils.IsMico2() ? WORK_ME_HOW.TITO : WORK_ME_HOW.TITA);

      //Return Rounded base
      public int RoundedBase
      {
        get
        {
          // The rounded value is truncated toward zero by the int cast; for example a rounded
          // 123.40 becomes 123. A value outside the int range makes the cast throw
          // OverflowException.
          return (int)TaxParameters.RoundValue(TaxBaseAmount, RoundingMode);
        }
      }

      // Return Rounded Tax
      public int RoundedTax
      {
        get
        {
          // Computed from base times percentage, not from TaxAmount. Example: base 1000 and pct
          // 0.2 give 200 before rounding and truncation.
          return (int)TaxParameters.RoundValue(TaxBaseAmount * TaxBasePct, RoundingMode);
        }
      }

        //------------------------------------------------------------------------------
        // PURPOSE: Return the Country of holder if exist or 0 if is not set or not CardData in class
        //
        // RETURNS: country id of holder or 0 if not set.
        // 
        //   NOTES: by default return 0.
        //
        public int CountryId
        {
          get
          {
            // Either a missing CardData or a missing PlayerTracking yields 0.
            return this.CardData != null && this.CardData.PlayerTracking != null ? this.CardData.PlayerTracking.HolderAddressCountry : 0;
          }
        }

      /// <summary>
      /// Copies the handpay's descriptive and tax fields; HandPay.TaxPct lands in TaxBasePct.
      /// HandpayAmount, HandpayDate, CardData, AccountId and the ticket fields keep their current
      /// values.
      /// </summary>
      public void Map(HandPayCommon HandPay)
      {
        HandpayType = HandPay.Type;
        TerminalId = HandPay.TerminalId;
        TerminalProvider = HandPay.TerminalProvider;
        TerminalName = HandPay.TerminalName;
        SessionPlayedAmount = HandPay.SessionPlayedAmount;
        DenominationStr = HandPay.DenominationStr;
        DenominationValue = HandPay.DenominationValue;
        ProgressiveId = HandPay.ProgressiveId;
        HandpayId = HandPay.HandpayId;
        Level = HandPay.Level;
        Status = HandPay.Status;
        TaxBaseAmount = HandPay.TaxBaseAmount;
        TaxAmount = HandPay.TaxAmount;
        TaxBasePct = HandPay.TaxPct;
        TaxType = HandPay.TaxType;
        AccountOperationReasonId = HandPay.AccountOperationReasonId;
        AccountOperationComment = HandPay.AccountOperationComment;
        HandpayAmt0 = HandPay.Amt0;
        HandpayCur0 = HandPay.Cur0;
        HandpayAmt1 = HandPay.Amt1;
        HandpayCur1 = HandPay.Cur1;
        AccountOperationCommentHandPay = HandPay.AccountOperationCommentHandPays;
        RoundingMode = HandPay.HpRoundingMode;
      }

      public object Copy()
      {
        // MemberwiseClone is shallow: CardData, Voucher and TicketTito stay shared with the
        // original.
        return this.MemberwiseClone();
      }
    }

    /// <summary>
    /// Inputs for an authorized handpay. Its rounding helpers follow the same rules as
    /// HandpayRegisterOrCancelParameters, but use TaxPct.
    /// </summary>
    public class HandpayAuthorizedInputParams
    {
      public Int64 HpId;
      public HANDPAY_STATUS MaskTaxes;
      public HANDPAY_TYPE HpType;
      public Int32 TerminalId;
      public String TerminalName;
      public String TerminalProvider;
      public String TypeName;
      public Decimal Amount;
      public Int64 ProgressiveId;
      public Int32 Level;
      public Int64 OperationId;
      public eRoundMode RoundingMode;

      public Currency SessionPlayedAmount;

      public String DenominacionStr;
      public String DenominacionValue;

      public Int64 AccountId;
      public Decimal TaxPct;
      public Decimal TaxAmount;
      public Decimal TaxBaseAmount;
      public ENUM_TAX_TYPE TaxType { get; set; }

      //return RoundedBase
      public int RoundedBase
      {
        get
        {
          return (int)TaxParameters.RoundValue(TaxBaseAmount, RoundingMode);
        }
      }

      // Return Rounded Tax
      public int RoundedTax
      {
        get
        {
          return (int)TaxParameters.RoundValue(TaxBaseAmount * TaxPct, RoundingMode);
        }
      }
    }

    public class HPAmountsCalculated
    {
      public TYPE_CASH_REDEEM CashRedeem;
      public TYPE_CASH_REDEEM CashRedeemB;
      public TYPE_CASH_REDEEM CashRedeemA;
      public Decimal TaxBaseAmount;
      public Decimal TaxAmount;
      public Percentage TaxPct = 0;

    }

    /// <summary>
    /// Values are set explicitly, so reordering members does not change their numbers.
    /// </summary>
    public enum CODE_ERROR_UPDATE_HANDPAY
    {
      OK = 0,
      ERROR = 1,
      NOT_FOUND = 2,
      GROSS_MISMATCH = 3,
    }

    public enum HANDPAY_MSG
    {
      REGISTER_CONF = 0,
      REGISTER_ERROR = 1,
      REGISTER_NOT_ALLOWED = 2,
      CANCEL_CONF = 3,
      CANCEL_NOT_FOUND = 4,
      CANCEL_NOT_ALLOWED = 5,
      CANCEL_EXPIRED = 6,
      REGISTER_AUTHORIZATION = 7,
      REGISTER_CONF_TITO = 8,
      REGISTER_ERROR_ALREADY_PAID = 9,
      REGISTER_ERROR_VOIDED = 10,
      REGISTER_NEW_PAYEE = 11,
      IS_ANONYMOUS = 12,
      HANDPAY_DUPLICATED = 13,
      REGISTER_IS_LOGGED_IN = 14
    }
    /// <summary>
    /// Created once through the factory with the shared logger when Handpays is first used. An
    /// exception from the factory would surface as a TypeInitializationException at that point.
    /// </summary>
    private static Bralavia.Operations.Application.Controllers.Interfaces.IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Log.GetLogger());
  }
}
