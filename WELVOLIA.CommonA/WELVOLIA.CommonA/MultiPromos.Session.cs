// MultiPromos (part): the play session and account steps that the start and end of a card session call
// (meters, sequences, promotion links, cancellable operation, events, the converted amount of a
// won-lock promotion), each one statement on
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
    /// <summary>
    /// Trx_GetCreditsPlayMode passes this subject and the group above to ReadGeneralParams. If the
    /// stored text is missing or is not a whole number, the default play mode is kept instead of
    /// reporting an error.
    /// </summary>
    private const String GP_SUBJECT_PLAY_MODE = "PlayMode";

    //------------------------------------------------------------------------------
    // PURPOSE: Tells the play session status change (started or ended) of a terminal to PlaySafe.
    //
    public static Boolean InsertEventPlaySessionStatusChanged(Int32 TerminalId, Int64 PlaySessionId, Boolean Started, SqlTransaction Trx)
    {
      // Hands the caller's transaction to the PlaySafe logic, so the event is written in the same
      // unit of work as the session change. The Boolean result is returned as it comes.
      return WELVOLIA.Common.PlaySafe.PlaySafeBusinessLogic.InsertEventPlaySessionStatusChanged(TerminalId, PlaySessionId, Started, Trx);
    } // InsertEventPlaySessionStatusChanged

    //------------------------------------------------------------------------------
    // PURPOSE: Queues for the terminal the command that asks it for its logger, linked to the play session.
    //
    public static Boolean InsertWcpCommand(Int32 TerminalId, Int64 PlaySessionId, SqlTransaction Trx)
    {
      // Uses the GetLogger command code with an empty parameter string. The command is tied to
      // both the terminal and the play session so it can be traced to the session that queued it.
      return WcpCommands.InsertWcpCommand(TerminalId, PlaySessionId, WCP_CommandCode.GetLogger, String.Empty, Trx);
    } // InsertWcpCommand

    //------------------------------------------------------------------------------
    // PURPOSE: Next value of a sequence, in the caller's transaction.
    //
    public static Boolean Trx_SequenceGetValue(SqlTransaction Trx, SequenceId SequenceId, out Int64 Value)
    {
      // Only forwards to Sequences.GetValue. Value is whatever that call sets, and the return
      // value reports its success.
      return Sequences.GetValue(Trx, SequenceId, out Value);
    } // Trx_SequenceGetValue

    //------------------------------------------------------------------------------
    // PURPOSE: Stores a sequence value on the play session (PS_SEQUENCE).
    //
    public static Boolean Trx_PlaySessionUpdateSequence(Int64 PlaySessionId, Int64 SequenceValue, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Every exception is logged and turned into false. The caller only sees the Boolean, so it
      // must decide itself whether to roll back Trx; nothing here rolls back.
      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                         ");
        _sb.AppendLine("    SET   PS_SEQUENCE        = @pSequence       ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId  ");

        // The command is built on the transaction's own connection and given Trx. SqlClient
        // refuses to run a command without the pending transaction on a connection that has one.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pSequence", SqlDbType.BigInt).Value = SequenceValue;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // Exactly one row must change. An unknown play session id affects zero rows, skips the
          // return, and falls through to the error log and false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        // Reached only when the row count was not one, which means the play session id did not
        // match a row.
        Log.Error(String.Format("Trx_PlaySessionUpdateSequence: play session not updated. PlaySessionId: {0}", PlaySessionId));
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed. Execution falls to the false below.
        Log.Exception(_ex);
      }

      // Both failure paths, the wrong row count and the exception, end here.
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
        // Clears the cancellable operation whether or not one was set. SQL Server counts a matched
        // row as affected even when its value does not change, so an account with no cancellable
        // operation still returns true.
        _sb.AppendLine("    SET   AC_CANCELLABLE_OPERATION_ID = NULL       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID               = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // A single matched account gives true. An id that matches no account gives zero rows, so
          // an error is logged and false is returned.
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
        // Stamps the change with the database server's clock, not the application's.
        _sb.AppendLine("        , ACP_UPDATED     = GETDATE()                           ");
        _sb.AppendLine("  WHERE   ACP_ACCOUNT_ID  = @pAccountId                         ");
        _sb.AppendLine("    AND   ACP_STATUS      = @pStatusActive                      ");
        // Only the three not redeemable credit types can become exhausted. Redeemable promotions
        // stay active even at a zero balance.
        _sb.AppendLine("    AND   ACP_CREDIT_TYPE IN (@pCreditNR1, @pCreditNR2, @pCreditNR3) ");
        // Less than or equal to zero also catches balances pushed below zero. For example,
        // promotions with balances 0, -2 and 5 give two exhausted rows, and the one with 5 stays
        // active.
        _sb.AppendLine("    AND   ACP_BALANCE    <= 0                                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pStatusExhausted", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.EXHAUSTED;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pCreditNR1", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _sql_cmd.Parameters.Add("@pCreditNR2", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _sql_cmd.Parameters.Add("@pCreditNR3", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR3;

          // The affected row count is ignored. An account with no used-up promotions is a success,
          // the same as one with several.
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
        // Moves the session to another account without touching its meters or status. The
        // account's promotions stay linked by play session id, not by account.
        _sb.AppendLine("    SET   PS_ACCOUNT_ID      = @pAccountId      ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // Exactly one play session must be updated. An unknown play session id returns false
          // after the log below.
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
    //          Cash in, cash out and handpays add (the handpay cancel and register call it with only some amounts).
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
        // Cash in is added to what the session already holds. A call that passes an empty CashIn
        // leaves it unchanged.
        _sb.AppendLine("    SET   PS_CASH_IN                 = PS_CASH_IN                 + @pCashIn                    ");
        // The redeemable cash in takes only the redeemable part. Cash in has no not redeemable
        // column, so that part is kept only inside the total.
        _sb.AppendLine("        , PS_REDEEMABLE_CASH_IN      = PS_REDEEMABLE_CASH_IN      + @pReCashIn                  ");
        // Played and won only move up (as the in-session meters of Trx_GetDeltaPlayedWon): the meters of the
        // machine already wrote them during the session, a zero here keeps them.
        _sb.AppendLine("        , PS_PLAYED_AMOUNT           = CASE WHEN @pPlayed   > PS_PLAYED_AMOUNT      THEN @pPlayed   ELSE PS_PLAYED_AMOUNT      END ");
        // Same rule as the total played: a new value replaces the stored one only when it is
        // larger. For example, a stored 50 and a passed 0 stay 50, while a passed 70 becomes 70.
        // Played is never summed.
        _sb.AppendLine("        , PS_REDEEMABLE_PLAYED       = CASE WHEN @pRePlayed > PS_REDEEMABLE_PLAYED  THEN @pRePlayed ELSE PS_REDEEMABLE_PLAYED  END ");
        // Won follows the same rule as played. A handpay call that passes an empty Won leaves the
        // session's won untouched.
        _sb.AppendLine("        , PS_WON_AMOUNT              = CASE WHEN @pWon      > PS_WON_AMOUNT         THEN @pWon      ELSE PS_WON_AMOUNT         END ");
        // The redeemable and not redeemable won are compared separately. Each one may therefore
        // come from a different call.
        _sb.AppendLine("        , PS_REDEEMABLE_WON          = CASE WHEN @pReWon    > PS_REDEEMABLE_WON     THEN @pReWon    ELSE PS_REDEEMABLE_WON     END ");
        _sb.AppendLine("        , PS_NON_REDEEMABLE_WON      = CASE WHEN @pNrWon    > PS_NON_REDEEMABLE_WON THEN @pNrWon    ELSE PS_NON_REDEEMABLE_WON END ");
        // Cash out adds, unlike played and won. Two calls of 20 and 30 leave the session's cash
        // out 50 higher.
        _sb.AppendLine("        , PS_CASH_OUT                = PS_CASH_OUT                + @pCashOut                   ");
        // The redeemable and not redeemable cash out columns are added in the same way. Each takes
        // its own part of CashOut.
        _sb.AppendLine("        , PS_REDEEMABLE_CASH_OUT     = PS_REDEEMABLE_CASH_OUT     + @pReCashOut                 ");
        _sb.AppendLine("        , PS_NON_REDEEMABLE_CASH_OUT = PS_NON_REDEEMABLE_CASH_OUT + @pNrCashOut                 ");
        // ISNULL makes a session whose handpay column is still NULL start from 0. Without it, NULL
        // plus an amount stays NULL in SQL.
        _sb.AppendLine("        , PS_HANDPAYS_CC_AMOUNT      = ISNULL(PS_HANDPAYS_CC_AMOUNT, 0) + @pHandpaysCancelled   ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID         = @pPlaySessionId                                          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Every amount is sent as Money, so each one is rounded to the four decimal places SQL
          // Server keeps for that type.
          _sql_cmd.Parameters.Add("@pCashIn", SqlDbType.Money).Value = CashIn.TotalBalance;
          _sql_cmd.Parameters.Add("@pReCashIn", SqlDbType.Money).Value = CashIn.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pPlayed", SqlDbType.Money).Value = Played.TotalBalance;
          _sql_cmd.Parameters.Add("@pRePlayed", SqlDbType.Money).Value = Played.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pWon", SqlDbType.Money).Value = Won.TotalBalance;
          _sql_cmd.Parameters.Add("@pReWon", SqlDbType.Money).Value = Won.TotalRedeemable;
          // Only Won sends its not redeemable part. Played has no not redeemable column on the
          // play session.
          _sql_cmd.Parameters.Add("@pNrWon", SqlDbType.Money).Value = Won.TotalNotRedeemable;
          _sql_cmd.Parameters.Add("@pCashOut", SqlDbType.Money).Value = CashOut.TotalBalance;
          _sql_cmd.Parameters.Add("@pReCashOut", SqlDbType.Money).Value = CashOut.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pNrCashOut", SqlDbType.Money).Value = CashOut.TotalNotRedeemable;
          // This is a plain Decimal, not a balance. Callers with no handpay involved pass 0, and
          // adding 0 leaves the column as it was.
          _sql_cmd.Parameters.Add("@pHandpaysCancelled", SqlDbType.Money).Value = HandpaysCancelledCreditsAmount;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // One row must match. Zero rows, meaning an unknown session, logs an error and returns
          // false.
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
        // Limits the update to promotions that are actually linked. ACP_UPDATED then changes only
        // on rows whose link is really removed.
        _sb.AppendLine("    AND   ACP_PLAY_SESSION_ID IS NOT NULL                                      ");
        // With PlaySessionId 0 or negative, the first test is true for every row, so all linked
        // promotions of the account are freed. With 42, only those linked to session 42 are freed.
        _sb.AppendLine("    AND   (@pPlaySessionId   <= 0 OR ACP_PLAY_SESSION_ID = @pPlaySessionId)   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // The row count is not checked. An account with no linked promotions returns true.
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

      // The default is set before the try, so the out parameter holds a value on every path,
      // including the exception path.
      PlayMode = Terminal.CreditsPlayMode.NotRedeemableLast;

      try
      {
        // Int32.TryParse returns false for a null, empty or non-numeric text. Such a setting
        // counts as "not configured": the default stays and the result is true.
        if (!Int32.TryParse(ReadGeneralParams(GP_GROUP_CREDITS, GP_SUBJECT_PLAY_MODE, Trx), out _value))
        {
          return true;
        }

        // A number that parses but is no member of CreditsPlayMode is treated as a configuration
        // error. The default stays in PlayMode, but false is returned.
        if (!Enum.IsDefined(typeof(Terminal.CreditsPlayMode), _value))
        {
          Log.Error(String.Format("Trx_GetCreditsPlayMode: unknown play mode {0}.", _value));

          return false;
        }

        // The cast is reached only after the value has been checked as a defined member.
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
      // Set first so that every path, including an exception, leaves Mode at 0.
      Mode = 0;

      try
      {
        String _value;

        _value = ReadGeneralParams("PlayerTracking.ExternalLoyaltyProgram", "Mode", Trx);
        // A null or empty setting counts as mode 0 and returns true.
        if (String.IsNullOrEmpty(_value))
        {
          return true;
        }

        // Text that does not parse returns false. TryParse sets Mode to 0 on failure, so Mode is
        // still 0.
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
      // AddInSession false makes the in-session balances be overwritten with the computed ones
      // instead of added to the stored ones.
      return Trx_UpdatePlayedAndWon(InSessionParameters, ErrorMsg, false, Trx);
    } // Trx_UpdatePlayedAndWon

    //------------------------------------------------------------------------------
    // PURPOSE: The same, adding the in-session balances to the stored ones when AddInSession (handpays).
    //
    public static Boolean Trx_UpdatePlayedAndWon(WELVOLIA.Common.MultiPromos.InSessionParameters InSessionParameters, StringBuilder ErrorMsg, Boolean AddInSession, SqlTransaction Trx)
    {
      // Forwards to the six-argument overload with its two remaining flags fixed, true and then
      // false.
      return Trx_UpdatePlayedAndWon(InSessionParameters, ErrorMsg, AddInSession, true, false, Trx);
    } // Trx_UpdatePlayedAndWon

    //------------------------------------------------------------------------------
    // PURPOSE: End of a card session without vendor (no reserved credit to release) and without forcing the logger.
    //
    public static Boolean Trx_OnEndCardSession(Int32 TerminalId, TerminalTypes TerminalType, String TerminalName,
                                               WELVOLIA.Common.MultiPromos.EndSessionInput Input,
                                               out WELVOLIA.Common.MultiPromos.EndSessionOutput Output, SqlTransaction Trx)
    {
      // Runs the same path as the vendor overload further down, differing only in the vendor
      // argument it supplies.
      return Trx_OnEndCardSession(TerminalId, TerminalType, TerminalName, Input, String.Empty, false, out Output, Trx);
    } // Trx_OnEndCardSession

    //------------------------------------------------------------------------------
    // PURPOSE: The balance the account can play on the terminal (its balance) and, inside a play session,
    //          the link of its active promotions to that session, so that played and won are spread
    //          over them (Trx_UpdatePlayedAndWon) until Trx_UnlinkPromotionsInSession.
    //          PlaySessionId 0 or less only reads (ReadPlayableBalance, handpays).
    //
    public static Boolean Trx_GetPlayableBalance(Int64 AccountId, Int64 TerminalId, Int64 PlaySessionId, Int64 TransactionId,
                                                 AccountBalance InitialBalance, out AccountBalance PlayableBalance, SqlTransaction Trx)
    {
      DataTable _active_promotions;

      // The table of active promotions is read and then dropped. With TitoInSite false, the
      // playable balance returned is InitialBalance as given.
      return Trx_GetPlayableBalance(AccountId, TerminalId, PlaySessionId, TransactionId, InitialBalance, false, out PlayableBalance, out _active_promotions, Trx);
    } // Trx_GetPlayableBalance

    //------------------------------------------------------------------------------
    // PURPOSE: The same for a terminal of a vendor (the vendor's reserved credit is released at the end).
    //
    public static Boolean Trx_GetPlayableBalance(Int64 AccountId, Int64 TerminalId, Int64 PlaySessionId, Int64 TransactionId,
                                                 AccountBalance InitialBalance, String VendorId, out AccountBalance PlayableBalance, SqlTransaction Trx)
    {
      return Trx_GetPlayableBalance(AccountId, TerminalId, PlaySessionId, TransactionId, InitialBalance, out PlayableBalance, Trx);
    } // Trx_GetPlayableBalance

    //------------------------------------------------------------------------------
    // PURPOSE: The same, returning the active promotions of the account (ACP_UNIQUE_ID, ACP_CREDIT_TYPE, ACP_BALANCE).
    //          TitoInSite: the promotions transferred to a TITO site machine, so the playable balance is the
    //          sum of their balances by credit type, not the account balance.
    //
    public static Boolean Trx_GetPlayableBalance(Int64 AccountId, Int64 TerminalId, Int64 PlaySessionId, Int64 TransactionId,
                                                 AccountBalance InitialBalance, Boolean TitoInSite,
                                                 out AccountBalance PlayableBalance, out DataTable ActivePromotions, SqlTransaction Trx)
    {
      StringBuilder _sb;
      ACCOUNT_PROMO_CREDIT_TYPE _credit_type;
      Decimal _balance;

      // Both out values are set before the try, so a failing query still leaves them assigned.
      // Without TitoInSite, PlayableBalance keeps this value up to the return.
      PlayableBalance = new AccountBalance(InitialBalance);
      // The table is named after the source table and is filled below with the selected columns.
      ActivePromotions = new DataTable("ACCOUNT_PROMOTIONS");

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   ACP_UNIQUE_ID                                           ");
        _sb.AppendLine("          , ACP_CREDIT_TYPE                                         ");
        _sb.AppendLine("          , ACP_BALANCE                                             ");
        // The index hint forces IX_acp_account_status. SQL Server rejects a query that names a
        // missing index, so renaming or dropping it makes every call return false.
        _sb.AppendLine("     FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_account_status))  ");
        _sb.AppendLine("    WHERE   ACP_ACCOUNT_ID = @pAccountId                            ");
        _sb.AppendLine("      AND   ACP_STATUS     = @pStatusActive                         ");
        // Rows come back in ascending ACP_UNIQUE_ID order. Callers reading ActivePromotions see
        // them in that order.
        _sb.AppendLine(" ORDER BY   ACP_UNIQUE_ID ASC                                       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;

          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            // Fill creates the three columns from the result set, so the table's schema follows
            // the SELECT list.
            _da.Fill(ActivePromotions);
          }
        }

        if (TitoInSite)
        {
          // TitoInSite throws away InitialBalance and starts from a new, empty balance. Only the
          // promotions' balances make up the result, and the Redeemable part stays as the empty
          // balance holds it.
          PlayableBalance = new AccountBalance();
          foreach (DataRow _promo in ActivePromotions.Rows)
          {
            // Convert.ToInt32 throws on a NULL credit type. The exception reaches the catch, and
            // the call returns false.
            _credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)Convert.ToInt32(_promo["ACP_CREDIT_TYPE"]);
            // A NULL promotion balance counts as 0 instead of failing the sum.
            _balance = _promo.IsNull("ACP_BALANCE") ? 0 : Convert.ToDecimal(_promo["ACP_BALANCE"]);

            // For example, promotions NR1 10, NR3 5 and REDEEMABLE 20 give PromoNotRedeemable 15
            // and PromoRedeemable 20. Any credit type not listed in the switch adds nothing.
            switch (_credit_type)
            {
              case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
              case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
              case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
                PlayableBalance.PromoNotRedeemable += _balance;
                break;

              case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
                PlayableBalance.PromoRedeemable += _balance;
                break;
            }
          }
        }

        // With no session, or nothing to link, the call only reads. The TitoInSite sum above is
        // still returned.
        if (PlaySessionId <= 0 || ActivePromotions.Rows.Count == 0)
        {
          return true;
        }

        _sb = new StringBuilder();
        // Links every active promotion of the account to this session. A promotion still linked to
        // another session moves to this one, because its old link is overwritten.
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                         ");
        _sb.AppendLine("    SET   ACP_PLAY_SESSION_ID = @pPlaySessionId      ");
        _sb.AppendLine("        , ACP_UPDATED         = GETDATE()            ");
        _sb.AppendLine("  WHERE   ACP_ACCOUNT_ID      = @pAccountId          ");
        // Uses the same status filter as the SELECT, so the rows linked are the active promotions
        // at the moment of the update.
        _sb.AppendLine("    AND   ACP_STATUS          = @pStatusActive       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;

          // The number of linked rows is not checked. Success depends only on the statement not
          // throwing.
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetPlayableBalance

    //------------------------------------------------------------------------------
    // PURPOSE: The account's in-session amounts.
    //          StartSession: the balance sent to the machine is added to the in-session balances, and with a
    //            transaction it is the cancellable part of that transaction. Out: the in-session balance
    //            (all sent to the machine), the cancellable balance after and before.
    //          EndSession: the in-session amounts are reset. Out: what went in (the cash and promo tickets in
    //            of the session plus BalanceIn), what came out (Balance, from the machine), the in-session
    //            balance left (zero).
    //
    public static Boolean Trx_UpdateAccountInSession(InSessionAction Action,
                                                     Int64 AccountId,
                                                     Int64 TransactionId,
                                                     AccountBalance Balance,
                                                     WELVOLIA.Common.MultiPromos.InSessionBalanceIn BalanceIn,
                                                     out AccountBalance Balance1,
                                                     out AccountBalance Balance2,
                                                     out AccountBalance Balance3,
                                                     SqlTransaction Trx)
    {
      StringBuilder _sb;

      // All three outputs start empty, so an exception or a missing account returns empty
      // balances.
      Balance1 = new AccountBalance();
      Balance2 = new AccountBalance();
      Balance3 = new AccountBalance();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNTS ");
        // Start adds the transferred parts to what is already in session. A second transfer into
        // the same session therefore accumulates.
        if (Action == InSessionAction.StartSession)
        {
          _sb.AppendLine("    SET   AC_IN_SESSION_RE_BALANCE       = AC_IN_SESSION_RE_BALANCE       + @pRe      ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_RE_BALANCE = AC_IN_SESSION_PROMO_RE_BALANCE + @pPromoRe ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_NR_BALANCE = AC_IN_SESSION_PROMO_NR_BALANCE + @pPromoNr ");
          // Without a transaction the cancellable columns are left as they are. A transfer with no
          // transaction does not change what can be cancelled.
          if (TransactionId != 0)
          {
            // Only the latest transaction id is kept, while the amounts keep adding. For example,
            // a stored redeemable cancellable of 10 and a @pRe of 5 give 15 under the new id.
            _sb.AppendLine("        , AC_IN_SESSION_CANCELLABLE_TRANSACTION_ID = @pTransactionId                            ");
            // ISNULL lets a NULL cancellable amount start from 0 instead of staying NULL after the
            // addition.
            _sb.AppendLine("        , AC_IN_SESSION_RE_CANCELLABLE       = ISNULL(AC_IN_SESSION_RE_CANCELLABLE, 0)       + @pRe      ");
            _sb.AppendLine("        , AC_IN_SESSION_PROMO_RE_CANCELLABLE = ISNULL(AC_IN_SESSION_PROMO_RE_CANCELLABLE, 0) + @pPromoRe ");
            _sb.AppendLine("        , AC_IN_SESSION_PROMO_NR_CANCELLABLE = ISNULL(AC_IN_SESSION_PROMO_NR_CANCELLABLE, 0) + @pPromoNr ");
          }
        }
        else
        {
          // End clears the in-session balances, tickets in and cancellable state. The in-session
          // played and won are left for Trx_ResetAccountInSession.
          _sb.AppendLine("    SET   AC_IN_SESSION_RE_BALANCE           = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_RE_BALANCE     = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_NR_BALANCE     = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_CASH_IN              = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_TICKET_RE_IN   = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_TICKET_NR_IN   = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_CANCELLABLE_TRANSACTION_ID = NULL ");
          _sb.AppendLine("        , AC_IN_SESSION_RE_CANCELLABLE       = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_RE_CANCELLABLE = 0 ");
          _sb.AppendLine("        , AC_IN_SESSION_PROMO_NR_CANCELLABLE = 0 ");
        }
        // The column order fixes the reader indexes used below: 0 to 2 are the balances after, 3
        // to 5 the cancellable amounts after, 6 to 8 the cancellable amounts before, and 9 to 11
        // the cash and tickets in before. Reordering these columns breaks both branches.
        _sb.AppendLine(" OUTPUT   INSERTED.AC_IN_SESSION_RE_BALANCE ");
        _sb.AppendLine("        , INSERTED.AC_IN_SESSION_PROMO_RE_BALANCE ");
        _sb.AppendLine("        , INSERTED.AC_IN_SESSION_PROMO_NR_BALANCE ");
        _sb.AppendLine("        , ISNULL(INSERTED.AC_IN_SESSION_RE_CANCELLABLE, 0) ");
        _sb.AppendLine("        , ISNULL(INSERTED.AC_IN_SESSION_PROMO_RE_CANCELLABLE, 0) ");
        _sb.AppendLine("        , ISNULL(INSERTED.AC_IN_SESSION_PROMO_NR_CANCELLABLE, 0) ");
        // DELETED holds the values from before this update. This lets the start branch return the
        // cancellable amounts as they were before the transfer.
        _sb.AppendLine("        , ISNULL(DELETED.AC_IN_SESSION_RE_CANCELLABLE, 0) ");
        _sb.AppendLine("        , ISNULL(DELETED.AC_IN_SESSION_PROMO_RE_CANCELLABLE, 0) ");
        _sb.AppendLine("        , ISNULL(DELETED.AC_IN_SESSION_PROMO_NR_CANCELLABLE, 0) ");
        _sb.AppendLine("        , DELETED.AC_IN_SESSION_CASH_IN ");
        _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_TICKET_RE_IN ");
        _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_TICKET_NR_IN ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pRe", SqlDbType.Money).Value = Balance.Redeemable;
          _sql_cmd.Parameters.Add("@pPromoRe", SqlDbType.Money).Value = Balance.PromoRedeemable;
          _sql_cmd.Parameters.Add("@pPromoNr", SqlDbType.Money).Value = Balance.PromoNotRedeemable;
          // The transaction parameter is always added, even when the SQL text does not use it.
          // SqlClient accepts parameters the statement does not reference.
          _sql_cmd.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = TransactionId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // The UPDATE with OUTPUT returns one row per matched account. No row means the account
            // id does not exist.
            if (!_reader.Read())
            {
              Log.Error(String.Format("Trx_UpdateAccountInSession: account not found. AccountId: {0}", AccountId));

              return false;
            }

            if (Action == InSessionAction.StartSession)
            {
              // For a start, Balance1 is the in-session balance after the addition, Balance2 the
              // cancellable amounts after, and Balance3 the cancellable amounts before. For
              // example, with 10 before and 5 added, Balance2 holds 15 and Balance3 holds 10.
              Balance1 = new AccountBalance(_reader.GetDecimal(0), _reader.GetDecimal(1), _reader.GetDecimal(2));
              Balance2 = new AccountBalance(_reader.GetDecimal(3), _reader.GetDecimal(4), _reader.GetDecimal(5));
              Balance3 = new AccountBalance(_reader.GetDecimal(6), _reader.GetDecimal(7), _reader.GetDecimal(8));
            }
            else
            {
              // For an end, what went in is the stored cash and ticket amounts before the reset
              // plus BalanceIn. For example, a stored cash in of 100 and a BalanceIn.CashIn of 20
              // give 120.
              Balance1 = new AccountBalance(_reader.GetDecimal(9) + BalanceIn.CashIn,
                                            _reader.GetDecimal(10) + BalanceIn.PromoReTicketIn,
                                            _reader.GetDecimal(11) + BalanceIn.PromoNrTicketIn);
              // What came out is the Balance the caller passed, not a value read from the account.
              Balance2 = new AccountBalance(Balance);
              // These are the after-values of the reset columns, which the SET clause has just
              // made zero.
              Balance3 = new AccountBalance(_reader.GetDecimal(0), _reader.GetDecimal(1), _reader.GetDecimal(2));
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_UpdateAccountInSession

    //------------------------------------------------------------------------------
    // PURPOSE: A new session starts from nothing in session: the in-session played, won and balances of the
    //          account are reset. Out: the played and won amounts and the balance it had in session.
    //          Every caller passes TransactionId 0.
    //
    public static Boolean Trx_ResetAccountInSession(Int64 AccountId, Int64 TransactionId,
                                                    out Decimal InSessionPlayed, out Decimal InSessionWon,
                                                    out AccountBalance InSessionBalance, SqlTransaction Trx)
    {
      StringBuilder _sb;

      InSessionPlayed = 0;
      InSessionWon = 0;
      InSessionBalance = new AccountBalance();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNTS ");
        // The played and won totals, play count and their splits are reset together with all the
        // balances and cancellable columns that EndSession clears.
        _sb.AppendLine("    SET   AC_IN_SESSION_PLAYED               = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_WON                  = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_PLAYS_COUNT          = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_RE_PLAYED            = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_NR_PLAYED            = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_RE_WON               = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_NR_WON               = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_CASH_IN              = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_PROMO_TICKET_RE_IN   = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_PROMO_TICKET_NR_IN   = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_RE_BALANCE           = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_PROMO_RE_BALANCE     = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_PROMO_NR_BALANCE     = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_CANCELLABLE_TRANSACTION_ID = NULL ");
        _sb.AppendLine("        , AC_IN_SESSION_RE_CANCELLABLE       = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_PROMO_RE_CANCELLABLE = 0 ");
        _sb.AppendLine("        , AC_IN_SESSION_PROMO_NR_CANCELLABLE = 0 ");
        // DELETED returns the values from before the reset. The outputs are what the account held
        // in session, not the new zeros.
        _sb.AppendLine(" OUTPUT   DELETED.AC_IN_SESSION_PLAYED ");
        _sb.AppendLine("        , DELETED.AC_IN_SESSION_WON ");
        _sb.AppendLine("        , DELETED.AC_IN_SESSION_RE_BALANCE ");
        _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_RE_BALANCE ");
        _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_NR_BALANCE ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // No returned row means no account matched. The outputs keep the zeros set above.
            if (!_reader.Read())
            {
              Log.Error(String.Format("Trx_ResetAccountInSession: account not found. AccountId: {0}", AccountId));

              return false;
            }

            // Index 0 is the played amount and index 1 the won amount, matching the OUTPUT order.
            // The three balance parts follow at 2 to 4.
            InSessionPlayed = _reader.GetDecimal(0);
            InSessionWon = _reader.GetDecimal(1);
            InSessionBalance = new AccountBalance(_reader.GetDecimal(2), _reader.GetDecimal(3), _reader.GetDecimal(4));
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_ResetAccountInSession

    //------------------------------------------------------------------------------
    // PURPOSE: The played and won meters a terminal reports for its session are session totals: the play
    //          session takes them when they are larger (they only move up). Out: what this report added
    //          (the deltas booked to the game meters).
    //
    public static Boolean Trx_UpdatePlaySessionPlayedWon(TerminalTypes TerminalType, Int64 PlaySessionId,
                                                         WELVOLIA.Common.MultiPromos.PlayedWonMeters Meters,
                                                         out WELVOLIA.Common.MultiPromos.PlayedWonMeters Delta,
                                                         SqlTransaction Trx)
    {
      StringBuilder _sb;

      Delta = new WELVOLIA.Common.MultiPromos.PlayedWonMeters();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS ");
        // Each meter is replaced only by a larger report, so a terminal that reports the same or a
        // lower total changes nothing.
        _sb.AppendLine("    SET   PS_PLAYED_COUNT  = CASE WHEN @pPlayedCount  > PS_PLAYED_COUNT  THEN @pPlayedCount  ELSE PS_PLAYED_COUNT  END ");
        _sb.AppendLine("        , PS_PLAYED_AMOUNT = CASE WHEN @pPlayedAmount > PS_PLAYED_AMOUNT THEN @pPlayedAmount ELSE PS_PLAYED_AMOUNT END ");
        _sb.AppendLine("        , PS_WON_COUNT     = CASE WHEN @pWonCount     > PS_WON_COUNT     THEN @pWonCount     ELSE PS_WON_COUNT     END ");
        _sb.AppendLine("        , PS_WON_AMOUNT    = CASE WHEN @pWonAmount    > PS_WON_AMOUNT    THEN @pWonAmount    ELSE PS_WON_AMOUNT    END ");
        // The difference between after and before is what this report added. For example, a stored
        // 100 and a reported 130 give a delta of 30, while a reported 90 keeps 100 and gives 0, so
        // a delta is never negative.
        _sb.AppendLine(" OUTPUT   INSERTED.PS_PLAYED_COUNT  - DELETED.PS_PLAYED_COUNT  ");
        _sb.AppendLine("        , INSERTED.PS_PLAYED_AMOUNT - DELETED.PS_PLAYED_AMOUNT ");
        _sb.AppendLine("        , INSERTED.PS_WON_COUNT     - DELETED.PS_WON_COUNT     ");
        _sb.AppendLine("        , INSERTED.PS_WON_AMOUNT    - DELETED.PS_WON_AMOUNT    ");
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = Meters.PlayedCount;
          _sql_cmd.Parameters.Add("@pPlayedAmount", SqlDbType.Money).Value = Meters.PlayedAmount;
          _sql_cmd.Parameters.Add("@pWonCount", SqlDbType.BigInt).Value = Meters.WonCount;
          _sql_cmd.Parameters.Add("@pWonAmount", SqlDbType.Money).Value = Meters.WonAmount;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // No row means no play session has this id. TerminalType is only used in the log
            // message.
            if (!_reader.Read())
            {
              Log.Error(String.Format("Trx_UpdatePlaySessionPlayedWon: play session not found. PlaySessionId: {0}, TerminalType: {1}", PlaySessionId, TerminalType));

              return false;
            }

            // Counts are read with Convert.ToInt64 and amounts with GetDecimal, following the
            // BigInt and Money parameter types above.
            Delta.PlayedCount = Convert.ToInt64(_reader[0]);
            Delta.PlayedAmount = _reader.GetDecimal(1);
            Delta.WonCount = Convert.ToInt64(_reader[2]);
            Delta.WonAmount = _reader.GetDecimal(3);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_UpdatePlaySessionPlayedWon

    //------------------------------------------------------------------------------
    // PURPOSE: Reads the deltas of played and won of the session (the 3GS deltas when Is3GS) and spreads them
    //          over the account's promotions. Out: the in-session balance before, the deltas, the errors.
    //          In TITO mode the in-session balances are written as computed; otherwise they are added.
    //
    public static Boolean Trx_UpdatePlayedAndWon_AfterGetDeltas(Int64 PlaySessionId, Boolean Is3GS, Boolean IsTitoMode,
                                                                out AccountBalance Balance,
                                                                out WELVOLIA.Common.MultiPromos.InSessionParameters InSessionParameters,
                                                                out String ErrorMsg, SqlTransaction Trx)
    {
      StringBuilder _error_msg;
      Boolean _read;

      // Balance and ErrorMsg are set first, so the early return below still leaves them assigned.
      Balance = new AccountBalance();
      ErrorMsg = String.Empty;
      _error_msg = new StringBuilder();

      // Is3GS only chooses which delta reader runs. Either one must assign InSessionParameters,
      // which the steps below use.
      _read = Is3GS ? Trx_GetDeltaPlayedWon3GS(PlaySessionId, out InSessionParameters, Trx)
                    : Trx_GetDeltaPlayedWon(PlaySessionId, out InSessionParameters, Trx);
      if (!_read)
      {
        // A failed read returns before anything is spread over the promotions, and the balance
        // stays empty.
        ErrorMsg = String.Format("Trx_GetDeltaPlayedWon failed. PlaySessionId: {0}", PlaySessionId);

        return false;
      }

      // The balance out is taken from the parameters before the update. It is the balance the
      // deltas were computed with.
      Balance = new AccountBalance(InSessionParameters.Balance);

      // Outside TITO mode AddInSession is true, so the in-session balances are added. In TITO mode
      // they are written as computed.
      if (!Trx_UpdatePlayedAndWon(InSessionParameters, _error_msg, !IsTitoMode, Trx))
      {
        ErrorMsg = _error_msg.ToString();

        return false;
      }

      // Success can still carry text left by the update in the StringBuilder. Callers see whatever
      // it collected.
      ErrorMsg = _error_msg.ToString();

      return true;
    } // Trx_UpdatePlayedAndWon_AfterGetDeltas

    //------------------------------------------------------------------------------
    // PURPOSE: The play session the transfer goes into: the open session of the account on the terminal, or a
    //          new open session (PS_TYPE the terminal type, as the handpay session stores its type).
    //          The action on the account's in-session amounts is always the start of (a part of) a session.
    //
    public static Boolean Trx_GetPlaySessionId(Int64 AccountId,
                                               Int32 TerminalId,
                                               TerminalTypes TerminalType,
                                               Boolean TitoInTicket,
                                               StartSessionTransferMode TransferMode,
                                               AccountBalance BalanceToTransfer,
                                               out Int64 PlaySessionId,
                                               out InSessionAction CurrentAction,
                                               SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;
      SqlParameter _param_id;

      PlaySessionId = 0;
      CurrentAction = InSessionAction.StartSession;

      try
      {
        _sb = new StringBuilder();
        // If several open sessions exist for this account and terminal, the highest id, taken by
        // the DESC ordering, is the one used.
        _sb.AppendLine("   SELECT   TOP 1 PS_PLAY_SESSION_ID           ");
        _sb.AppendLine("     FROM   PLAY_SESSIONS                      ");
        _sb.AppendLine("    WHERE   PS_ACCOUNT_ID  = @pAccountId       ");
        _sb.AppendLine("      AND   PS_TERMINAL_ID = @pTerminalId      ");
        _sb.AppendLine("      AND   PS_STATUS      = @pStatusOpened    ");
        _sb.AppendLine(" ORDER BY   PS_PLAY_SESSION_ID DESC            ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = (Int32)PlaySessionStatus.Opened;

          // ExecuteScalar returns null when no row matches, and the test below also treats a
          // DBNull id as no session.
          _obj = _sql_cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          // An existing open session is reused without inserting a row or changing its meters.
          PlaySessionId = Convert.ToInt64(_obj);

          return true;
        }

        _sb = new StringBuilder();
        // The new session starts open, at the server's time, with every balance, count and cash
        // meter at 0. PS_STAND_ALONE and PS_PROMO are 0.
        _sb.AppendLine(" INSERT INTO PLAY_SESSIONS ( PS_ACCOUNT_ID    ");
        _sb.AppendLine("                           , PS_TERMINAL_ID   ");
        _sb.AppendLine("                           , PS_TYPE          ");
        _sb.AppendLine("                           , PS_INITIAL_BALANCE ");
        _sb.AppendLine("                           , PS_FINAL_BALANCE ");
        _sb.AppendLine("                           , PS_PLAYED_COUNT  ");
        _sb.AppendLine("                           , PS_PLAYED_AMOUNT ");
        _sb.AppendLine("                           , PS_WON_COUNT     ");
        _sb.AppendLine("                           , PS_WON_AMOUNT    ");
        _sb.AppendLine("                           , PS_CASH_IN       ");
        _sb.AppendLine("                           , PS_CASH_OUT      ");
        _sb.AppendLine("                           , PS_STATUS        ");
        _sb.AppendLine("                           , PS_STARTED       ");
        _sb.AppendLine("                           , PS_STAND_ALONE   ");
        _sb.AppendLine("                           , PS_PROMO )       ");
        _sb.AppendLine("                    VALUES ( @pAccountId      ");
        _sb.AppendLine("                           , @pTerminalId     ");
        _sb.AppendLine("                           , @pType           ");
        _sb.AppendLine("                           , 0, 0, 0, 0, 0, 0, 0, 0 ");
        _sb.AppendLine("                           , @pStatusOpened   ");
        _sb.AppendLine("                           , GETDATE()        ");
        _sb.AppendLine("                           , 0                ");
        _sb.AppendLine("                           , 0 )              ");
        // SCOPE_IDENTITY takes the identity created by this INSERT in this batch, not one made by
        // a trigger. It comes back through the output parameter.
        _sb.AppendLine(" SET @pPlaySessionId = SCOPE_IDENTITY()       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)TerminalType;
          _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = (Int32)PlaySessionStatus.Opened;
          _param_id = _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt);
          // Making the parameter an output is what lets the new id come back to the caller after
          // ExecuteNonQuery.
          _param_id.Direction = ParameterDirection.Output;

          // The insert must report one row and the id must come back. Otherwise the session is
          // treated as not created and PlaySessionId stays 0.
          if (_sql_cmd.ExecuteNonQuery() != 1 || _param_id.Value == DBNull.Value)
          {
            Log.Error(String.Format("Trx_GetPlaySessionId: play session not inserted. AccountId: {0}, TerminalId: {1}, TransferMode: {2}, TitoInTicket: {3}, Balance: {4}",
                                    AccountId, TerminalId, TransferMode, TitoInTicket, BalanceToTransfer));

            return false;
          }

          // The output parameter is declared BigInt, so its value comes back as Int64 and the cast
          // holds.
          PlaySessionId = (Int64)_param_id.Value;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetPlaySessionId

    //------------------------------------------------------------------------------
    // PURPOSE: The balance transferred to the machine, on its play session: the initial balance of a new
    //          session, a cash in of a running one; a ticket in goes to the ticket in meters.
    //
    public static Boolean Trx_BalanceToPlaySession(Boolean NewSession,
                                                   Int64 PlaySessionId,
                                                   AccountBalance Balance,
                                                   Boolean TitoInTicket,
                                                   Boolean SiteMultisiteMember,
                                                   Boolean GamingHallTransfer,
                                                   SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS ");
        // A ticket in takes precedence over NewSession. A ticket into a new session only fills the
        // ticket meters and leaves the initial balance untouched.
        if (TitoInTicket)
        {
          // ISNULL lets ticket meters that are still NULL on the row start from 0.
          _sb.AppendLine("    SET   PS_RE_TICKET_IN       = ISNULL(PS_RE_TICKET_IN, 0)       + @pRe      ");
          _sb.AppendLine("        , PS_PROMO_RE_TICKET_IN = ISNULL(PS_PROMO_RE_TICKET_IN, 0) + @pPromoRe ");
          _sb.AppendLine("        , PS_PROMO_NR_TICKET_IN = ISNULL(PS_PROMO_NR_TICKET_IN, 0) + @pPromoNr ");
        }
        else if (NewSession)
        {
          // A new session starts with its initial and final balances equal to the whole
          // transferred total.
          _sb.AppendLine("    SET   PS_INITIAL_BALANCE    = @pTotal ");
          _sb.AppendLine("        , PS_FINAL_BALANCE      = @pTotal ");
        }
        else
        {
          // A transfer into a running session is cash in. The total adds to PS_CASH_IN, and only
          // the redeemable part adds to PS_REDEEMABLE_CASH_IN.
          _sb.AppendLine("    SET   PS_CASH_IN            = PS_CASH_IN            + @pTotal ");
          _sb.AppendLine("        , PS_REDEEMABLE_CASH_IN = PS_REDEEMABLE_CASH_IN + @pRe    ");
        }
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // All parameters are added whatever branch built the SQL. Each branch uses only some of
          // them.
          _sql_cmd.Parameters.Add("@pTotal", SqlDbType.Money).Value = Balance.TotalBalance;
          _sql_cmd.Parameters.Add("@pRe", SqlDbType.Money).Value = Balance.Redeemable;
          _sql_cmd.Parameters.Add("@pPromoRe", SqlDbType.Money).Value = Balance.PromoRedeemable;
          _sql_cmd.Parameters.Add("@pPromoNr", SqlDbType.Money).Value = Balance.PromoNotRedeemable;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // One session must match. Otherwise the error below is logged and false is returned.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_BalanceToPlaySession: play session not updated. PlaySessionId: {0}, MultisiteMember: {1}, GamingHall: {2}",
                                PlaySessionId, SiteMultisiteMember, GamingHallTransfer));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_BalanceToPlaySession

    //------------------------------------------------------------------------------
    // PURPOSE: A card session registers the customer's visit of the gaming day when the site registers
    //          visits automatically without reception (Reception.Enabled 0 and
    //          Reception.VisitRegistered.AutomaticWithoutReception 1, as Entrance.CreateVisitAutomatic),
    //          here inside the session's transaction.
    //
    public static Boolean Trx_CreateVisitAutomatic(Int64 AccountId, SqlTransaction Trx)
    {
      Int32 _reception_enabled;
      Int32 _automatic;

      try
      {
        // A setting that is missing or not numeric leaves the value 0. An absent Reception.Enabled
        // therefore counts as reception disabled.
        Int32.TryParse(ReadGeneralParams("Reception", "Enabled", Trx), out _reception_enabled);
        // An absent or non-numeric automatic flag also gives 0, and the test below then skips the
        // visit.
        Int32.TryParse(ReadGeneralParams("Reception", "VisitRegistered.AutomaticWithoutReception", Trx), out _automatic);

        // The visit is registered only for Enabled 0 and automatic 1. Any other pair returns true
        // with nothing written.
        if (_reception_enabled != 0 || _automatic != 1)
        {
          return true;
        }

        using (SqlCommand _sql_cmd = new SqlCommand("SP_Reception_RegisterAutomaticVisit", Trx.Connection, Trx))
        {
          _sql_cmd.CommandType = CommandType.StoredProcedure;
          _sql_cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = AccountId;
          // The gaming day is the opening date from Misc.TodayOpening, formatted as eight digits
          // (year, month, day) and parsed to an integer for the procedure.
          _sql_cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = Int32.Parse(Misc.TodayOpening().ToString("yyyyMMdd"));

          // The procedure's result and row count are not checked. Only an exception turns the call
          // into false.
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_CreateVisitAutomatic

    //------------------------------------------------------------------------------
    // PURPOSE: End of a card session of a vendor, without forcing the logger (T3GS).
    //
    public static Boolean Trx_OnEndCardSession(Int32 TerminalId, TerminalTypes TerminalType, String TerminalName,
                                               WELVOLIA.Common.MultiPromos.EndSessionInput Input, String VendorId,
                                               out WELVOLIA.Common.MultiPromos.EndSessionOutput Output, SqlTransaction Trx)
    {
      // The flag that forces the logger is passed as false. The vendor id is passed through as
      // given.
      return Trx_OnEndCardSession(TerminalId, TerminalType, TerminalName, Input, VendorId, false, out Output, Trx);
    } // Trx_OnEndCardSession

    //------------------------------------------------------------------------------
    // PURPOSE: The won lock of a promotion converted to redeemable adds to its converted amount (ACP_CONVERTED_AMOUNT).
    //
    public static Boolean Trx_UpdateAccountPromotionConverted(Decimal ConvertedAmount, Int64 UniqueId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNT_PROMOTIONS                                                  ");
        // ISNULL lets the first conversion start from 0, after which conversions accumulate. For
        // example, NULL plus 15 gives 15, and a later 5 gives 20.
        _sb.AppendLine("    SET   ACP_CONVERTED_AMOUNT = ISNULL(ACP_CONVERTED_AMOUNT, 0) + @pAmount   ");
        _sb.AppendLine("        , ACP_UPDATED          = GETDATE()                                    ");
        // The promotion is found by its unique id alone, with no account or status filter.
        _sb.AppendLine("  WHERE   ACP_UNIQUE_ID        = @pUniqueId                                   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = ConvertedAmount;
          _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueId;

          // An unknown unique id affects zero rows. The error below is logged and false is
          // returned.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("Trx_UpdateAccountPromotionConverted: promotion not updated. UniqueId: {0}", UniqueId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_UpdateAccountPromotionConverted

  } // MultiPromos
}
