// MultiPromos (part): the play session and account steps that the start and end of a card session call
// (meters, sequences, promotion links, cancellable operation, events), each one statement on
// PLAY_SESSIONS, ACCOUNTS or ACCOUNT_PROMOTIONS inside the caller's transaction.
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
    // The credits play mode is read from the general param Credits.PlayMode (0 NotRedeemableLast, 1 PromotionalsFirst).
    private const String GP_GROUP_CREDITS = "Credits";
    private const String GP_SUBJECT_PLAY_MODE = "PlayMode";

    //------------------------------------------------------------------------------
    // PURPOSE: Tells the play session status change (started or ended) of a terminal to PlaySafe.
    //
    public static Boolean InsertEventPlaySessionStatusChanged(Int32 TerminalId, Int64 PlaySessionId, Boolean Started, SqlTransaction Trx)
    {
      return WELVOLIA.Common.PlaySafe.PlaySafeBusinessLogic.InsertEventPlaySessionStatusChanged(TerminalId, PlaySessionId, Started, Trx);
    } // InsertEventPlaySessionStatusChanged

    //------------------------------------------------------------------------------
    // PURPOSE: Queues for the terminal the command that asks it for its logger, linked to the play session.
    //
    public static Boolean InsertWcpCommand(Int32 TerminalId, Int64 PlaySessionId, SqlTransaction Trx)
    {
      return WcpCommands.InsertWcpCommand(TerminalId, PlaySessionId, WCP_CommandCode.GetLogger, String.Empty, Trx);
    } // InsertWcpCommand

    //------------------------------------------------------------------------------
    // PURPOSE: Next value of a sequence, in the caller's transaction.
    //
    public static Boolean Trx_SequenceGetValue(SqlTransaction Trx, SequenceId SequenceId, out Int64 Value)
    {
      return Sequences.GetValue(Trx, SequenceId, out Value);
    } // Trx_SequenceGetValue

    //------------------------------------------------------------------------------
    // PURPOSE: Stores a sequence value on the play session (PS_SEQUENCE).
    //
    public static Boolean Trx_PlaySessionUpdateSequence(Int64 PlaySessionId, Int64 SequenceValue, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                         ");
        _sb.AppendLine("    SET   PS_SEQUENCE        = @pSequence       ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pSequence", SqlDbType.BigInt).Value = SequenceValue;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_PlaySessionUpdateSequence: play session not updated. PlaySessionId: {0}", PlaySessionId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_PlaySessionUpdateSequence

    //------------------------------------------------------------------------------
    // PURPOSE: Once the account has played, its last operation can no longer be cancelled.
    //
    public static Boolean Trx_ResetCancellableOperation(Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNTS                                 ");
        _sb.AppendLine("    SET   AC_CANCELLABLE_OPERATION_ID = NULL       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID               = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_ResetCancellableOperation: account not updated. AccountId: {0}", AccountId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_ResetCancellableOperation

    //------------------------------------------------------------------------------
    // PURPOSE: The active not redeemable promotions of the account whose balance is used up become exhausted.
    //
    public static Boolean Trx_PromoMarkAsExhausted(Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                                    ");
        _sb.AppendLine("    SET   ACP_STATUS      = @pStatusExhausted                   ");
        _sb.AppendLine("        , ACP_UPDATED     = GETDATE()                           ");
        _sb.AppendLine("  WHERE   ACP_ACCOUNT_ID  = @pAccountId                         ");
        _sb.AppendLine("    AND   ACP_STATUS      = @pStatusActive                      ");
        _sb.AppendLine("    AND   ACP_CREDIT_TYPE IN (@pCreditNR1, @pCreditNR2, @pCreditNR3) ");
        _sb.AppendLine("    AND   ACP_BALANCE    <= 0                                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pStatusExhausted", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.EXHAUSTED;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pCreditNR1", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _sql_cmd.Parameters.Add("@pCreditNR2", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _sql_cmd.Parameters.Add("@pCreditNR3", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR3;

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_PromoMarkAsExhausted

    //------------------------------------------------------------------------------
    // PURPOSE: The play session passes to the given account (the TITO session of a virtual account).
    //
    public static Boolean Trx_UpdatePsAccountId(Int64 PlaySessionId, Int64 AccountId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                         ");
        _sb.AppendLine("    SET   PS_ACCOUNT_ID      = @pAccountId      ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_UpdatePsAccountId: play session not updated. PlaySessionId: {0}", PlaySessionId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_UpdatePsAccountId

    //------------------------------------------------------------------------------
    // PURPOSE: Adds the amounts to the play session meters: cash in, played, won, cash out (each split
    //          into redeemable and not redeemable where the table keeps it) and the handpay cancelled credits.
    //          The handpay cancel and register call it with only some amounts, so it adds.
    //
    public static Boolean Trx_PlaySessionSetMeters(Int64 PlaySessionId,
                                                   AccountBalance CashIn,
                                                   AccountBalance Played,
                                                   AccountBalance Won,
                                                   AccountBalance CashOut,
                                                   Decimal HandpaysCancelledCreditsAmount,
                                                   SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                                                                         ");
        _sb.AppendLine("    SET   PS_CASH_IN                 = PS_CASH_IN                 + @pCashIn                    ");
        _sb.AppendLine("        , PS_REDEEMABLE_CASH_IN      = PS_REDEEMABLE_CASH_IN      + @pReCashIn                  ");
        _sb.AppendLine("        , PS_PLAYED_AMOUNT           = PS_PLAYED_AMOUNT           + @pPlayed                    ");
        _sb.AppendLine("        , PS_REDEEMABLE_PLAYED       = PS_REDEEMABLE_PLAYED       + @pRePlayed                  ");
        _sb.AppendLine("        , PS_WON_AMOUNT              = PS_WON_AMOUNT              + @pWon                       ");
        _sb.AppendLine("        , PS_REDEEMABLE_WON          = PS_REDEEMABLE_WON          + @pReWon                     ");
        _sb.AppendLine("        , PS_NON_REDEEMABLE_WON      = PS_NON_REDEEMABLE_WON      + @pNrWon                     ");
        _sb.AppendLine("        , PS_CASH_OUT                = PS_CASH_OUT                + @pCashOut                   ");
        _sb.AppendLine("        , PS_REDEEMABLE_CASH_OUT     = PS_REDEEMABLE_CASH_OUT     + @pReCashOut                 ");
        _sb.AppendLine("        , PS_NON_REDEEMABLE_CASH_OUT = PS_NON_REDEEMABLE_CASH_OUT + @pNrCashOut                 ");
        _sb.AppendLine("        , PS_HANDPAYS_CC_AMOUNT      = ISNULL(PS_HANDPAYS_CC_AMOUNT, 0) + @pHandpaysCancelled   ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID         = @pPlaySessionId                                          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pCashIn", SqlDbType.Money).Value = CashIn.TotalBalance;
          _sql_cmd.Parameters.Add("@pReCashIn", SqlDbType.Money).Value = CashIn.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pPlayed", SqlDbType.Money).Value = Played.TotalBalance;
          _sql_cmd.Parameters.Add("@pRePlayed", SqlDbType.Money).Value = Played.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pWon", SqlDbType.Money).Value = Won.TotalBalance;
          _sql_cmd.Parameters.Add("@pReWon", SqlDbType.Money).Value = Won.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pNrWon", SqlDbType.Money).Value = Won.TotalNotRedeemable;
          _sql_cmd.Parameters.Add("@pCashOut", SqlDbType.Money).Value = CashOut.TotalBalance;
          _sql_cmd.Parameters.Add("@pReCashOut", SqlDbType.Money).Value = CashOut.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pNrCashOut", SqlDbType.Money).Value = CashOut.TotalNotRedeemable;
          _sql_cmd.Parameters.Add("@pHandpaysCancelled", SqlDbType.Money).Value = HandpaysCancelledCreditsAmount;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_PlaySessionSetMeters: play session not updated. PlaySessionId: {0}", PlaySessionId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_PlaySessionSetMeters

    //------------------------------------------------------------------------------
    // PURPOSE: Frees the account's promotions from the play session they were playing in.
    //          PlaySessionId 0 or less frees them from any session. Every caller passes
    //          TransactionId 0 (the whole account): no column links a promotion to a transaction.
    //
    public static Boolean Trx_UnlinkPromotionsInSession(Int64 AccountId, Int64 PlaySessionId, Int64 TransactionId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                                                   ");
        _sb.AppendLine("    SET   ACP_PLAY_SESSION_ID = NULL                                           ");
        _sb.AppendLine("        , ACP_UPDATED         = GETDATE()                                      ");
        _sb.AppendLine("  WHERE   ACP_ACCOUNT_ID      = @pAccountId                                    ");
        _sb.AppendLine("    AND   ACP_PLAY_SESSION_ID IS NOT NULL                                      ");
        _sb.AppendLine("    AND   (@pPlaySessionId   <= 0 OR ACP_PLAY_SESSION_ID = @pPlaySessionId)   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_UnlinkPromotionsInSession

    //------------------------------------------------------------------------------
    // PURPOSE: The order in which the played amount spends the promotional credits (general param Credits.PlayMode).
    //
    public static Boolean Trx_GetCreditsPlayMode(out Terminal.CreditsPlayMode PlayMode, SqlTransaction Trx)
    {
      Int32 _value;

      PlayMode = Terminal.CreditsPlayMode.NotRedeemableLast;

      try
      {
        if (!Int32.TryParse(ReadGeneralParams(GP_GROUP_CREDITS, GP_SUBJECT_PLAY_MODE, Trx), out _value))
        {
          return true;
        }

        if (!Enum.IsDefined(typeof(Terminal.CreditsPlayMode), _value))
        {
          Log.Error(String.Format("Trx_GetCreditsPlayMode: unknown play mode {0}.", _value));

          return false;
        }

        PlayMode = (Terminal.CreditsPlayMode)_value;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetCreditsPlayMode

    //------------------------------------------------------------------------------
    // PURPOSE: The external loyalty program mode (general param PlayerTracking.ExternalLoyaltyProgram.Mode); 0 is the internal player tracking.
    //
    public static Boolean Trx_GetExternalLoyaltyProgramMode(out Int32 Mode, SqlTransaction Trx)
    {
      Mode = 0;

      try
      {
        String _value;

        _value = ReadGeneralParams("PlayerTracking.ExternalLoyaltyProgram", "Mode", Trx);
        if (String.IsNullOrEmpty(_value))
        {
          return true;
        }

        return Int32.TryParse(_value, out Mode);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetExternalLoyaltyProgramMode

    //------------------------------------------------------------------------------
    // PURPOSE: Played and won of the session spread over its active promotions; the in-session balances
    //          are written as computed (the end of a session, the add of balances).
    //
    public static Boolean Trx_UpdatePlayedAndWon(WELVOLIA.Common.MultiPromos.InSessionParameters InSessionParameters, StringBuilder ErrorMsg, SqlTransaction Trx)
    {
      return Trx_UpdatePlayedAndWon(InSessionParameters, ErrorMsg, false, Trx);
    } // Trx_UpdatePlayedAndWon

    //------------------------------------------------------------------------------
    // PURPOSE: The same, adding the in-session balances to the stored ones when AddInSession (handpays).
    //
    public static Boolean Trx_UpdatePlayedAndWon(WELVOLIA.Common.MultiPromos.InSessionParameters InSessionParameters, StringBuilder ErrorMsg, Boolean AddInSession, SqlTransaction Trx)
    {
      return Trx_UpdatePlayedAndWon(InSessionParameters, ErrorMsg, AddInSession, true, false, Trx);
    } // Trx_UpdatePlayedAndWon

    //------------------------------------------------------------------------------
    // PURPOSE: End of a card session without vendor (no reserved credit to release) and without forcing the logger.
    //
    public static Boolean Trx_OnEndCardSession(Int32 TerminalId, TerminalTypes TerminalType, String TerminalName,
                                               WELVOLIA.Common.MultiPromos.EndSessionInput Input,
                                               out WELVOLIA.Common.MultiPromos.EndSessionOutput Output, SqlTransaction Trx)
    {
      return Trx_OnEndCardSession(TerminalId, TerminalType, TerminalName, Input, String.Empty, false, out Output, Trx);
    } // Trx_OnEndCardSession

  } // MultiPromos
}
