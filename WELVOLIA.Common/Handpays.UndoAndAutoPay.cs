/*
 * Finds paid or canceled handpays that can still be undone, reverses them, and can also pay a
 * handpay automatically through a system cashier session. The lookup methods (GetHandpayForUndo
 * and the two GetHandpayForUndoLPS overloads) find the original operation inside a cancel window
 * of GetCancelTimePeriod minutes. They then call GetHandpayParamsForUndo to fill a
 * HandpayRegisterOrCancelParameters object with the handpay row, its ticket status and the
 * account's CardData. Callers pass that object, with the operation id and date found, to
 * UndoHandpay or UndoHandpayLPS, which check the window and status again before cancelling
 * tickets, building vouchers and changing the handpay record. All SQL runs on the caller's
 * transaction, except in the overloads that open their own DB_TRX.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Operations.Application.Interfaces;
using Bralavia.Buckets.Application.Interfaces;
using Bralavia.Promotions.Application.Interfaces;
using Bralavia.Logger.Enums;
using Bralavia.Drawings.Application;
using Bralavia.CommonExtended;
using Bralavia.Drawings.Application.BusinessLogics;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Extensions;
using Bralavia.Vouchers.Application.Data.Managers;
using Bralavia.Vouchers.Application.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Formatters;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Managers;
using VoucherType = Bralavia.Vouchers.Application.Common.Enums.Voucher.VoucherType;

using WELVOLIA.Entrances.BlackList.Model;
using WELVOLIA.Entrances.BlackList.Model.GlobalBlacklist;
using WELVOLIA.Common.VoucherBusinessLogic;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Drawings.Application.Data.Dtos;


namespace WELVOLIA.Common
{
  public partial class Handpays
  {

    #region "Undo Handpay"

    /// <summary>
    /// Get handpay from Handpays for undo
    /// </summary>
    /// <param name="HandpayId"></param>
    /// <param name="AccountId"></param>
    /// <param name="HpParams"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetHandpayParamsForUndo(Int64 HandpayId, Int64 AccountId, out HandpayRegisterOrCancelParameters HpParams, SqlTransaction Trx)
    {
      CardData _card_data;

      HpParams = null;

      try
      {
        // The account's card data is loaded first; if that lookup fails, no handpay query is run
        // and HpParams stays null.
        _card_data = new CardData();
        if (!CardData.DB_CardGetAllData(AccountId, _card_data, false/*ExcludeCashIn*/, Trx))
        {
          return false;
        }

        // One handpay is read by id and left-joined to TICKETS, so a handpay with no ticket still
        // returns a row with a null TI_STATUS. The ordinal comments on each column must stay in
        // step with the GetXxx(n) calls below.
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("     SELECT   HP_TYPE                                                ");           //0
        _sb.AppendLine("            , HP_DATETIME                                            ");           //1
        _sb.AppendLine("            , HP_AMOUNT                                              ");           //2
        _sb.AppendLine("            , HP_PLAY_SESSION_ID                                     ");           //3
        _sb.AppendLine("            , HP_MOVEMENT_ID                                         ");           //4
        _sb.AppendLine("            , HP_TERMINAL_ID                                         ");           //5
        _sb.AppendLine("            , HP_TE_PROVIDER_ID                                      ");           //6
        _sb.AppendLine("            , HP_TE_NAME                                             ");           //7
        _sb.AppendLine("            , HP_LEVEL                                               ");           //8
        _sb.AppendLine("            , HP_PROGRESSIVE_ID                                      ");           //9
        _sb.AppendLine("            , HP_ID                                                  ");           //10
        _sb.AppendLine("            , HP_STATUS                                              ");           //11
        _sb.AppendLine("            , HP_TAX_BASE_AMOUNT                                     ");           //12
        _sb.AppendLine("            , HP_TAX_AMOUNT                                          ");           //13
        _sb.AppendLine("            , HP_TAX_PCT                                             ");           //14
        _sb.AppendLine("            , ISNULL (HP_AMT0,HP_AMOUNT) AS HP_AMT0                  ");           //15         
        _sb.AppendLine("            , HP_TICKET_ID                                           ");           //16
        _sb.AppendLine("            , TI_STATUS                                              ");           //17         
        _sb.AppendLine("       FROM   HANDPAYS                                               ");
        _sb.AppendLine("  LEFT JOIN   TICKETS                                                ");
        _sb.AppendLine("         ON   TI_TICKET_ID = HP_TICKET_ID                            ");
        _sb.AppendLine("      WHERE   HP_ID = @pHandpayId                                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pHandpayId", SqlDbType.BigInt).Value = HandpayId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // An unknown id logs a message and returns false with HpParams still null.
            if (!_reader.Read())
            {
              Log.Message("GetHandpayData: Error reading hp, HpId = " + HandpayId.ToString());

              return false;
            }

            // Columns 0-7, 10 and 11 are read with no null check, so a null in any of them throws
            // and the catch turns it into a false return. The nullable columns below fall back to
            // 0.
            HpParams = new HandpayRegisterOrCancelParameters();
            HpParams.HandpayType = (HANDPAY_TYPE)_reader.GetInt32(0);
            HpParams.HandpayDate = _reader.GetDateTime(1);
            HpParams.HandpayAmount = _reader.GetDecimal(2);
            HpParams.CancelPlaySessionId = _reader.GetInt64(3);
            HpParams.CancelMovementId = _reader.GetInt64(4);
            HpParams.CardData = _card_data;
            HpParams.TerminalId = _reader.GetInt32(5);
            HpParams.TerminalProvider = _reader.GetString(6);
            HpParams.TerminalName = _reader.GetString(7);
            HpParams.Level = _reader.IsDBNull(8) ? 0 : _reader.GetInt32(8);
            HpParams.ProgressiveId = _reader.IsDBNull(9) ? 0 : _reader.GetInt64(9);
            HpParams.HandpayId = _reader.GetInt64(10);
            HpParams.Status = _reader.GetInt32(11);
            HpParams.TaxBaseAmount = _reader.IsDBNull(12) ? 0 : _reader.GetDecimal(12);
            HpParams.TaxAmount = _reader.IsDBNull(13) ? 0 : _reader.GetDecimal(13);
            HpParams.TaxBasePct = _reader.IsDBNull(14) ? 0 : _reader.GetDecimal(14);
            // The SQL already replaces a null HP_AMT0 with HP_AMOUNT, so this reads 0 only when
            // both are null.
            HpParams.HandpayAmt0 = _reader.IsDBNull(15) ? 0 : _reader.GetDecimal(15);
            HpParams.TicketId = _reader.IsDBNull(16) ? 0 : _reader.GetInt64(16);
            // A null TI_STATUS (no ticket, or no matching ticket row) is reported as CANCELED, so
            // a handpay without a ticket counts as having its ticket already closed.
            HpParams.TicketStatus = _reader.IsDBNull(17) ? TITO_TICKET_STATUS.CANCELED : (TITO_TICKET_STATUS)_reader.GetInt32(17);
          }

          // True is returned only after the reader is disposed, so the caller can run further
          // commands on the same connection.
          return true;
        }
      }
      catch (Exception ex)
      {
        // If the failure comes after HpParams was created, the caller still gets that partly
        // filled object together with the false result.
        Log.Exception(ex);
      }

      return false;
    } // GetHandpayParamsForUndo

    /// <summary>
    /// Get handpay data for undo operation (search the OperationId by handpay date)
    /// </summary>
    /// <param name="CashierId"></param>
    /// <param name="SessionId"></param>
    /// <param name="HandPayDate"></param>
    /// <param name="OperationId"></param>
    /// <param name="DateTimeOperation"></param>
    /// <param name="HpParams"></param>
    /// <param name="TicketsForUndo"></param>
    /// <param name="ErrorMessage"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetHandpayForUndoLPS(Int64 CashierId,
                                               Int64 SessionId,
                                               DateTime HandPayDate,
                                               out Int64 OperationId,
                                               out DateTime DateTimeOperation,
                                               out HandpayRegisterOrCancelParameters HpParams,
                                               out List<Int64> TicketsForUndo,
                                               out String ErrorMessage,
                                               SqlTransaction Trx
      )
    {
      // Every out value is set before the try, so each return path leaves them defined. In this
      // overload DateTimeOperation always stays at the current local time.
      ErrorMessage = String.Empty;
      TicketsForUndo = new List<Int64>();
      OperationId = 0;
      DateTimeOperation = DateTime.Now;
      HpParams = null;

      int _cancel_time_period;
      long _account_id = 0;
      long _handpay_id = 0;

      // The window is in minutes. It is read once and formatted into the SQL text below.
      _cancel_time_period = GetCancelTimePeriod();

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        // The first column is a constant null, so the reads below start at index 1. The filter
        // keeps handpays whose status changed within the window, whose HP_DATETIME equals the
        // given date exactly and whose status is not NONE. Example: with a period of 30,
        // hp_status_changed must be later than GETDATE() minus 30 minutes.
        _sb.AppendLine("SELECT TOP 1 NULL AS CM_SESSION_ID                                              ");
        _sb.AppendLine("     , ISNULL(hp_account_id, 0)                                                 ");
        _sb.AppendLine("     , ISNULL(hp_operation_id, 0)                                               ");
        _sb.AppendLine("     , ISNULL(hp_id, 0)                                                         ");
        _sb.AppendLine("FROM HANDPAYS                                                                   ");
        _sb.AppendLine(String.Format("WHERE hp_status_changed > DATEADD(minute,- {0}, GETDATE())   ", _cancel_time_period));
        _sb.AppendLine(@"AND HP_DATETIME =  CONVERT(DATETIME, @pHandPayDateTime)            ");
        _sb.AppendLine(String.Format(@"AND HP_STATUS <> {0}                                 "
                                    , (int)HANDPAY_STATUS.NONE));

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pHandpayDateTime", SqlDbType.DateTime).Value = HandPayDate;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // With no matching row, the account, operation and handpay ids all stay 0. The ISNULL
            // calls in the query make each column a number, so long.Parse does not see an empty
            // string.
            if (_reader.Read())
            {
              _account_id = long.Parse(_reader[1].ToString());
              OperationId = long.Parse(_reader[2].ToString());
              _handpay_id = long.Parse(_reader[3].ToString());
            }
          }
        }

        // Here the tickets are collected before the handpay parameters are loaded. The operation's
        // tickets are compared with the count the ticket module reports as undoable, and any
        // difference refuses the undo.
        WELVOLIA.CommonA.Ticket.DB_GetTicketsFromOperation(OperationId, out TicketsForUndo, Trx, 0);

        if (WELVOLIA.CommonA.Ticket.CountUndoableTicketsForOperation(OperationId, Trx) != TicketsForUndo.Count)
        {
          // The resource text holds the literal sequence backslash-r-backslash-n, which is
          // replaced with a real line break for display.
          ErrorMessage = Resource.String("STR_UNDO_HANDPAY_WRONG_STATUS_PARTIAL_TICKETS", GetErrorMessageTicketStatus(HpParams)).Replace("\\r\\n", "\r\n");

          return false;
        }

        // A handpay id of 0 means the window query found nothing. That case returns false with an
        // empty ErrorMessage, and so does a failed parameter load.
        if (_handpay_id.Equals(0) || !GetHandpayParamsForUndo(_handpay_id, _account_id, out HpParams, Trx))
        {
          return false;
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("Class: WELVOLIA.CommonA.Handpays | Method: GetHandpayForUndoLPS |  params: CashierId: {0} - SessionId: {1} - HandpayDate: {2}",
                                                  CashierId, SessionId, HandPayDate));
        Log.Exception(_ex);
      }

      return false;
    } // GetHandpayForUndoLPS

    /// <summary>
    /// Get handpay data for undo operation (search the OperationId by handpay id)
    /// </summary>
    /// <param name="CashierId"></param>
    /// <param name="SessionId"></param>
    /// <param name="HandPayId"></param>
    /// <param name="OperationId"></param>
    /// <param name="DateTimeOperation"></param>
    /// <param name="HpParams"></param>
    /// <param name="TicketsForUndo"></param>
    /// <param name="ErrorMessage"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetHandpayForUndoLPS(Int64 CashierId,
                                               Int64 SessionId,
                                               Int64 HandPayId,
                                               out Int64 OperationId,
                                               out DateTime DateTimeOperation,
                                               out HandpayRegisterOrCancelParameters HpParams,
                                               out List<Int64> TicketsForUndo,
                                               out String ErrorMessage,
                                               SqlTransaction Trx
      )
    {
      // Same out defaults as the date-based overload. DateTimeOperation is again left at the
      // current time.
      ErrorMessage = String.Empty;
      TicketsForUndo = new List<Int64>();
      OperationId = 0;
      DateTimeOperation = DateTime.Now;
      HpParams = null;

      int _cancel_time_period;
      long _account_id = 0;

      _cancel_time_period = GetCancelTimePeriod();

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT TOP 1 NULL AS CM_SESSION_ID                                              ");
        _sb.AppendLine("     , ISNULL(hp_account_id, 0)                                                 ");
        _sb.AppendLine("     , ISNULL(hp_operation_id, 0)                                               ");
        _sb.AppendLine("FROM HANDPAYS                                                                   ");
        // The window filter is the same, but the handpay is chosen by id and there is no status
        // condition. HandPayId is formatted into the text as a number.
        _sb.AppendLine(String.Format("WHERE hp_status_changed > DATEADD(minute,- {0}, GETDATE())   ", _cancel_time_period));
        _sb.AppendLine(String.Format(@"AND HP_ID = {0}                                                        ", HandPayId));

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // When no row is inside the window, the account and operation ids stay 0, and the
            // parameter load below still runs with account id 0.
            if (_reader.Read())
            {
              _account_id = long.Parse(_reader[1].ToString());
              OperationId = long.Parse(_reader[2].ToString());

            }
          }
        }

        // Unlike the date-based overload, the parameters are loaded before the ticket check, so
        // HpParams is filled when the partial-ticket message is built.
        if (!GetHandpayParamsForUndo(HandPayId, _account_id, out HpParams, Trx))
        {
          return false;
        }

        // This call passes the cancel period as the last argument, where the date-based overload
        // passes 0.
        WELVOLIA.CommonA.Ticket.DB_GetTicketsFromOperation(OperationId, out TicketsForUndo, Trx, _cancel_time_period);

        if (WELVOLIA.CommonA.Ticket.CountUndoableTicketsForOperation(OperationId, Trx) != TicketsForUndo.Count)
        {
          ErrorMessage = Resource.String("STR_UNDO_HANDPAY_WRONG_STATUS_PARTIAL_TICKETS", GetErrorMessageTicketStatus(HpParams)).Replace("\\r\\n", "\r\n");

          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("Class: WELVOLIA.CommonA.Handpays | Method: GetHandpayForUndoLPS |  params: CashierId: {0} - SessionId: {1} - HandpayId: {2}",
                                                  CashierId, SessionId, HandPayId));
        Log.Exception(_ex);
      }

      return false;
    } // GetHandpayForUndoLPS

    /// <summary>
    /// Get handpay data for undo operation (search the OperationId by cashier session and handpay id)
    /// </summary>
    /// <param name="CashierId"></param>
    /// <param name="SessionId"></param>
    /// <param name="HandPayId"></param>
    /// <param name="OperationId"></param>
    /// <param name="DateTimeOperation"></param>
    /// <param name="HpParams"></param>
    /// <returns></returns>
    public static Boolean GetHandpayForUndo(Int64 CashierId, 
                                            Int64 SessionId, 
                                            Int64 HandPayId, 
                                            out Int64 OperationId, 
                                            out DateTime DateTimeOperation, 
                                            out HandpayRegisterOrCancelParameters HpParams)
    {
      // This overload opens its own transaction and hands it to the overload below; the out values
      // are passed through whatever the result.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (GetHandpayForUndo(CashierId, SessionId, HandPayId, out OperationId, out DateTimeOperation, out HpParams, _db_trx.SqlTransaction))
        {

          return true;
        }
      }

      return false;
    } // GetHandpayForUndo

    /// <summary>
    /// Get handpay data for undo operation (search the OperationId by cashier session and handpay id)
    /// </summary>
    /// <param name="CashierId"></param>
    /// <param name="SessionId"></param>
    /// <param name="HandPayId"></param>
    /// <param name="OperationId"></param>
    /// <param name="DateTimeOperation"></param>
    /// <param name="HpParams"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetHandpayForUndo(Int64 CashierId, 
                                            Int64 SessionId, 
                                            Int64 HandPayId, 
                                            out Int64 OperationId, 
                                            out DateTime DateTimeOperation, 
                                            out HandpayRegisterOrCancelParameters HpParams,
                                            SqlTransaction Trx)
    {
      // MinValue marks "no operation found". The loop below resets it for each row, and the code
      // after the loop resets it again.
      OperationId = 0;
      DateTimeOperation = DateTime.MinValue;
      HpParams = null;


      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        // Returns cashier movements of the four handpay movement types that belong to this cashier
        // and session, are linked to the handpay through CM_RELATED_ID, fall within the cancel
        // window and have no undo status yet. They come newest first, so the loop below prefers
        // the latest movement.
        _sb.AppendLine("  SELECT   ISNULL(CM_OPERATION_ID,0)                                                                  ");
        _sb.AppendLine("         , ISNULL(CM_RELATED_ID,0)                                                                    ");
        _sb.AppendLine("         , ISNULL(CM_ACCOUNT_ID,0)                                                                    ");
        _sb.AppendLine("         , CM_DATE                                                                                    ");
        _sb.AppendLine("         , CM_TYPE                                                                                    ");
        _sb.AppendLine("    FROM   CASHIER_MOVEMENTS                                                                          ");
        _sb.AppendLine("   WHERE   CM_TYPE IN (@pHandpay,@pManualHandpay,@pManualHandpayPaymentTicket,@pHandpayPaymentTicket) ");
        _sb.AppendLine("     AND   CM_CASHIER_ID = @pCashierId                                                                ");
        _sb.AppendLine("     AND   CM_SESSION_ID = @pSessionId                                                                ");
        _sb.AppendLine("     AND   CM_DATE > DATEADD(minute,-@pCancelTimePeriod,GETDATE())                                    ");
        _sb.AppendLine("     AND   CM_RELATED_ID = @pHanPayId                                                                 ");
        _sb.AppendLine("     AND   CM_UNDO_STATUS IS NULL                                                                     ");
        _sb.AppendLine("ORDER BY   CM_MOVEMENT_ID DESC                                                                        ");
        GetTimePeriod();
        int _cancel_time_period;
        _cancel_time_period = GetCancelTimePeriod();

        Int64 _oper_id = 0;
        Int64 _related_id = 0;
        Int64 _account_id = 0;
        CASHIER_MOVEMENT _type;

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCancelTimePeriod", SqlDbType.Int).Value = _cancel_time_period;
          _cmd.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = CashierId;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.Add("@pHandpay", SqlDbType.Int).Value = CASHIER_MOVEMENT.HANDPAY;
          _cmd.Parameters.Add("@pManualHandpay", SqlDbType.Int).Value = CASHIER_MOVEMENT.MANUAL_HANDPAY;
          _cmd.Parameters.Add("@pManualHandpayPaymentTicket", SqlDbType.Int).Value = CASHIER_MOVEMENT.MANUAL_HANDPAY_VOUCHER;
          _cmd.Parameters.Add("@pHandpayPaymentTicket", SqlDbType.Int).Value = CASHIER_MOVEMENT.HANDPAY_VOUCHER;
          _cmd.Parameters.Add("@pHanPayId", SqlDbType.BigInt).Value = HandPayId;

          DataTable _dt_handpays;

          // The rows are copied into a DataTable so the reader is closed before
          // GetHandpayParamsForUndo runs its own commands on the same connection. Without multiple
          // active result sets, an open reader would block those commands.
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            _dt_handpays = new DataTable();
            _dt_handpays.Load(_reader);
          }

          // The outputs are reset at the top of each row, so a row that does not qualify leaves
          // nothing behind for the next one.
          foreach(DataRow _row_handpay in _dt_handpays.Rows)
          {
            OperationId = 0;
            DateTimeOperation = DateTime.MinValue;
            HpParams = null;

            // Columns 0-2 are wrapped in ISNULL in the query, so the casts to Int64 do not meet
            // DBNull.
            _oper_id = (Int64)_row_handpay[0];
            _related_id = (Int64)_row_handpay[1];
            _account_id = (Int64)_row_handpay[2];
            _type = (CASHIER_MOVEMENT)_row_handpay[4];

            // A zero account, handpay or operation id ends the whole search with false; it does
            // not skip to the next row.
            if (_account_id == 0
                || _related_id == 0
                || _oper_id == 0)
            {
              Log.Message("GetHandpayForUndo: Data not found: OperationId: " + _oper_id.ToString() + ", HpId = " + _related_id.ToString() + ", AccountId " + _account_id.ToString());
              return false;
            }

            if (!GetHandpayParamsForUndo(_related_id, _account_id, out HpParams, Trx))
            {
              return false;
            }

            // When the handpay has a ticket, the TITO ticket is loaded so the undo can work with
            // it.
            if (HpParams.TicketId > 0)
            {
              HpParams.TicketTito = WELVOLIA.CommonA.Ticket.LoadTicket(HpParams.TicketId);
            }

            // Check if PaymentTicket
            HpParams.IsPayWithPaymentTicket = _type == CASHIER_MOVEMENT.HANDPAY_VOUCHER
                                              || _type == CASHIER_MOVEMENT.MANUAL_HANDPAY_VOUCHER;

            // A row qualifies only when the handpay is paid or canceled and its type is neither
            // NO_PROGRESSIVE_REQUIRED nor PROMO_NO_RE. The first such row, which is the newest,
            // supplies the operation id and date, and the loop stops there.
            if (StatusActivated(HpParams.Status, HANDPAY_STATUS.PAID)
                || StatusActivated(HpParams.Status, HANDPAY_STATUS.CANCELED))          // Paid or Canceled
            {
              if (HpParams.HandpayType != HANDPAY_TYPE.NO_PROGRESSIVE_REQUIRED && HpParams.HandpayType != HANDPAY_TYPE.PROMO_NO_RE)
              {
                OperationId = _oper_id;
                DateTimeOperation = (DateTime)_row_handpay[3];

                break;
              }
            }
          }
        }

        // Returns true even when nothing qualified, with OperationId 0 and HpParams null. Callers
        // must test OperationId, not only the result. Example: a single movement whose handpay
        // type is PROMO_NO_RE goes through the loop without a break, so the method returns true
        // with OperationId 0.
        if (OperationId == 0)
        {
          HpParams = null;
          DateTimeOperation = DateTime.MinValue;
        }

        return true;
        
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetHandpayForUndo

    /// <summary>
    /// Undo Handpay (LPS)
    ///  - TICKET: Set status of Handpay to 'NONE'
    ///  - INPUT: 
    ///     - HpParams
    ///     - OperationIdForUndo
    ///     - DateTimeUndoOperation
    ///     - TicketsForUndo
    ///     - SessionInfo
    ///  - OUTPUT:
    ///     - ErrorMessage
    ///     - VoucherGenerated
    /// </summary>
    public static Boolean UndoHandpayLPS(HandpayRegisterOrCancelParameters HpParams
      , Int64 OperationIdForUndo
      , DateTime DateTimeUndoOperation
      , List<Int64> TicketsForUndo
      , CashierSessionInfo SessionInfo
      , out String ErrorMessage
      , out ArrayList VoucherGenerated
      , SqlTransaction Trx)
    {

      // VoucherGenerated stays null on every early exit before the voucher builder runs.
      VoucherGenerated = null;
      int _cancel_time_period = 0;

      ErrorMessage = string.Empty;

      _cancel_time_period = GetCancelTimePeriod();

      // Uses application time WGDB.Now. Example: with a 30-minute period, an operation at 10:00
      // checked at 10:31 gives 10:00 <= 10:01, so the undo is refused.
      if (DateTimeUndoOperation <= WGDB.Now.AddMinutes(-_cancel_time_period))
      {
        ErrorMessage = Resource.String("STR_FRM_HANDPAYS_039").Replace("\\r\\n", "\r\n");
        return false;
      }

      // The handpay passes this check only when it is paid or canceled.
      if (!StatusActivated(HpParams.Status, HANDPAY_STATUS.PAID))
      {
        if (!StatusActivated(HpParams.Status, HANDPAY_STATUS.CANCELED))
        {
          ErrorMessage = Resource.String("STR_UNDO_HANDPAY_WRONG_STATUS", GetErrorMessageTicketStatus(HpParams)).Replace("\\r\\n", "\r\n");
          return false;
        }
      }
      // Only the count of the list matters here. Every ticket whose transaction id equals the
      // operation id is set to CANCELED inside the caller's transaction.
      if (TicketsForUndo.Count > 0)
      {

        using (SqlCommand _cmd = new SqlCommand("UPDATE TICKETS SET TI_STATUS = " + (int)TITO_TICKET_STATUS.CANCELED
                + " WHERE TI_TRANSACTION_ID = " + OperationIdForUndo, Trx.Connection, Trx))
        {

          _cmd.ExecuteNonQuery();
        }
      }
      // The undo vouchers are built in Preview mode, linking the HANDPAY_CANCELLATION code to the
      // original HANDPAY operation. The same id is given as both the operation and the operation
      // to undo.
      VoucherBuilderUndoOperationDto voucherBuilderUndoOperationDto = 
              new VoucherBuilderUndoOperationFactory()
              .Create(operationId : OperationIdForUndo,
                      mode : Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Preview,
                      codeOperation : OperationCode.HANDPAY_CANCELLATION,
                      operationIdToUndo : OperationIdForUndo,
                      codeOperationToUndo : OperationCode.HANDPAY,
                      Trx); 

      // The LPS work mode is chosen only when the local payment system is installed; otherwise the
      // DTO keeps the mode the factory gave it.
      if (Bralavia.CommonExtended.LocalPaymentSystem.Installed)
      {
        voucherBuilderUndoOperationDto.WorkMode = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.WorkMode.LPS;
      }

      // Vouchers are generated before the status change. If that change fails, VoucherGenerated is
      // still filled even though false is returned.
      VoucherGenerated = VoucherBuilder.UndoOperation(voucherBuilderUndoOperationDto, Trx); 
      
      // Change Handpay Status
      if (LocalPaymentSystem.Installed && DB_ChangeStatus(HpParams.HandpayId, (HANDPAY_STATUS)HpParams.Status, HANDPAY_STATUS.NONE, Trx))
      {
        ErrorMessage = string.Empty;
        return true;
      }

      ErrorMessage = Resource.String("STR_FRM_HANDPAYS_040").Replace("\\r\\n", "\r\n");
      return false;

    } // UndoHandpayLPS

    /// <summary>
    /// Change status.
    /// </summary>
    /// <param name="HandpayId"></param>
    /// <param name="OldStatus"></param>
    /// <param name="NewStatus"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean DB_ChangeStatus(Int64 HandpayId, HANDPAY_STATUS OldStatus, HANDPAY_STATUS NewStatus, SqlTransaction Trx)
    {
      try
      {
        // The new status and the handpay id are formatted into the SQL text; only the timestamp is
        // a parameter.
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE HANDPAYS                           ");
        _sb.AppendLine(" SET HP_STATUS = " + ((int)NewStatus).ToString());
        _sb.AppendLine(" , HP_STATUS_CHANGED = @pDateTime        ");

        // A reset to NONE also clears the previous status, ticket and movement links, so a later
        // GetHandpayParamsForUndo reads TicketId 0 and ticket status CANCELED. Any other new
        // status records the old status in HP_PREVIOUS_STATUS.
        if (NewStatus == HANDPAY_STATUS.NONE)
        {
          _sb.AppendLine(" , HP_PREVIOUS_STATUS = NULL            ");
          _sb.AppendLine(" , HP_TICKET_ID = NULL                  ");
          _sb.AppendLine(" , HP_MOVEMENT_ID = NULL                ");
        }
        else
        {
          _sb.AppendLine(" , HP_PREVIOUS_STATUS = " + ((int)OldStatus).ToString());
        }

        _sb.AppendLine(" WHERE HP_ID = " + HandpayId);

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // This timestamp fills HP_STATUS_CHANGED, the column the LPS lookups compare against the
          // cancel window, so each status change starts that window again.
          _cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = WGDB.Now;

          // Succeeds only when exactly one row is updated, so an unknown handpay id returns false.
          return (_cmd.ExecuteNonQuery() == 1);
        }
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("Class: WELVOLIA.CommonA.Handpays | Method: DB_ChangeStatus |  params: HandpayId: {0} - OldStatus: {1} - NewStatus: {2}", HandpayId, OldStatus, NewStatus));
        Log.Exception(_ex);
      }

      return false;
    } //DB_ChangeStatus

    /// <summary>
    /// Undo Handpay
    ///  - INPUT: 
    ///     - HpParams
    ///     - OperationIdForUndo
    ///     - DateTimeUndoOperation
    ///     - SessionInfo
    ///     - VoucherIdLPS
    ///  - OUTPUT:
    ///     - ErrorMessage
    ///     - VoucherGenerated
    /// </summary>
    public static Boolean UndoHandpay(HandpayRegisterOrCancelParameters HpParams
      , Int64 OperationIdForUndo
      , DateTime DateTimeUndoOperation
      , CashierSessionInfo SessionInfo
      , out String ErrorMessage
      , out ArrayList VoucherGenerated
      , SqlTransaction Trx
      , Int64 VoucherIdLPS = 0)
    {
      ErrorMessage = "";
      VoucherGenerated = null;

      int _cancel_time_period;

      // The result of GetTimePeriod is not used here; the window comes from GetCancelTimePeriod.
      GetTimePeriod();
      _cancel_time_period = GetCancelTimePeriod();

      // The time window is enforced only when the local payment system is not installed; with it
      // installed, an old operation can still be undone here.
      if (!Bralavia.CommonExtended.LocalPaymentSystem.Installed)
      {
        if (DateTimeUndoOperation <= WGDB.Now.AddMinutes(-_cancel_time_period))
        {
          ErrorMessage = Resource.String("STR_FRM_HANDPAYS_039").Replace("\\r\\n", "\r\n");
          return false;
        }
      }

      // A handpay that is neither paid nor canceled returns false with an empty ErrorMessage.
      if (!(StatusActivated(HpParams.Status, HANDPAY_STATUS.PAID) || StatusActivated(HpParams.Status, HANDPAY_STATUS.CANCELED)))
      {
        return false;
      }

      // Refuses the undo when any ticket of the original operation can no longer be undone.
      if (!WELVOLIA.CommonA.Ticket.CanUndoOperationForPartialTickets(OperationIdForUndo, Trx))
      {
        ErrorMessage = Resource.String("STR_UNDO_HANDPAY_WRONG_STATUS_PARTIAL_TICKETS", GetErrorMessageTicketStatus(HpParams)).Replace("\\r\\n", "\r\n");

        return false;
      }

      // The flag is set on the caller's object, so it stays set after this method returns, whether
      // or not the undo succeeds.
      HpParams.CancelHandpay = true;

      ArrayList _voucher_list;
      Int64 _operation_id = 0;
      Int16 _status;
      TITO_TICKET_STATUS _new_status;

      long _ticket_printed_counter = 0;

      WELVOLIA.Common.VoucherValidationNumber _ticket_amount_from_handpay;
      // The ticket amount is worked out from the gross amount, the tax and the handpay type before
      // the cancellation is registered.
      _ticket_amount_from_handpay = HandPayCommon.GetTicketAmountFromHandpay(HpParams.HandpayAmount, HpParams.TaxAmount, HpParams.HandpayType);

      // Registers the cancellation as a new HANDPAY_CANCELLATION operation whose id comes back
      // through _operation_id. The ticket flag is true when the handpay has its own ticket, and
      // VoucherIdLPS is passed through. Unlike the other messages, this one is returned without
      // the line-break replacement.
      if (!RegisterOrCancel(HpParams
                          , SessionInfo
                          , true /* ThereIsComesFromUndo */
                          , _ticket_amount_from_handpay
                          , OperationCode.HANDPAY_CANCELLATION
                          , ref _operation_id
                          , out _ticket_printed_counter
                          , out _status
                          , Trx
                          , HpParams.TicketId > 0
                          , VoucherIdLPS,
                          false))
      {
        ErrorMessage = Resource.String("STR_FRM_HANDPAYS_040");
        return false;
      }


      // The undo input links the new cancellation operation to the original one and asks for an
      // undo voucher.
      OperationUndo.InputUndoOperation _input_undo = new OperationUndo.InputUndoOperation();

      _input_undo.CodeOperation = OperationCode.HANDPAY_CANCELLATION;
      _input_undo.CardData = HpParams.CardData;
      _input_undo.OperationIdForUndo = OperationIdForUndo;
      _input_undo.CashierSessionInfo = SessionInfo;
      _input_undo.OperationId = _operation_id;
      _input_undo.GenerateVoucherForUndo = true;
      // The undo is a ticket undo when the handpay has its own ticket, or when the original
      // operation produced any tickets.
      if (HpParams.TicketId > 0)
      {
        _input_undo.IsTicketUndo = true;
      }
      else
      {
        List<Int64> _ticket_for_undo;

        if (WELVOLIA.CommonA.Ticket.DB_GetTicketsFromOperation(OperationIdForUndo, out _ticket_for_undo, Trx, 0)
          && _ticket_for_undo.Count > 0)
        {
          _input_undo.IsTicketUndo = true;
        }

      }

      // If the generic undo fails, the cancellation registered above stays in the caller's
      // transaction, and the caller decides whether it is kept.
      if (!OperationUndo.UndoOperation(_input_undo, false, out _voucher_list, Trx, VoucherIdLPS))
      {
        ErrorMessage = Resource.String("STR_FRM_HANDPAYS_040");

        return false;
      }

      // The ticket undo always uses the handpay's own TicketId, even when the flag was set because
      // of the operation's tickets.
      if (_input_undo.IsTicketUndo)
      {
        if (!WELVOLIA.CommonA.Ticket.UndoTicket(HpParams.TicketId, out _new_status, Trx))
        {
          ErrorMessage = Resource.String("STR_FRM_HANDPAYS_040");

          return false;
        }

      }

      // Vouchers are handed back only after every step has succeeded.
      VoucherGenerated = _voucher_list;

      return true;
    } // UndoHandpay

    /// <summary>
    /// Checks if Handpay type selection should be disabled
    /// </summary>
    /// <returns></returns>
    public static Boolean IsDisableTypeSelection()
    {
      // Reads the flag from the general parameters; it is false when the parameter is absent.
      return GeneralParam.GetBoolean("Cashier.HandPays", "DisableTypeSelection", false);
    } // IsDisableTypeSelection

    //------------------------------------------------------------------------------
    // PURPOSE: Get user to perform undo a manual payment
    //
    //  PARAMS:
    //      - INPUT: HandPayId
    //      - OUTPUT: CashierSessionID, CashierSessionName, HpParams
    //
    // RETURNS:
    //      -true: User get.
    //      -false: There is not user for manual payment
    public static Boolean GetUserForManualHandpayMovement(long HandPayId, out Int64 CashierSessionID, out String CashierSessionName, out HandpayRegisterOrCancelParameters HpParams)
    {
      // -1 and an empty name mean no cashier session was found.
      CashierSessionID = -1;
      CashierSessionName = String.Empty;
      HpParams = null;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        SqlTransaction _sql_trx = _db_trx.SqlTransaction;
        try
        {
          StringBuilder _sb;

          _sb = new StringBuilder();
          // Unlike GetHandpayForUndo, this query does not filter by cashier or session. It finds
          // any manual-handpay movement for the handpay that is inside the cancel window and not
          // yet undone.
          _sb.AppendLine("  SELECT   CM_SESSION_ID ");
          _sb.AppendLine("         , ISNULL(CM_ACCOUNT_ID,0) ");
          _sb.AppendLine("    FROM   CASHIER_MOVEMENTS ");
          _sb.AppendLine("   WHERE   CM_TYPE = @pManualHandpay ");
          _sb.AppendLine("     AND   CM_DATE > DATEADD(minute,-@pCancelTimePeriod,GETDATE()) ");
          _sb.AppendLine("     AND   CM_RELATED_ID = @pHanPayId ");
          _sb.AppendLine("     AND   CM_UNDO_STATUS IS NULL ");
          GetTimePeriod();
          int _cancel_time_period;
          _cancel_time_period = GetCancelTimePeriod();
          // The command runs in a transaction this method opens for itself.
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
          {
            _cmd.Parameters.Add("@pCancelTimePeriod", SqlDbType.Int).Value = _cancel_time_period;
            _cmd.Parameters.Add("@pManualHandpay", SqlDbType.Int).Value = CASHIER_MOVEMENT.MANUAL_HANDPAY;
            _cmd.Parameters.Add("@pHanPayId", SqlDbType.Int).Value = HandPayId;
            DataTable _dt_cashier_movements;
            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              _dt_cashier_movements = new DataTable();
              _dt_cashier_movements.Load(_sql_reader);
            }

            foreach (DataRow _row_cashier_movement in _dt_cashier_movements.Rows)
            {
              if (_row_cashier_movement[0] == null)
                continue;

              // Only the first row that gets past the check is used. It supplies the session whose
              // cashier name is returned, and the account id used to load the handpay parameters.
              Int64 _cashier_session_id = Convert.ToInt64(_row_cashier_movement[0]);
              Int64 _account_id = (Int64)_row_cashier_movement[1];

              if (!GetHandpayParamsForUndo(HandPayId, _account_id, out HpParams, _sql_trx))
              {
                return false;
              }

              Cashier.CashierSessionData _cashier_session_data = null;
              // The cashier name is read from the session data that this call returns.
              Cashier.GetCashierSessionData(_cashier_session_id, out _cashier_session_data);
              CashierSessionID = _cashier_session_id;
              CashierSessionName = _cashier_session_data.Cashier_Name;
              return true;
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }

        // Returns false when there are no rows or an exception is caught; HpParams may already be
        // filled in the exception case.
        return false;
      }
    } // GetUserForManualHandpayMovement

    /// <summary>
    /// Automatically pay handpay using the system cashier session.
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="terminalId"></param>
    /// <param name="providerId"></param>
    /// <param name="terminalName"></param>
    /// <param name="handPayType"></param>
    /// <param name="handpayAmount"></param>
    /// <param name="handpayAmt0"></param>
    /// <param name="handpayCur0"></param>
    /// <param name="handpayDate"></param>
    /// <param name="cancelHandpay"></param>
    /// <param name="siteJackpotAwardedOnTerminalId"></param>
    /// <param name="trx"></param>
    /// <returns></returns>
    /// 
    public static Boolean AutomaticallyPayHandPay(Int64 accountId
                                                , Int32 terminalId
                                                , String providerId
                                                , String terminalName
                                                , Int32 handPayType
                                                , Decimal handpayAmount
                                                , Decimal handpayAmt0
                                                , String handpayCur0
                                                , DateTime handpayDate
                                                , Boolean cancelHandpay
                                                , Int32 siteJackpotAwardedOnTerminalId
                                                , IDbTransaction trx)
    {
      // Builds the parameter object from loose values. The currency is always the national
      // currency from CurrencyExchange.
      HandpayRegisterOrCancelParameters _handpay = new HandpayRegisterOrCancelParameters();
      _handpay.TerminalId = terminalId;
      _handpay.TerminalProvider = providerId;
      _handpay.TerminalName = terminalName;
      _handpay.HandpayType = (HANDPAY_TYPE)handPayType;
      _handpay.HandpayAmount = handpayAmount;
      _handpay.HandpayAmt0 = handpayAmt0;
      _handpay.HandpayCur0 = CurrencyExchange.GetNationalCurrency();
      _handpay.HandpayDate = handpayDate;
      // CancelHandpay is false, so the call below registers a payment, not a cancellation.
      _handpay.CancelHandpay = false;
      _handpay.SiteJackpotAwardedOnTerminalId = siteJackpotAwardedOnTerminalId;

      // The transaction is cast to SqlTransaction, so any other IDbTransaction throws
      // InvalidCastException here.
      return AutomaticallyPayHandPay(accountId, _handpay, (SqlTransaction)trx);
    }// AutomaticallyPayHandPay

    /// <summary>
    /// Pays a prepared handpay through the system cashier session. Any step that fails logs an
    /// error and returns false, and changes already made stay in the caller's transaction.
    /// </summary>
    public static Boolean AutomaticallyPayHandPay(Int64 AccountId, HandpayRegisterOrCancelParameters InputHandpay, SqlTransaction Trx)
    {
      try
      {
        MultiPromos.AccountBalance _account_balance;
        Int64 _sequence_id;
        // The balance update is called with AccountBalance.Zero before anything else; if it fails,
        // the payment stops before any handpay data is touched.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, out _account_balance, out _sequence_id, Trx))
        {
          Log.Error("Error Trx_UpdateAccountBalance. AccountId: " + AccountId.ToString());
          return false;
        }

        // The card data is always reloaded here, replacing anything the caller set on
        // InputHandpay.
        InputHandpay.CardData = new CardData();

        if (!CardData.DB_CardGetAllData(AccountId, InputHandpay.CardData, Trx))
        {
          Log.Error("Error DB_CardGetAllData on AutomaticallyPayHandPay");
          return false;
        }

        String _terminal_name;

        // The terminal name read from the database becomes the terminal name of the system cashier
        // session, not of InputHandpay.
        if (!WELVOLIA.CommonA.Misc.GetTerminalName(InputHandpay.TerminalId, out _terminal_name, Trx))
        {
          Log.Error("Error GetTerminalName on AutomaticallyPayHandPay");

          return false;
        }

        // The payment is made under the system cashier session of user type SYS_TITA; a null
        // session stops it.
        CashierSessionInfo _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_TITA, Trx);

        if (_cashier_session == null)
        {
          Log.Error("Error GetSystemCashierSessionInfo on AutomaticallyPayHandPay");
          return false;
        }
        _cashier_session.TerminalName = _terminal_name;

        // When the voucher must show the played amount, the session's played amount and
        // denomination for the terminal and handpay date are loaded. Otherwise SessionPlayedAmount
        // is set to -1.
        if (GeneralParam.GetBoolean("Cashier.Voucher", "Handpay.PrintPlayedAmount"))
        {
          Currency _session_played_amount;
          String _denomination_str;
          String _denomination_value;

          if (!GetHandpaySessionPlayedAmount(AccountId, InputHandpay.SiteJackpotAwardedOnTerminalId, InputHandpay.HandpayDate, out _session_played_amount, out _denomination_str, out _denomination_value))
          {
            Log.Error("Error GetHandpaySessionPlayedAmount on AutomaticallyPayHandPay");
            return false;
          }
          InputHandpay.SessionPlayedAmount = _session_played_amount;
          InputHandpay.DenominationStr = _denomination_str;
          InputHandpay.DenominationValue = _denomination_value;
        }
        else
        {
          InputHandpay.SessionPlayedAmount = -1;
        }

        Int16 _status;

        // Uses the shorter RegisterOrCancel overload with the HANDPAY code. The status it returns
        // is not checked.
        if (!RegisterOrCancel(InputHandpay,
                              _cashier_session,
                              OperationCode.HANDPAY,
                              out _status,
                              Trx))
        {
          return false;
        }

        return true;

      }
      catch (Exception _ex)
      {
        // Exceptions are logged and turned into false, and anything written earlier stays in the
        // caller's transaction.
        Log.Exception(_ex);
      }

      return false;
    }//AutomaticallyPayHandPay

    #endregion "Undo Handpay"
  } // Handpays
} //WELVOLIA.Common
