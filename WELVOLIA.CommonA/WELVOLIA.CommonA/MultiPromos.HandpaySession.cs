// MultiPromos (part): the play session of a handpay paid or cancelled at the cashier.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Logger;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the finished stand-alone play session that holds a handpay (as
    //          HandPayCommon.DB_InsertHandpayPlaySession): from InitialBalance to InitialBalance + Amount,
    //          won only for a TITO ticket or site jackpot; a past payment is dated on its handpay date.
    //          IsCancelFlag: the amount is taken back (negative), the row of a cancellation, which has no meters.
    //          A stored handpay (HandpayId) that is paid is tied to the new session (HP_PLAY_SESSION_ID); a cancelled
    //          one keeps the session that paid it, which the caller writes back (@pCancelPlaySessionId).
    //
    public static Boolean Trx_HandpayInsertPlaySession(HANDPAY_TYPE Type,
                                                       Int64 AccountId,
                                                       Int32 TerminalId,
                                                       TerminalTypes TerminalType,
                                                       AccountBalance InitialBalance,
                                                       AccountBalance Amount,
                                                       Int64 HandpayId,
                                                       Boolean PastPayment,
                                                       DateTime? HandpayDate,
                                                       out Boolean IsCancelFlag,
                                                       out Int64 PlaySessionId,
                                                       SqlTransaction Trx)
    {
      // Returns true only when the session row is inserted and, for a paid stored handpay, the
      // handpay is linked to it; every failure is logged and returns false, with nothing rolled
      // back here.
      StringBuilder _sb;
      SqlParameter _param_id;
      Decimal _won;

      // Set before any work, so every false return leaves the out value at 0 rather than a partial
      // identity.
      PlaySessionId = 0;
      // The sign of the total alone tells a cancellation from a payment: -50 gives true and a
      // total of 0 gives false, so a zero handpay is treated as a payment.
      IsCancelFlag = Amount.TotalBalance < 0;
      // For a cancelled TITO ticket this is negative, for example -50; the won parameter below
      // clamps it.
      _won = (Type == HANDPAY_TYPE.TITO_TICKET || Type == HANDPAY_TYPE.SITE_JACKPOT) ? Amount.TotalBalance : 0;

      try
      {
        // The row is a closed stand-alone session with no plays, no cash in or out and PS_PROMO 0,
        // so its only effect on totals is the balance step and the won amount.
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO PLAY_SESSIONS ( PS_ACCOUNT_ID        ");
        _sb.AppendLine("                           , PS_TERMINAL_ID       ");
        _sb.AppendLine("                           , PS_TYPE              ");
        _sb.AppendLine("                           , PS_INITIAL_BALANCE   ");
        _sb.AppendLine("                           , PS_FINAL_BALANCE     ");
        _sb.AppendLine("                           , PS_PLAYED_COUNT      ");
        _sb.AppendLine("                           , PS_PLAYED_AMOUNT     ");
        _sb.AppendLine("                           , PS_WON_COUNT         ");
        _sb.AppendLine("                           , PS_WON_AMOUNT        ");
        _sb.AppendLine("                           , PS_CASH_IN           ");
        _sb.AppendLine("                           , PS_CASH_OUT          ");
        _sb.AppendLine("                           , PS_STATUS            ");
        _sb.AppendLine("                           , PS_STARTED           ");
        _sb.AppendLine("                           , PS_FINISHED          ");
        _sb.AppendLine("                           , PS_STAND_ALONE       ");
        _sb.AppendLine("                           , PS_PROMO )           ");
        _sb.AppendLine("                    VALUES ( @pAccountId          ");
        _sb.AppendLine("                           , @pTerminalId         ");
        _sb.AppendLine("                           , @pType               ");
        _sb.AppendLine("                           , @pInitialBalance     ");
        _sb.AppendLine("                           , @pFinalBalance       ");
        _sb.AppendLine("                           , 0, 0, 0              ");
        _sb.AppendLine("                           , @pWonAmount          ");
        _sb.AppendLine("                           , 0, 0                 ");
        _sb.AppendLine("                           , @pStatusClosed       ");
        // Start and finish share one timestamp, the handpay date or, when the parameter is NULL,
        // the database server's clock.
        _sb.AppendLine("                           , ISNULL(@pDate, GETDATE()) ");
        _sb.AppendLine("                           , ISNULL(@pDate, GETDATE()) ");
        _sb.AppendLine("                           , 1                    ");
        _sb.AppendLine("                           , 0 )                  ");
        // SCOPE_IDENTITY takes the identity made by this INSERT in this batch, so identities made
        // by triggers on PLAY_SESSIONS are not picked up.
        _sb.AppendLine(" SET @pPlaySessionId = SCOPE_IDENTITY()           ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)TerminalType;
          _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = InitialBalance.TotalBalance;
          // Initial 100 and amount 50 give a final balance of 150; a cancellation of -50 from 100
          // gives 50.
          _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = InitialBalance.TotalBalance + Amount.TotalBalance;
          // Clamped so that a cancellation never stores a negative won amount: a won value of -50
          // is written as 0.
          _sql_cmd.Parameters.Add("@pWonAmount", SqlDbType.Money).Value = Math.Max(0, _won);
          _sql_cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = (Int32)PlaySessionStatus.Closed;
          // The handpay date is used only when PastPayment is set and a date is given; PastPayment
          // without a date falls back to GETDATE.
          _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = (PastPayment && HandpayDate.HasValue) ? (Object)HandpayDate.Value : DBNull.Value;
          _param_id = _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt);
          _param_id.Direction = ParameterDirection.Output;

          // Both checks are needed: one affected row confirms the insert, and a non-null output
          // confirms an identity was read back.
          if (_sql_cmd.ExecuteNonQuery() != 1 || _param_id.Value == DBNull.Value)
          {
            Log.Error(String.Format("Trx_HandpayInsertPlaySession: play session not inserted. HandpayId: {0}, AccountId: {1}, TerminalId: {2}", HandpayId, AccountId, TerminalId));

            return false;
          }

          // Convert.ToInt64 accepts whatever numeric type the provider returns for the output
          // parameter.
          PlaySessionId = Convert.ToInt64(_param_id.Value);
        }

        // A HandpayId of 0 or less means no stored handpay row to link. A cancellation skips the
        // link so HP_PLAY_SESSION_ID keeps the session that paid it.
        if (HandpayId > 0 && !IsCancelFlag)
        {
          using (SqlCommand _sql_cmd = new SqlCommand("UPDATE HANDPAYS SET HP_PLAY_SESSION_ID = @pPlaySessionId WHERE HP_ID = @pHandpayId", Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
            _sql_cmd.Parameters.Add("@pHandpayId", SqlDbType.BigInt).Value = HandpayId;

            // Zero rows means no handpay with that id. The session inserted above is still pending
            // in Trx, and the caller's commit or rollback decides whether it stays.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(String.Format("Trx_HandpayInsertPlaySession: handpay not found. HandpayId: {0}, PlaySessionId: {1}", HandpayId, PlaySessionId));

              return false;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // The id is logged on its own line first so the exception entry can be tied to its
        // handpay.
        Log.Error(String.Format("Trx_HandpayInsertPlaySession: HandpayId: {0}", HandpayId));
        Log.Exception(_ex);
      }

      return false;
    } // Trx_HandpayInsertPlaySession
  } // MultiPromos
}
