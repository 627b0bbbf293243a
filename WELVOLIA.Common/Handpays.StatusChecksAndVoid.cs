/*
 * Decides whether a handpay's status bits allow authorizing, paying or voiding it, and carries out
 * voiding a handpay or restoring it from voided against HANDPAYS. ChangeToVoidedOrPendingStatus is
 * the main path. It first calls UpdatePreviousStatus to save HP_STATUS into HP_PREVIOUS_STATUS and
 * learn what that column held, picks a target status and rewrites HP_STATUS. It then checks the
 * status it replaced, calls NullifyHandpay to swap the current and original amounts, and records a
 * cashier movement. The ticket helpers undo the TITO tickets tied to a handpay and find its
 * payment ticket. The SQL-building methods run on Trx.Connection within Trx and never commit or
 * roll back, so a false return can leave earlier updates in place for the caller to handle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public partial class Handpays
  {
    /// <summary>
    /// True only when the PENDING flag is set and none of PAID, CANCELED or TIMEOUT is; each flag
    /// is tested with StatusActivated, and the first failing test returns false.
    /// </summary>
    public static bool IsAuthorizable(Int32 Status, Decimal Amount)
    {
      if (!StatusActivated(Status, HANDPAY_STATUS.PENDING))
      {
        return false;
      }

      if (StatusActivated(Status, HANDPAY_STATUS.PAID))
      {
        return false;
      }

      if (StatusActivated(Status, HANDPAY_STATUS.CANCELED) || StatusActivated(Status, HANDPAY_STATUS.TIMEOUT))
      {
        return false;
      }

      return true;
    } //IsAuthorizable

    public static bool IsPayable(Int32 UserId, Int32 Status, Decimal Amount, String IsoCode)
    {
      // Opens its own DB_TRX and passes that transaction's SqlTransaction to the overload below;
      // the DB_TRX is disposed as soon as the check returns.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return IsPayable(UserId, Status, Amount, IsoCode, _db_trx.SqlTransaction);
      }
    } // IsPayable

    //------------------------------------------------------------------------------
    // PURPOSE: Manage if the state it can be paid
    //
    //  PARAMS:
    //      - USER_ID
    //      - STATUS
    //      - AMOUNT
    //      - ISOCODE
    //      - TRX
    //
    public static bool IsPayable(Int32 UserId, Int32 Status, Decimal Amount, String IsoCode, SqlTransaction Trx)
    {
      Decimal _payment_amount;

      // This starting 0 is replaced by the out argument of GetHandPaysLimitPayment, so the limit
      // tested below is whatever that call assigned.
      _payment_amount = 0;

      //Denied by AML
      if (StatusActivated(Status, HANDPAY_STATUS.DENIED_AML))
      {
        return false;
      }

      if (TITO.Utils.IsTitoMode())
      {
        // A failed limit lookup is only logged; the check goes on with the amount the call
        // returned.
        if (!GetHandPaysLimitPayment(UserId, out _payment_amount, IsoCode, Trx))
        {
          Log.Error(String.Format("Error in GetHandPaysLimitPayment() UserId:{0}", UserId));
        }

        // A limit of 0 means nothing may be paid, so only a handpay whose PAID flag is already set
        // stays payable.
        if (_payment_amount == 0)
        {
          //No amount allowed
          if (!StatusActivated(Status, HANDPAY_STATUS.PAID))
          {
            return false;
          }
        }
        else if (_payment_amount > 0)
        {
          // With a positive limit the amount is compared against it: with a limit of 1000, an
          // amount of 1000 passes and 1200 fails. A negative limit skips both branches, so the
          // handpay is payable.
          if (Amount > _payment_amount)
          {
            return false;
          }
        }
      }

      // Outside TITO mode only the DENIED_AML flag can make a handpay unpayable.
      return true;
    } // IsPayable

    /// <summary>
    /// ChangeToVoidedOrPendingStatus applies this test to the status its UPDATE replaced before it
    /// lets a void go on.
    /// </summary>
    public static bool IsVoidable(Int32 Status)
    {
      //Denied by AML
      if (StatusActivated(Status, HANDPAY_STATUS.DENIED_AML))
      {
        return false;
      }

      //Voided
      if (StatusActivated(Status, HANDPAY_STATUS.VOIDED))
      {
        return false;
      }

      return true;
    } //IsVoidable

    //------------------------------------------------------------------------------
    // PURPOSE: Set Voided or Pending Status for a handpay, check origin status to set new status, generate movement
    //
    //  PARAMS:
    //      - HPID
    //      - ISVOIDED
    //      - CARDDATA
    //      - CASHIERMOVEMENTS
    //      - VOIDCOMMENTS
    //      - TRX
    //
    public static bool ChangeToVoidedOrPendingStatus(Int64 HpId, Boolean IsVoided, CardData CardData, CashierMovementsTable CashierMovements, String VoidComments, SqlTransaction Trx)
    {
      Int32 _new_status;
      StringBuilder _sb;
      CASHIER_MOVEMENT _cashier_movement;
      HANDPAY_STATUS _previous_status;
      Int32 _status_value = -1;

      try
      {
        // This must run first: it copies the current HP_STATUS into HP_PREVIOUS_STATUS and returns
        // the value that column held before, the status saved by the last change, which decides
        // where a restore goes.
        if (!UpdatePreviousStatus(HpId, Trx, out _status_value))
        {
          Log.Message("Error on ChangeToVoidedOrPendingStatus on UpdatePreviousStatus: HpId " + HpId.ToString());

          return false;
        }

        // IsVoided true means restoring a voided handpay. The target comes from the saved previous
        // status: DENIED_AML first, then PAID, otherwise PENDING.
        if (IsVoided)
        {
          if (StatusActivated(_status_value, HANDPAY_STATUS.DENIED_AML))
          {
            _previous_status = HANDPAY_STATUS.DENIED_AML;
          }
          else if (StatusActivated(_status_value, HANDPAY_STATUS.PAID))
          {
            _previous_status = HANDPAY_STATUS.PAID;
          }
          else
          {
            _previous_status = HANDPAY_STATUS.PENDING;
          }
        }
        else
        {
          // Voiding always targets VOIDED.
          _previous_status = HANDPAY_STATUS.VOIDED;
        }

        _sb = new StringBuilder();
        _sb.AppendLine("DECLARE @result TABLE (i_status INT, d_status INT); ");

        _sb.AppendLine(" UPDATE   HANDPAYS");

        // PENDING and PAID write the literal values 0 and 16, replacing every bit; any other
        // target keeps the bits outside @pMaskStatus and adds the target value.
        if (_previous_status == HANDPAY_STATUS.PENDING)
        {
          _sb.AppendLine("    SET   HP_STATUS = 0");
        }
        else if (_previous_status == HANDPAY_STATUS.PAID)
        {
          _sb.AppendLine("    SET   HP_STATUS = 16");
        }
        else
        {
          // T-SQL evaluates & and + left to right at the same precedence, so this is (HP_STATUS &
          // ~61440) + target: a current status of 61441 keeps 1 and becomes 1 plus the target
          // value.
          _sb.AppendLine("    SET   HP_STATUS = HP_STATUS & ~@pMaskStatus + @pNewStatus ");
        }

        _sb.AppendLine("        , HP_STATUS_CHANGED = GETDATE()       ");
        _sb.AppendLine("        , HP_VOID_COMMENTS = @pHpVoidComments ");
        _sb.AppendLine("        , HP_VOID_USER = @pUsername           ");
        _sb.AppendLine("        , HP_VOID_TERMINAL = @pTerminalName    ");
        // HP_VOID_DATE takes HP_DATETIME before NullifyHandpay, called later, moves HP_DATETIME
        // forward by 10 milliseconds.
        _sb.AppendLine("        , HP_VOID_DATE = HP_DATETIME          ");
        // OUTPUT captures both the written status and the replaced status in @result, so the
        // SELECT below returns them in the same round trip.
        _sb.AppendLine(" OUTPUT   INSERTED.hp_status                  ");
        _sb.AppendLine("        , DELETED.hp_status                   ");
        _sb.AppendLine("   INTO   @result                             ");
        _sb.AppendLine("  WHERE   HP_ID = @pHpId                      ");
        _sb.AppendLine(" SELECT i_status, d_status FROM @result;      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pMaskStatus", SqlDbType.Int).Value = 61440;
          _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = (Int32)_previous_status;
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = HpId;
          // Comments, user and terminal are stored only when voiding; a restore writes NULL into
          // all three. User and terminal come from the cashier session and fall back to NULL when
          // CashierMovements, its session info or the value itself is null.
          _sql_cmd.Parameters.Add("@pHpVoidComments", SqlDbType.NVarChar).Value = IsVoided ? DBNull.Value : (Object)VoidComments;
          _sql_cmd.Parameters.Add("@pUsername", SqlDbType.NVarChar).Value = !IsVoided ? (CashierMovements != null && CashierMovements.CashierSessionInfo?.UserName != null ? CashierMovements?.CashierSessionInfo?.UserName : (Object)DBNull.Value) : DBNull.Value;
          _sql_cmd.Parameters.Add("@pTerminalName", SqlDbType.NVarChar).Value = !IsVoided ? (CashierMovements != null && CashierMovements.CashierSessionInfo?.TerminalName != null ? CashierMovements?.CashierSessionInfo?.TerminalName : (Object)DBNull.Value) : DBNull.Value;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // No row means HP_ID matched nothing; the method returns false before touching amounts
            // or movements.
            if (!_sql_reader.Read())
            {
              Log.Message("Error on ChangeToVoidedOrPendingStatus: HpId " + HpId.ToString());

              return false;
            }

            // Column 0, the written status, is read and discarded; _new_status takes column 1, the
            // DELETED value, so the checks below judge the status as it was before this UPDATE.
            _sql_reader.GetInt32(0);
            _new_status = _sql_reader.GetInt32(1);
          }

          // The UPDATE has already run inside Trx, so a false return from these checks leaves the
          // status change for the transaction's owner to keep or roll back.
          if (IsVoided)
          {
            // A restore is refused when the replaced status carries DENIED_AML or PENDING; an
            // accepted restore records a HANDPAY_MANUAL_CANCEL movement.
            if (StatusActivated(_new_status, HANDPAY_STATUS.DENIED_AML))
            {
              Log.Message("ChangeToVoidedOrPendingStatus: Status not allowed -> HpId " + HpId.ToString() + " Status:" + _new_status);

              return false;
            }

            if (StatusActivated(_new_status, HANDPAY_STATUS.PENDING))
            {
              Log.Message("ChangeToVoidedOrPendingStatus: Status not allowed -> HpId " + HpId.ToString() + " Status:" + _new_status);

              return false;
            }

            _cashier_movement = CASHIER_MOVEMENT.HANDPAY_MANUAL_CANCEL;
          }
          else
          {
            // Voiding is refused when the replaced status was denied by AML or already voided;
            // otherwise the movement is HANDPAY_CANCEL.
            if (!IsVoidable(_new_status))
            {
              Log.Message("ChangeToVoidedOrPendingStatus: Status not allowed -> HpId " + HpId.ToString() + " Status:" + _new_status);

              return false;
            }

            _cashier_movement = CASHIER_MOVEMENT.HANDPAY_CANCEL;
          }

          // Remove handpay tax for tito ticket
          if (!NullifyHandpay(HpId, Trx))
          {
            Log.Error("NullifyHandpay: Error to update amounts");

            return false;
          }
          // The movement is added with amount 0 for the card's account and track data, and
          // AddRelatedIdInLastMov then links the last added movement to the handpay id, so these
          // two calls must stay in this order.
          if (!CashierMovements.Add(0, _cashier_movement, 0, CardData.AccountId, CardData.TrackData))
          {
            return false;
          }
          CashierMovements.AddRelatedIdInLastMov(HpId);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception is logged and turned into false; nothing here rolls back Trx.
        Log.Exception(_ex);
      }

      return false;
    } // ChangeToVoidedOrPendingStatus

    /// <summary>
    /// Returns false with -1 when HP_ID matches no row. On success PreviousStatus is the DELETED
    /// value of HP_PREVIOUS_STATUS, the one just overwritten, not the HP_STATUS copied in; a NULL
    /// there becomes -1.
    /// </summary>
    public static bool UpdatePreviousStatus(Int64 HpID, SqlTransaction Trx, out Int32 PreviousStatus)
    {
      try
      {
        // The out parameter is assigned first so it already holds -1 on every early exit.
        PreviousStatus = -1;

        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("DECLARE @result TABLE (i_status INT, d_status INT);                      ");
        _sb.AppendLine("UPDATE HANDPAYS					                                                          ");
        _sb.AppendLine(" SET HP_PREVIOUS_STATUS = HP_STATUS                                      ");
        _sb.AppendLine(" OUTPUT   INSERTED.HP_PREVIOUS_STATUS                                    ");
        _sb.AppendLine("        , DELETED.HP_PREVIOUS_STATUS                                     ");
        _sb.AppendLine("   INTO   @result                                                        ");
        _sb.AppendLine("WHERE	HP_ID = @pHpId;					                                                  ");
        _sb.AppendLine(" SELECT i_status, d_status FROM @result;                                 ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = HpID;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              Log.Message("Error on UpdatePreviousStatus: HpId " + HpID.ToString());

              PreviousStatus = -1;

              return false;
            }

            PreviousStatus = _sql_reader.IsDBNull(1) ? -1 : _sql_reader.GetInt32(1);
          }
        }
      }
      catch (Exception _ex)
      {
        // An exception, like a missing row, returns false with PreviousStatus -1.
        PreviousStatus = -1;

        Log.Exception(_ex);

        return false;
      }

      return true;
    } // UpdatePreviousStatus

    //------------------------------------------------------------------------------
    // PURPOSE: Set Voided Status for a handpay
    //
    //  PARAMS:
    //      - HPID
    //      - ISVOIDED
    //      - PREVIOUSSTATUS
    //      - COMMENTS
    //      - USERNAME
    //      - TERMINALNAME
    //      - TRX
    //
    public static Boolean NullifyHandpayStatus(Int64 HpId, Boolean IsVoided, Int32 PreviousStatus, String Comments, String Username, String TerminalName, SqlTransaction Trx)
    {
      bool _result = false;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE HANDPAYS                            ");
        _sb.AppendLine(" SET    HP_STATUS = @pStatus                ");
        _sb.AppendLine("        , HP_VOID_COMMENTS = @pComments     ");
        _sb.AppendLine("        , HP_VOID_USER = @pUsername         ");
        _sb.AppendLine("        , HP_VOID_TERMINAL = @pTerminalName ");
        _sb.AppendLine("        , HP_VOID_DATE = HP_DATETIME        ");
        _sb.AppendLine(" WHERE  HP_ID = @pHpId;                     ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = HpId;
          // Comments, user and terminal are written only when IsVoided is false; otherwise all
          // three are cleared to NULL.
          _sql_cmd.Parameters.Add("@pComments", SqlDbType.NVarChar).Value = IsVoided ? DBNull.Value : (Object)Comments;
          _sql_cmd.Parameters.Add("@pUsername", SqlDbType.NVarChar).Value = IsVoided ? DBNull.Value : (Object)Username;
          _sql_cmd.Parameters.Add("@pTerminalName", SqlDbType.NVarChar).Value = IsVoided ? DBNull.Value : (Object)TerminalName;
          // With IsVoided, a previous status matching MANUAL|DENIED_AML becomes exactly that pair,
          // one matching only DENIED_AML becomes DENIED_AML, and any other becomes PENDING;
          // without IsVoided the status becomes VOIDED. The whole column is overwritten, so other
          // bits are dropped.
          if (StatusActivated(PreviousStatus, HANDPAY_STATUS.MANUAL | HANDPAY_STATUS.DENIED_AML) & IsVoided)
          {
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)(HANDPAY_STATUS.MANUAL | HANDPAY_STATUS.DENIED_AML);
          }
          else if (StatusActivated(PreviousStatus, HANDPAY_STATUS.DENIED_AML) & IsVoided)
          {
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.DENIED_AML;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)(IsVoided ? HANDPAY_STATUS.PENDING : HANDPAY_STATUS.VOIDED);
          }

          // Success needs exactly one updated row; an unknown HP_ID updates none and returns
          // false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            _result = true;
          }
        }
      }
      catch (Exception _ex)
      {
        _result = false;

        Log.Exception(_ex);
      }

      return _result;
    } // NullifyHandpayStatus

    //------------------------------------------------------------------------------
    // PURPOSE: Nullifay handpay (amount and TAX) for Tito ticket
    //
    //  PARAMS:
    //      - HPID
    //      - TRX
    //      - IsPaymentTicket
    //
    public static Boolean NullifyHandpay(Int64 HpId, SqlTransaction Trx, Boolean IsPaymentTicket = false)
    {
      bool _result = false;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        // Reads the current amount and the original amount (NULL as 0) into variables. The UPDATE
        // then swaps them: hp_original_amount gets the old hp_amount, and hp_amount, hp_amt0 and
        // the tax base get the old original amount. Example: amount 500 with a NULL original
        // becomes amount 0, original 500, tax 0; a second call turns it back to 500 and 0.
        _sb.AppendLine("DECLARE @pOriginalAmount	AS MONEY						                       	");
        _sb.AppendLine("DECLARE @pAmount				AS MONEY										                      ");
        _sb.AppendLine("						                                                              ");
        _sb.AppendLine("SELECT 							                                                      	");
        _sb.AppendLine("		@pOriginalAmount = hp_amount						                              ");
        _sb.AppendLine("	, @pAmount				 = ISNULL(hp_original_amount, 0)		                      ");
        _sb.AppendLine("FROM	handpays												                                      ");
        _sb.AppendLine("WHERE	HP_ID = @pHpId 											                                    ");
        _sb.AppendLine("						                                                              ");
        _sb.AppendLine("UPDATE handpays												                                      ");
        _sb.AppendLine("SET		hp_original_amount	= ISNULL(@pOriginalAmount, 0)	                      ");
        _sb.AppendLine("		, hp_amount						= ISNULL(@pAmount,				 0)	                      ");
        _sb.AppendLine("		, hp_amt0							= ISNULL(@pAmount,				 0)	                      ");
        _sb.AppendLine("		, hp_tax_base_amount  = ISNULL(@pAmount,				 0)	                      ");
        // The tax is recomputed from the new amount times hp_tax_pct, so it follows the swap.
        _sb.AppendLine("		, hp_tax_amount				= ISNULL(@pAmount,				 0)	* hp_tax_pct ");
        // Each call moves hp_datetime forward by 10 milliseconds.
        _sb.AppendLine("		, hp_datetime         = DATEADD(MILLISECOND, 10, hp_datetime)      ");

        // For a payment ticket the handpay's ticket link is cleared as well.
        if (IsPaymentTicket)
        {
          _sb.AppendLine("		, hp_ticket_id				= NULL                                      ");
        }

        _sb.AppendLine("WHERE	HP_ID = @pHpId;							                                      	      ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = HpId;


          // When HP_ID matches no row the variables stay NULL, the UPDATE touches nothing and the
          // result is false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            _result = true;
          }
        }
      }
      catch (Exception _ex)
      {
        _result = false;

        Log.Exception(_ex);
      }

      return _result;
    } // NullifyHandpay

    /// <summary>
    /// Calls UndoTicket inside Trx and ignores the ticket status it reports; any exception is
    /// logged and gives false.
    /// </summary>
    public static bool NullifyHandpayTIcket(long TicketId, SqlTransaction Trx)
    {
      bool _is_ok = false;

      try
      {
        TITO_TICKET_STATUS _tick_status;

        _is_ok = WELVOLIA.CommonA.Ticket.UndoTicket(TicketId, out _tick_status, Trx);
      }
      catch (Exception _ex)
      {
        _is_ok = false;
        Log.Exception(_ex);
      }
      return _is_ok;
    }
    /// <summary>
    /// NullifyHandpayPartialsTIcket
    /// </summary>
    /// <param name="TicketList">ticket list</param>
    /// <param name="Trx">Sqltransaction</param>
    /// <returns></returns>
    public static bool NullifyHandpayPartialsTIcket(List<long> TicketList,SqlTransaction Trx)
    {
      bool _is_ok = false;

      try
      {
        // An empty list succeeds with no work. A null list throws on Count, and the catch reports
        // that as false.
        if (TicketList.Count > 0)
      {
          TITO_TICKET_STATUS tick_status;

          foreach (long item in TicketList)
          {
            // The first ticket that cannot be undone stops the loop and is returned as the failure.
            _is_ok = WELVOLIA.CommonA.Ticket.UndoTicket(item, out tick_status, Trx);
            if (!_is_ok)
            {
              // Tickets undone before the failing one are not reverted here.
              break;
            }
          }
        }
        else
        {
          _is_ok = true;
        }
      }
      catch (Exception _ex)
      {
        _is_ok = false;
        Log.Exception(_ex);

      }
      return _is_ok;
    }


    /// <summary>
    /// Ticket starts as a new instance and IsPaymentTicket as false, and both stay so when no row
    /// matches. The return value is false only when an exception is caught, so a handpay with no
    /// ticket still returns true.
    /// </summary>
    public static bool GetHandpayTicket(long HpId, SqlTransaction Trx, out Ticket Ticket, out Boolean IsPaymentTicket)
    {
      Ticket = new Ticket();
      Boolean _result = true;
      IsPaymentTicket = false;

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("     SELECT   T.TI_TICKET_ID                                                ");
        _sb.AppendLine("            , T.TI_STATUS                                                   ");
        _sb.AppendLine("            , CM_TYPE                                                       ");
        _sb.AppendLine("       FROM   HANDPAYS HP                                                   ");
        _sb.AppendLine(" INNER JOIN   TICKETS T                                                     ");
        _sb.AppendLine("         ON   HP.HP_TICKET_ID=T.TI_TICKET_ID                                ");
        _sb.AppendLine("  LEFT JOIN   CASHIER_MOVEMENTS                                             ");
        _sb.AppendLine("         ON   CM_OPERATION_ID = TI_TRANSACTION_ID                           ");
        _sb.AppendLine("      WHERE   HP_ID = @PHPID                                                ");
        // Filtering CM_TYPE in WHERE drops rows whose LEFT JOIN found no movement, so a row comes
        // back only when the ticket's transaction has one of the two payment movements.
        _sb.AppendLine("        AND   CM_TYPE IN (@pMovHPPaymentTicket,@pMovManualHPPaymentTicket)  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = HpId;
          _sql_cmd.Parameters.Add("@pMovHPPaymentTicket", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.HANDPAY_TICKET_PAYMENT;
          _sql_cmd.Parameters.Add("@pMovManualHPPaymentTicket", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.HANDPAY_MANUAL_TICKET_PAYMENT;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read.
            if (_sql_reader.Read())
            {
              Ticket.TicketID = _sql_reader.GetInt64(0);
              Ticket.Status = (TITO_TICKET_STATUS)_sql_reader.GetInt32(1);
              // Because of the WHERE filter, any row read already has one of the two types, so
              // this is true whenever a row is found; the IsDBNull test guards the integer read.
              IsPaymentTicket = !_sql_reader.IsDBNull(2) && (_sql_reader.GetInt32(2) == (Int32)CASHIER_MOVEMENT.HANDPAY_TICKET_PAYMENT ||
                                                             _sql_reader.GetInt32(2) == (Int32)CASHIER_MOVEMENT.HANDPAY_MANUAL_TICKET_PAYMENT);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        _result = false;

        Log.Exception(_ex);
      }

      return _result;
    } // GetHandpayTicket
  }
}
