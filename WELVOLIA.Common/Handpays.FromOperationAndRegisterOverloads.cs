/*
 * Loads one handpay row by operation id inside the caller's SQL transaction, and offers several
 * RegisterOrCancel overloads that fill in defaults before forwarding. The loader runs a single
 * parameterised SELECT on the transaction's connection. It converts the stored amount to the site
 * currency in SQL and maps nullable columns to sentinel values. Each RegisterOrCancel overload
 * supplies defaults for the insert flag, ticket, operation code or flags, then forwards. The calls
 * chain through the ticket-taking overload down to the one that also accepts a nullable play
 * session id to update. Out values a caller does not ask for are received in locals and discarded.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Bralavia.Basic;
using WELVOLIA.Common.PlayerTracking;
using static WELVOLIA.Common.Cashier;
using Bralavia.Vouchers.Application.Common;
using Bralavia.CashierTerminal.Application.Common;
using Bralavia.Taxes.Application.Common;
using Bralavia.Logger;
using Bralavia.Database;

namespace WELVOLIA.Common
{
  public partial class Handpays
  {
    /// <summary>
    /// Get handpay from operation id, using sql transaction
    /// </summary>
    /// <param name="OperationId"></param>
    /// <returns></returns>
    public static Handpays GetHandpayFromOperationId(Int64 OperationId, SqlTransaction Trx)
    {
      Handpays _hp_data = null;

      // The instance is created before the query, so when no row matches, the caller gets a
      // default-constructed object instead of null.
      _hp_data = new Handpays();

      StringBuilder _str_bld = new StringBuilder();

      _str_bld.AppendLine("SELECT   HP_TERMINAL_ID");
      _str_bld.AppendLine("       , HP_GAME_BASE_NAME");
      _str_bld.AppendLine("       , HP_DATETIME");
      _str_bld.AppendLine("       , HP_PREVIOUS_METERS");
      // The converted amount starts from HP_AMT0, falling back to HP_AMOUNT when that is NULL. It
      // is converted from HP_CUR0 into the national currency by dbo.ApplyExchange2. When HP_CUR0
      // is NULL, both currency arguments are @pNatCur.
      _str_bld.AppendLine("       , dbo.ApplyExchange2(ISNULL(HP_AMT0, HP_AMOUNT), ISNULL(HP_CUR0, @pNatCur), @pNatCur) AS HP_AMOUNT ");
      _str_bld.AppendLine("       , HP_TE_NAME");
      _str_bld.AppendLine("       , HP_TE_PROVIDER_ID");
      _str_bld.AppendLine("       , HP_MOVEMENT_ID");
      _str_bld.AppendLine("       , HP_TYPE");
      _str_bld.AppendLine("       , HP_PLAY_SESSION_ID");
      _str_bld.AppendLine("       , HP_SITE_JACKPOT_INDEX");
      _str_bld.AppendLine("       , HP_SITE_JACKPOT_NAME");
      _str_bld.AppendLine("       , HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID");
      _str_bld.AppendLine("       , HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID");
      _str_bld.AppendLine("       , HP_STATUS");
      _str_bld.AppendLine("       , HP_SITE_JACKPOT_NOTIFIED");
      _str_bld.AppendLine("       , HP_TICKET_ID");
      _str_bld.AppendLine("       , HP_TRANSACTION_ID");
      _str_bld.AppendLine("       , HP_CANDIDATE_PLAY_SESSION_ID");
      _str_bld.AppendLine("       , HP_CANDIDATE_PREV_PLAY_SESSION_ID");
      _str_bld.AppendLine("       , HP_PROGRESSIVE_ID");
      _str_bld.AppendLine("       , HP_LEVEL");
      _str_bld.AppendLine("       , HP_ID");
      _str_bld.AppendLine("       , HP_STATUS_CHANGED");
      _str_bld.AppendLine("       , HP_TAX_BASE_AMOUNT");
      _str_bld.AppendLine("       , HP_TAX_AMOUNT");
      _str_bld.AppendLine("       , HP_TAX_PCT");
      _str_bld.AppendLine("       , isnull (HP_LONG_POLL_1B_DATA.value('(/WCP_MsgEGMHandpays/Handpays/Handpay/@PartialPayCents)[1]', 'BigInt'), 0) AS HP_PARTIAL_PAY_CENTS");
      _str_bld.AppendLine("       , HP_OPERATION_ID");
      _str_bld.AppendLine("       , ISNULL(HP_AMT0, HP_AMOUNT) AS HP_AMT0 "); // NULL = HP_AMOUNT
      _str_bld.AppendLine("       , ISNULL(HP_CUR0, '') AS HP_CUR0 "); // NULL = ISO of the national currency of the site
      _str_bld.AppendLine("       , HP_AMT1 ");
      _str_bld.AppendLine("       , HP_CUR1 ");
      _str_bld.AppendLine("  FROM   HANDPAYS");
      // There is no ORDER BY, and the reader is advanced only once, so if several rows share the
      // operation id, only the first one returned is mapped.
      _str_bld.AppendLine(" WHERE   HP_OPERATION_ID = @pHpOperationId");

      // The command is bound to Trx's connection and transaction, so it can see rows written
      // earlier in the same transaction. Trx must therefore be open and non-null.
      using (SqlCommand _sql_cmd = new SqlCommand (_str_bld.ToString(), Trx.Connection, Trx ))
      {
        _sql_cmd.Parameters.Add("@pHpOperationId", SqlDbType.BigInt).Value = OperationId;
        // The national currency ISO code comes from the RegionalOptions/CurrencyISOCode general
        // parameter and feeds both ISNULL fallbacks in the amount conversion.
        _sql_cmd.Parameters.Add("@pNatCur", SqlDbType.NVarChar).Value = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "");


        using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
        {
          // When no row matches, an error is logged and the default instance is returned. Callers
          // must inspect its fields, since no exception or null signals the miss.
          if (!_sql_reader.Read())
          {
            Log.Error(string.Format("GetHandpayFromOperationId(OperationId:{0}, Trx), data not found.", OperationId));

            return _hp_data;
          }

          // Ordinals follow the SELECT column order exactly, so adding or reordering a column
          // means renumbering every Get call below. Nullable ids become -1, strings become empty,
          // amounts become 0, and dates become WGDB.Now.
          _hp_data.Hp_Terminal_Id = _sql_reader.IsDBNull(0) ? -1 : _sql_reader.GetInt32(0);
          _hp_data.Hp_Game_Base_Name = _sql_reader.IsDBNull(1) ? string.Empty : _sql_reader.GetString(1);
          // HP_DATETIME, the converted amount, HP_TYPE, HP_SITE_JACKPOT_NOTIFIED and HP_ID are
          // read without a null check, so a NULL in any of them makes the reader throw.
          _hp_data.Hp_Datetime = _sql_reader.GetDateTime(2);
          _hp_data.Hp_Previous_Meters = _sql_reader.IsDBNull(3) ? WGDB.Now : _sql_reader.GetDateTime(3);
          _hp_data.Hp_Amount = _sql_reader.GetDecimal(4);
          _hp_data.Hp_Te_Name = _sql_reader.IsDBNull(5) ? string.Empty : _sql_reader.GetString(5);
          _hp_data.Hp_Te_Provider_Id = _sql_reader.IsDBNull(6) ? string.Empty : _sql_reader.GetString(6);
          _hp_data.Hp_Movement_Id = _sql_reader.IsDBNull(7) ? -1 : _sql_reader.GetInt64(7);
          _hp_data.Hp_Type = _sql_reader.GetInt32(8);
          _hp_data.Hp_Play_Session_Id = _sql_reader.IsDBNull(9) ? -1 : _sql_reader.GetInt64(9);
          _hp_data.Hp_Site_Jackpot_Index = _sql_reader.IsDBNull(10) ? -1 : _sql_reader.GetInt32(10);
          _hp_data.Hp_Site_Jackpot_Name = _sql_reader.IsDBNull(11) ? string.Empty : _sql_reader.GetString(11);
          _hp_data.Hp_Site_Jackpot_Awarded_On_Terminal_Id = _sql_reader.IsDBNull(12) ? -1 : _sql_reader.GetInt32(12);
          _hp_data.Hp_Site_Jackpot_Awarded_To_Account_Id = _sql_reader.IsDBNull(13) ? -1 : _sql_reader.GetInt64(13);
          _hp_data.Hp_Status = _sql_reader.IsDBNull(14) ? -1 : _sql_reader.GetInt32(14);
          _hp_data.Hp_Site_Jackpot_Notified = _sql_reader.GetBoolean(15);
          _hp_data.Hp_Ticket_Id = _sql_reader.IsDBNull(16) ? -1 : _sql_reader.GetInt64(16);
          _hp_data.Hp_Transaction_Id = _sql_reader.IsDBNull(17) ? -1 : _sql_reader.GetInt64(17);
          _hp_data.Hp_Candidate_Play_Session_Id = _sql_reader.IsDBNull(18) ? -1 : _sql_reader.GetInt64(18);
          _hp_data.Hp_Candidate_Prev_Play_Session_Id = _sql_reader.IsDBNull(19) ? -1 : _sql_reader.GetInt64(19);
          _hp_data.Hp_Progressive_Id = _sql_reader.IsDBNull(20) ? -1 : _sql_reader.GetInt64(20);
          _hp_data.Hp_Level = _sql_reader.IsDBNull(21) ? -1 : _sql_reader.GetInt32(21);
          _hp_data.Hp_Id = _sql_reader.GetInt64(22);
          _hp_data.Hp_Status_Changed = _sql_reader.IsDBNull(23) ? WGDB.Now : _sql_reader.GetDateTime(23);
          _hp_data.Hp_Tax_Base_Amount = _sql_reader.IsDBNull(24) ? 0 : _sql_reader.GetDecimal(24);
          _hp_data.Hp_Tax_Amount = _sql_reader.IsDBNull(25) ? 0 : _sql_reader.GetDecimal(25);
          _hp_data.Hp_Tax_Pct = _sql_reader.IsDBNull(26) ? 0 : _sql_reader.GetDecimal(26);
          // The cents are cast to decimal before dividing, so no integer truncation occurs. For
          // example, 1250 becomes 12.50.
          _hp_data.Hp_Partial_Pay = _sql_reader.IsDBNull(27) ? 0 : (decimal)_sql_reader.GetInt64(27) / 100;
          _hp_data.Hp_Operation_Id = _sql_reader.IsDBNull(28) ? 0 : _sql_reader.GetInt64(28);
          // HP_AMT0 was already coalesced to HP_AMOUNT in SQL, so the 0 fallback applies only when
          // both are NULL.
          _hp_data.Hp_Amt_0 = _sql_reader.IsDBNull(29) ? 0 : _sql_reader.GetDecimal(29);
          _hp_data.Hp_Cur_0 = _sql_reader.IsDBNull(30) ? string.Empty : _sql_reader.GetString(30);
          _hp_data.Hp_Amt_1 = _sql_reader.IsDBNull(31) ? 0 : _sql_reader.GetDecimal(31);
          _hp_data.Hp_Cur_1 = _sql_reader.IsDBNull(32) ? string.Empty : _sql_reader.GetString(32);

          // Returning inside both using blocks still disposes the reader and the command.
          return _hp_data;
        } // using SqlDataReader
      } // using SqlCommand
    }

    /// <summary>
    /// Register or Cancel the handpay
    /// </summary>
    /// <param name="InputHandpay"></param>
    /// <param name="SessionInfo"></param>
    /// <param name="OperationCode"></param>
    /// <param name="HandpayErrorMsg"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean RegisterOrCancel(HandpayRegisterOrCancelParameters InputHandpay, CashierSessionInfo SessionInfo, OperationCode OperationCode,
                                           out Int16 HandpayErrorMsg, SqlTransaction Trx)
    {
      // Always requests a new operation insert (InsertOperation true) and discards the resulting
      // operation id, passing only the error code back to the caller.
      Int64 _operation_id = 0;
      return RegisterOrCancel(InputHandpay, SessionInfo, true, OperationCode, ref _operation_id, out HandpayErrorMsg, Trx);
    } // RegisterOrCancel

    /// <summary>
    /// Register or cancel the handpay
    /// </summary>
    /// <param name="InputHandpay"></param>
    /// <param name="SessionInfo"></param>
    /// <param name="OperationCode"></param>
    /// <param name="UpdatePlaySessionId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns> 
    public static Boolean RegisterOrCancel(HandpayRegisterOrCancelParameters InputHandpay, CashierSessionInfo SessionInfo, OperationCode OperationCode, Nullable<Int64> UpdatePlaySessionId, SqlTransaction Trx)
    {
      // The operation id, play session id and error code are all discarded, so the caller sees
      // only the boolean result.
      Int64 _operation_id = 0;
      Int64 _play_session_id;
      Int16 _handpay_error;
      // Goes straight to the overload with the play-session parameter. It passes a null ticket,
      // InsertOperation true and isPaymentByTicket false, and forwards UpdatePlaySessionId
      // unchanged.
      return RegisterOrCancel(InputHandpay, SessionInfo, true, null, OperationCode, UpdatePlaySessionId, ref _operation_id, out _play_session_id, out _handpay_error, Trx, false);
    } // RegisterOrCancel

    /// <summary>
    /// Lets the caller choose whether an operation is inserted and receive the operation id through
    /// ref, while the play session id is dropped.
    /// </summary>
    public static Boolean RegisterOrCancel(HandpayRegisterOrCancelParameters InputHandpay, CashierSessionInfo SessionInfo, Boolean InsertOperation, 
                                           OperationCode OperationCode, ref Int64 OperationId,
                                           out Int16 HandpayErrorMsg, SqlTransaction Trx, Boolean isPaymentByTicket = false)
    {
      Int64 _play_session_id;
      // The ticket is taken from InputHandpay.TicketTito rather than from a parameter, so
      // InputHandpay must be non-null here.
      return RegisterOrCancel(InputHandpay, SessionInfo, InsertOperation, InputHandpay.TicketTito, OperationCode, ref OperationId, out _play_session_id, out HandpayErrorMsg, Trx, isPaymentByTicket);
    }
    
    /// <summary>
    /// For callers without an operation code or ticket who need the resulting play session id back.
    /// </summary>
    public static Boolean RegisterOrCancel(HandpayRegisterOrCancelParameters InputHandpay, CashierSessionInfo SessionInfo, Boolean InsertOperation, 
                                           ref Int64 OperationId, out Int64 PlaySessionId,
                                           out Int16 HandpayErrorMsg, SqlTransaction Trx)
    {
      // Passes a null ticket and the default OperationCode value, leaving isPaymentByTicket,
      // voucherIdLps and isTitoTicketService at their defaults of false, 0 and false.
      return RegisterOrCancel(InputHandpay, SessionInfo, InsertOperation, null, default(OperationCode), ref OperationId, out PlaySessionId, out HandpayErrorMsg, Trx);
    }

    /// <summary>
    /// Same as the previous overload, but lets the caller set the TITO ticket service flag. Note
    /// that Trx comes after that flag in this signature.
    /// </summary>
    public static Boolean RegisterOrCancel(HandpayRegisterOrCancelParameters InputHandpay, CashierSessionInfo SessionInfo, Boolean InsertOperation,
                                           ref Int64 OperationId, out Int64 PlaySessionId,
                                           out Int16 HandpayErrorMsg, bool IsTitoTicketService, SqlTransaction Trx)
    {
      // Spells out isPaymentByTicket false and voucherIdLps 0, because positional arguments are
      // needed to reach isTitoTicketService.
      return RegisterOrCancel(InputHandpay, SessionInfo, InsertOperation, null, default(OperationCode), ref OperationId, out PlaySessionId, out HandpayErrorMsg, Trx, false, 0,IsTitoTicketService);
    }

    /// <summary>
    /// Register or cancel the handpay
    /// </summary>
    /// <param name="InputHandpay"></param>
    /// <param name="SessionInfo"></param>
    /// <param name="InsertOperation"></param>
    /// <param name="Ticket"></param>
    /// <param name="OperationCode"></param>
    /// <param name="OperationId"></param>
    /// <param name="PlaySessionId"></param>
    /// <param name="HandpayErrorMsg"></param>
    /// <param name="Trx"></param>
    /// <param name="isPaymentByTicket"></param>
    /// <param name="voucherIdLps"></param>
    /// <param name="isTitoTicketService"></param>
    /// <returns></returns>
    public static Boolean RegisterOrCancel(HandpayRegisterOrCancelParameters InputHandpay, CashierSessionInfo SessionInfo, Boolean InsertOperation,
                                           WELVOLIA.Common.VoucherValidationNumber Ticket,
                                           OperationCode OperationCode, ref Int64 OperationId, out Int64 PlaySessionId,
                                           out Int16 HandpayErrorMsg, SqlTransaction Trx, Boolean isPaymentByTicket = false, Int64 voucherIdLps = 0,
                                           Boolean isTitoTicketService = false)
    {
      // The nullable play session id to update is passed as null through default(Nullable<Int64>).
      // Every other argument, including the optional flags and voucherIdLps, is forwarded
      // unchanged.
      return RegisterOrCancel(InputHandpay, SessionInfo, InsertOperation, Ticket, OperationCode, default(Nullable<Int64>), ref OperationId, out PlaySessionId, out HandpayErrorMsg, Trx, isPaymentByTicket, voucherIdLps,
                                           isTitoTicketService);
    } // RegisterOrCancel
  } // Handpays
} // WELVOLIA.Common
