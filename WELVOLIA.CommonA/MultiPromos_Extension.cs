/*
 * Reads an account's playable balance for a terminal and closes play sessions, writing every
 * change through a SQL transaction. ReadPlayableBalance opens its own transaction. The close paths
 * (Trx_PlaySessionClose and Trx_AddBalancesToAccount) and the helpers below them take the caller's
 * transaction and run a fixed sequence of steps: balance update, in-session update, meters, status
 * change, unlink, jackpot and promotion updates, and account movements. Most steps return false on
 * the first failure, and the caller decides what to do with the transaction.
 * Trx_PlaySessionToPending queues a closed session for player tracking. The two jackpot helpers
 * add the played amount to site or per-terminal jackpot totals.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;
using AccountInfo = WELVOLIA.Common.MultiPromos.AccountInfo;
using EndSessionOutput = WELVOLIA.Common.MultiPromos.EndSessionOutput;
using InSessionBalanceIn = WELVOLIA.Common.MultiPromos.InSessionBalanceIn;
using InSessionParameters = WELVOLIA.Common.MultiPromos.InSessionParameters;
using PlaySessionCloseParameters = WELVOLIA.Common.MultiPromos.PlaySessionCloseParameters;
using PromoBalance = WELVOLIA.Common.MultiPromos.PromoBalance;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    #region " Public Functions "

    //------------------------------------------------------------------------------
    // PURPOSE: Provide player's playable balance.
    //
    //  PARAMS:
    //      - INPUT:
    //          - AccountId
    //          - TerminalInfo
    //
    //      - OUTPUT:
    //          - PlayableBalance
    //
    // RETURNS:
    //     - TRUE: Read successfuly
    //     - FALSE: Read fail
    //
    public static Boolean ReadPlayableBalance(Int64 AccountId,
                                                      Terminal.TerminalInfo TerminalInfo,
                                                      out PromoBalance PlayableBalance)
    {
      Int32 TerminalId;
      AccountBalance TmpPlayableBalance;
      Decimal Points;
      AccountInfo _account_info;

      // Starts at -1 so the catch block logs -1 if the failure happens before the terminal id is
      // read.
      TerminalId = -1;
      // Gives the out parameter an empty balance first, so every false return still leaves the
      // caller a defined value.
      PlayableBalance = new PromoBalance();

      try
      {
        if (TerminalInfo == null )
        {
          Log.Error(String.Format("Trx_ReadPlayableBalance(): TerminalInfo is null. AccountId={0}", AccountId));

          return false;
        }

        TerminalId = TerminalInfo.TerminalId;
        // A zero or negative terminal id is rejected before any database work is done.
        if (TerminalId <= 0)
        {
          Log.Error(String.Format("Trx_ReadPlayableBalance(): TerminalId={0}. AccountId={1}", TerminalId, AccountId));

          return false;
        }


        // In WASS or WIN system mode, FilterEvents is OR-ed into the bucket flags passed to the
        // balance update below. Other modes use ReadPlayableBalance alone.
        FlagBucketId _bucket_id = FlagBucketId.ReadPlayableBalance;
        if (WELVOLIA.Common.Misc.SystemMode() == SYSTEM_MODE.WASS || WELVOLIA.Common.Misc.SystemMode() == SYSTEM_MODE.WIN)
        {
          _bucket_id |= FlagBucketId.FilterEvents;
        }

        using (var _db_trx = new DB_TRX())
        {
          // Applies a zero balance and zero points delta. This changes nothing but returns the
          // account's current final balance and points in _account_info, which the next steps
          // read.
          if (!Trx_UpdateAccountBalance(AccountId, string.Empty, AccountBalance.Zero, Decimal.Zero, false, _bucket_id, out _account_info, _db_trx.SqlTransaction))
          {
            return false;
          }

          // The playable balance is derived from the final balance just read and from the
          // terminal's current play session, inside the same transaction.
          if (!Trx_GetPlayableBalance(AccountId, TerminalId, TerminalInfo.CurrentPlaySessionId, 0, _account_info.FinalBalance, out TmpPlayableBalance, _db_trx.SqlTransaction))
          {
            return false;
          }
          // Converts the amounts from the national currency to the terminal's currency. Points are
          // taken unconverted on the next line.
          TmpPlayableBalance = CurrencyExchange.GetExchange(TmpPlayableBalance, WELVOLIA.Common.CurrencyExchange.GetNationalCurrency(), TerminalInfo.CurrencyCode, _db_trx.SqlTransaction);
          Points = _account_info.FinalPoints;

          PlayableBalance = new PromoBalance(TmpPlayableBalance, Points);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception ends up here and the method returns false. The logged TerminalId is -1 if
        // the exception came before it was set.
        Log.Error(String.Format("Trx_ReadPlayableBalance(): AccountId={0}, TerminalId={1}", AccountId, TerminalId));
        Log.Exception(_ex);
      }

      return false;
    } // ReadPlayableBalance

    #endregion " Public Functions "

    #region " Private Functions "
    //------------------------------------------------------------------------------
    // PURPOSE: Close Play Session
    //
    //  PARAMS:
    //      - INPUT: 
    //          - Params
    //          - PlayedAmount
    //          - Trx
    //      - OUTPUT:
    //          - Output
    //
    // RETURNS:
    //      - true: Close session is OK.
    //      - false: Close ssstion failed.
    //
    private static Boolean Trx_PlaySessionClose(PlaySessionCloseParameters Params,
                                                EndSessionOutput Output,
                                                Decimal PlayedAmount,
                                                SqlTransaction Trx)
    {
      // Delegates with no in-session parameters, so the main overload uses Params.Played for the
      // played amount.
      InSessionParameters _in_session        = null;

      return Trx_PlaySessionClose(Params, Output, PlayedAmount, _in_session, Trx);
    }

    /// <summary>
    /// Closes a play session in numbered steps inside Trx. Any failing step writes a reason into
    /// Output and returns false, leaving later steps unrun. Params.BalanceMismatch is overwritten
    /// from the database and then steers the jackpot, promotion and pending-tracking steps.
    /// </summary>
    private static Boolean Trx_PlaySessionClose(PlaySessionCloseParameters Params,
                                               EndSessionOutput Output,
                                               Decimal PlayedAmount,
                                               InSessionParameters InSessionParams,
                                               SqlTransaction Trx)
    {
      AccountBalance _old_balance;
      AccountBalance _new_balance;
      AccountBalance _after_in_session;
      AccountBalance _in_meters;
      AccountBalance _out_meters;
      AccountBalance _played;
      AccountMovementsTable _am;
      Int64 _account_id;
      Boolean _is_tito;
      Boolean _is_mico2;
      Boolean _use_in_session_played;
      Int64 _field_account_id;
      Int64 _virtual_account_id;
      Int32 _terminal_id;
      PlaySessionStatus _new_status;
      PlaySessionStatus _ini_status;
      PlaySessionStatus _end_status;
      Terminal.TerminalInfo _terminal_info;
      TimeSpan _elapsed;

      _is_tito = Params.IsTITO;
      _is_mico2 = Params.IsMico2;

      // A non-zero AccountId forces the non-TITO path even when IsTITO is set. This means the TITO
      // path is taken only for AccountId 0.
      if (Params.AccountId != 0)
      {
        _is_tito = false;
      }

      // Example: TITO without Mico2 gives false in any play mode. Neither flag gives true. Mico2
      // with TITO gives true only when PlayMode is 0.
      _use_in_session_played = (Misc.PlayMode() == 0 && (_is_mico2 || !_is_tito)) || (!_is_mico2 && !_is_tito);

      if (_is_tito)
      {
        // Because TITO here implies AccountId 0, this always resolves to VirtualAccountId.
        _account_id = Params.AccountId != 0 ? Params.AccountId : Params.VirtualAccountId;
        _virtual_account_id = Params.VirtualAccountId;
      }
      else
      {
        _account_id = Params.AccountId;
        // Outside TITO both ids are the account id. The second unlink further down then runs
        // whenever Params.VirtualAccountId differs from it.
        _virtual_account_id = Params.AccountId;
      }

      // These stay zero on the TITO path, so the account movement records zero old and new totals
      // there.
      _old_balance = new AccountBalance();
      _new_balance = new AccountBalance();

      // Get terminal info
      if (!Terminal.Trx_GetTerminalInfo(Params.TerminalId, out _terminal_info, Trx))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "Trx_GetTerminalInfo failed.");

        return false;
      }

      if (!_is_tito)
      {
        // 1. Update balance, before play session closed!!!
        if (!Trx_UpdateAccountBalance(Params.AccountId, Params.BalanceFromGMToAdd, out _new_balance, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_UpdateAccountBalance failed.");

          return false;
        }
        // The old balance is recovered by subtracting the amount just added. Example: a new total
        // of 150 after adding 50 gives 100.
        _old_balance = _new_balance - Params.BalanceFromGMToAdd;

        // Short-circuit evaluation means the promo NR upload runs only when something was added
        // and the Site.SystemMode general parameter reads "1".
        if (Params.BalanceFromGMToAdd.TotalBalance > 0
            && ReadGeneralParams("Site", "SystemMode", Trx).Equals("1")
            && !Trx_TITO_UploadPromoNR_OnEndSession(Params.TerminalId, Params.AccountId, Params.PlaySessionId, 0, Params.BalanceFromGMToAdd.PromoNotRedeemable, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_TITO_UploadPromoNR_OnEndSession failed.");

          return false;
        }

        // Unlike the upload, removal of downloaded promo NR runs on every non-TITO close.
        if (!Trx_TITO_RemoveDownloadedPromoNR_OnEndSession(Params.PlaySessionId, 0, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_TITO_RemoveDownloadedPromoNR_OnEndSession failed.");

          return false;
        }
      }

      // 2. Last activity
      if (!Trx_SetActivity(_account_id, Trx))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "Trx_SetActivity failed.");

        return false;
      }

      if (!_is_tito)
      {
        // 3. Update account in session
        Boolean _auto_accion_in_session;
        _auto_accion_in_session = false;

        // With TITO set but no in-session parameters, a zero balance-in is used. Otherwise the
        // supplied BalanceIn is passed.
        if (Params.IsTITO && InSessionParams == null)
        {
          _auto_accion_in_session = Trx_UpdateAccountInSession(InSessionAction.EndSession, Params.AccountId, 0, Params.BalanceFromGMToAdd,
                                                                InSessionBalanceIn.Zero, out _in_meters, out _out_meters, out _after_in_session, Trx);

        }
        else
        {
          _auto_accion_in_session = Trx_UpdateAccountInSession(InSessionAction.EndSession, Params.AccountId, 0, Params.BalanceFromGMToAdd,
                                                                InSessionParams.BalanceIn, out _in_meters, out _out_meters, out _after_in_session, Trx);
        }

        if (!_auto_accion_in_session)
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_UpdateAccountInSession failed.");

          return false;
        }

        // 4. Unlink promotions
        if (!Trx_UnlinkPromotionsInSession(Params.AccountId, Params.PlaySessionId, 0, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_UnlinkPromotionsInSession failed.");

          return false;
        }

        // For Mico2 sessions, the TITO session meters are added on top of the in and out meters
        // returned by the in-session update.
        if (_is_mico2)
        {
          _in_meters.Redeemable += Params.TitoSessionMeters.RedeemableCashIn;
          _in_meters.PromoRedeemable += Params.TitoSessionMeters.PromoReCashIn;
          _in_meters.PromoNotRedeemable += Params.TitoSessionMeters.PromoNrCashIn;
          _out_meters.Redeemable += Params.TitoSessionMeters.RedeemableCashOut;
          _out_meters.PromoRedeemable += 0;
          _out_meters.PromoNotRedeemable += Params.TitoSessionMeters.PromoNrCashOut;
        }
      }
      else
      {
        // On the TITO path the meters come straight from the TITO session meters. Promo-redeemable
        // cash-out is always 0 here.
        _in_meters = new AccountBalance(Params.TitoSessionMeters.RedeemableCashIn,
                                       Params.TitoSessionMeters.PromoReCashIn,
                                       Params.TitoSessionMeters.PromoNrCashIn);
        _out_meters = new AccountBalance(Params.TitoSessionMeters.RedeemableCashOut, 0, Params.TitoSessionMeters.PromoNrCashOut);

        // Transfer pending balance to redeemable.
        if (Params.BalanceFromGMToAdd.TotalBalance > 0)
        {
          // Any pending game-machine balance is counted as redeemable cash-out. Example: cash-out
          // 200 plus pending 30 gives 230.
          _out_meters = new AccountBalance((Params.TitoSessionMeters.RedeemableCashOut + Params.BalanceFromGMToAdd.Redeemable),
                                           0, Params.TitoSessionMeters.PromoNrCashOut);
        }
      }

      // 5. Mark the play sesstion as closed
      switch (Params.MovementType)
      {
        // The movement type chooses the new status and the terminal id for the movement row. A
        // manual close records terminal 0.
        case MovementType.TransferCreditCancelCurrentOpen:
          _new_status = PlaySessionStatus.Closed;
          _terminal_id = Params.TerminalId;

          break;

        case MovementType.ManualEndSession:
          _new_status = PlaySessionStatus.ManualClosed;
          _terminal_id = 0;

          break;

        // Any other movement type stops the close with a Canceled status before any meters are
        // written.
        default:
          {
            // We should never get here, but for sure
            Output.SetError(EndSessionStatus.Canceled, "Unexpected MovementType: " + Params.MovementType);

            return false;
          }
      }

      // Example: when in-session played is used but its total is 0, Params.Played is kept. A
      // non-zero in-session total replaces it.
      _played = Params.Played;
      if (_use_in_session_played && InSessionParams != null)
      {
        _played = InSessionParams.Played.TotalBalance == 0 ? Params.Played : InSessionParams.Played;
      }

      if (!Trx_PlaySessionSetMeters(Params.PlaySessionId, _in_meters, _played, Params.Won,
                                    _out_meters, Params.HandpaysCancelledCreditsAmount, Trx))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "Trx_PlaySessionSetMeters failed.");

        return false;
      }

      // Tax-out meters are stored only for TITO sessions.
      if (_is_tito)
      {
        // Update tax meters
        if (!Trx_PlaySessionSetTaxMeters(Params.PlaySessionId, Params.TitoSessionMeters.CashOut.TaxOut, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_PlaySessionSetMeters failed.");

          return false;
        }
      }

      if (_new_status == PlaySessionStatus.Closed || _new_status == PlaySessionStatus.ManualClosed)
      { 
        decimal _actual_course_balance;
        decimal _plays_to_jackpot;
        AccountBalance _due_to_bonus;

        // The account's in-session state is reset only when the terminal still points at this play
        // session. The reset outputs are not used.
        if (_terminal_info.CurrentPlaySessionId == Params.PlaySessionId
            && !Trx_ResetAccountInSession(_account_id, 0, out _actual_course_balance, out _plays_to_jackpot, out _due_to_bonus, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_PlaySessionClose: Trx_ResetAccountInSession failed. Account_id: " + Params.AccountId);

          return false;
        }
      }

      // Returns the status before and after the change plus the elapsed time. The elapsed time
      // later becomes the session duration sent to player tracking.
      if (!Trx_PlaySessionChangeStatus(_new_status, Params.PlaySessionId, out _ini_status, out _end_status, out _elapsed, Trx))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "Trx_PlaySessionChangeStatus failed.");

        return false;
      }

      // WMS Theorical Win Historification
      Trx_InsertPlaySessionToTheoWinHistorification(Params.PlaySessionId, Params.AccountId, Trx, 0);

      #region INSERT THE AUTO CASH_OUT SEQUENCE

      Int32 _auto_cash_out;

      // An unparsable or missing parameter leaves 0, which disables the sequence step.
      Int32.TryParse(ReadGeneralParams("AutoPrintVoucher", "CashOut.Generation.Enabled", Trx), out _auto_cash_out);

      if (_auto_cash_out == 1)
      {
        Int64 _up_sequence_value;

        // The next value of the site-printed cash-out voucher sequence is stored on the play
        // session.
        if (!Trx_SequenceGetValue(Trx, SequenceId.CashOutVoucherSitePrinted, out _up_sequence_value))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_SequenceGetValue failed.");

          return false;
        }

        if (!Trx_PlaySessionUpdateSequence(Params.PlaySessionId, _up_sequence_value, Trx))
        {
          return false;
        }
      }

      #endregion INSERT THE AUTO CASH_OUT SEQUENCE

      #region INSERT THE AUTO CASH_OUT CONFIRMATION SEQUENCE
      
      // Reads CashOut.Generation.Enabled again. When it is 1, another value from the same sequence
      // is stored on the session.
      Int32.TryParse(ReadGeneralParams("AutoPrintVoucher", "CashOut.Generation.Enabled", Trx), out _auto_cash_out);

      if (_auto_cash_out == 1)
      {
        Int64 _up_sequence_value;

        if (!Trx_SequenceGetValue(Trx, SequenceId.CashOutVoucherSitePrinted, out _up_sequence_value))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_SequenceGetValue failed.");

          return false;
        }

        if (!Trx_PlaySessionUpdateSequence(Params.PlaySessionId, _up_sequence_value, Trx))
        {
          return false;
        }
      }

      #endregion INSERT THE AUTO CASH_OUT CONFIRMATION SEQUENCE

      // Agrupa Game Session
      if (_ini_status == PlaySessionStatus.Opened || _ini_status == PlaySessionStatus.Abandoned)
      {
        if (_end_status != PlaySessionStatus.Opened)
        {
          if (!Trx_InsertAgroupGamePlaySession(Params.PlaySessionId, Trx))
          {
            Output.SetError(EndSessionStatus.DataBaseFails, "Trx_InsertAgroupGamePlaySession failed.");

            return false;
          }
        }
      }

      // 6. Unlink account and terminal
      if (!Trx_UnlinkAccountTerminal(_virtual_account_id, Params.TerminalId, Params.PlaySessionId, Trx))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "Trx_UnlinkAccountTerminal failed.");

        return false;
      }

      if (_virtual_account_id != Params.VirtualAccountId)
      {
        if (!Trx_UnlinkAccountTerminal(Params.VirtualAccountId, Params.TerminalId, Params.PlaySessionId, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_UnlinkAccountTerminal2 failed.");

          return false;
        }
      }

      if (_is_tito)
      {
        // uppdate ps_account_id
        if (!Trx_UpdatePsAccountId(Params.PlaySessionId, _account_id, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_UpdatePsAccountId failed.");

          return false;
        }
      }

      // The stored procedure returns the mismatch flag for this session. A null or DBNull result
      // leaves the caller's Params.BalanceMismatch unchanged.
      using (SqlCommand _sql_command = new SqlCommand("EXECUTE CheckAndSetPlaySessionBalanceMismatch " +
                                                                                                "@PlaySessionId "
                                                                                                , Trx.Connection, Trx))
      {
        _sql_command.Parameters.Add("@PlaySessionId", SqlDbType.BigInt).Value = Params.PlaySessionId;

        Object _obj = _sql_command.ExecuteScalar();
        if (_obj != null
            && _obj != DBNull.Value)
        {
          Params.BalanceMismatch = (Boolean)_obj;
        }
      }

      // 7. Reset cancellable operation
      if (Params.Played.TotalBalance > 0)
      {
        if (!Trx_ResetCancellableOperation(_account_id, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_ResetCancellableOperation failed.");

          return false;
        }

        // A balance mismatch skips the site jackpot contribution but not the per-terminal jackpot
        // amount.
        if (!Params.BalanceMismatch)
        {
          // 9. Site Jackpot Contribution
          if (!Trx_SiteJackpotContribution(_terminal_info, Params.Played, Trx))
          {
            Output.SetError(EndSessionStatus.DataBaseFails, "Trx_SiteJackpotContribution failed.");

            return false;
          }
        }

        // 9.c Amount played on terminal (Mobile bank)
        if (!Trx_JackpotAmountTerminal(_terminal_info, Params.Played, Trx))
        {
          Output.SetError(EndSessionStatus.DataBaseFails, "Trx_JackpotAmountTerminal failed.");

          return false;
        }

        // 10. Promotions
        if (Params.MovementType == MovementType.TransferCreditCancelCurrentOpen && !Params.BalanceMismatch)
        {
          if (_is_tito)
          {
            if (!Trx_TITO_UpdatePromoNRCost(Params.PlaySessionId, Params.TitoSessionMeters.TicketOutCashable, Params.TitoSessionMeters.RedeemableCashIn, Trx))
            {
              Output.SetError(EndSessionStatus.DataBaseFails, "Trx_TITO_CalculatePromoCost failed.");

              return false;
            }
          }
          else
          {
            if (!Trx_PromoMarkAsExhausted(Params.AccountId, Trx))
            {
              Output.SetError(EndSessionStatus.DataBaseFails, "Trx_PromoMarkAsExhausted failed.");

              return false;
            }
          }
        }
      }

      // 12. Account movement
      _am = new AccountMovementsTable(_terminal_id, Params.TerminalName, Params.PlaySessionId, Params.CashierName);

      _field_account_id = Params.AccountId;
      if (_is_tito)
      {
        _field_account_id = Params.VirtualAccountId;
      }

      // Records old, added and new totals under the virtual account for TITO closes and the real
      // account otherwise.
      if (!_am.Add(0, _field_account_id, Params.MovementType, _old_balance.TotalBalance, 0, Params.BalanceFromGMToAdd.TotalBalance,
                  _new_balance.TotalBalance, Params.CloseSessionComment))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "AccountMovementsTable.Add(" + Params.MovementType + ") failed.");

        return false;
      }

      if (!_am.Save(Trx))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "AccountMovementsTable.Save failed.");

        return false;
      }

      Int32 _external_program_mode;
      Boolean _is_anonymous;

      // If the loyalty mode cannot be read, it is treated as 0 (internal tracking).
      if (!Trx_GetExternalLoyaltyProgramMode(out _external_program_mode, Trx))
      {
        _external_program_mode = 0;
      }

      // Only internal tracking with redeemable play above 0 queues the session. If the anonymity
      // check fails, the account is treated as non-anonymous and queued.
      if (_external_program_mode == 0 && Params.Played.TotalRedeemable > 0) // Till now only for internal playertracking
      {
        if (!IsAccountAnonymousOrVirtual(Params.AccountId, out _is_anonymous, Trx))
        {
          _is_anonymous = false;
        }

        if (!_is_anonymous)
        {
          if (!Trx_PlaySessionToPending(_elapsed, Params, Output, _terminal_info.TerminalType, Trx))
          {
            Output.SetError(EndSessionStatus.DataBaseFails, "Trx_PlaySessionToPending failed.");

            return false;
          }
        }
      }

      // Reset BMHR bit of Status Flags
      if (!Trx_ResetStatusBitmaskHighRoller(Trx, _terminal_info.TerminalId))
      {
        Output.SetError(EndSessionStatus.DataBaseFails, "Trx_ResetStatusBitmaskHighRoller failed.");

        return false;
      }

      // Queues an external notification when there was cash-in. Any exception from it is
      // swallowed, so the close continues.
      if (Params.TitoSessionMeters != null && Params.TitoSessionMeters.TotalCashIn > 0) 
      {
        try
        {
          using (SqlCommand _sql_notify = new SqlCommand(SharedExternalRequests.GetSqlInsertNotificationAsPendingStoredProcedureCall(ExternalRequestServices.TITLE31,
                                                                                                                                     Params.PlaySessionId.ToString(),
                                                                                                                                     true, 0, true, false),
                                                         Trx.Connection, Trx))
          {
            _sql_notify.ExecuteNonQuery();
          }
        }
        catch
        {
        }
      }

      #region IMPLICIT PROMOTION OF GIFT TYPE
      // When closing a Playing Session, the Implicit Promotion of Gift type is delivered automatically.
      if (!Promotion.GeneratePromotionsTypeGift(Params.AccountId, _terminal_info.Name, Trx))
      {
        Log.Warning("The promotion of gift type could not be delivered for Account Id: " + Params.AccountId);
      }
      #endregion IMPLICIT PROMOTION OF GIFT TYPE

      // The status-change event is the last step. If it fails, the whole close returns false even
      // though everything before it succeeded.
      if (!InsertEventPlaySessionStatusChanged(_terminal_info.TerminalId, Params.PlaySessionId, false, Trx))
      {
        return false;
      }

      return true;

    }  // Trx_PlaySessionClose

    //------------------------------------------------------------------------------
    // PURPOSE: Resets the bit BMHR of Status Flags.
    //
    //  PARAMS:
    //      - INPUT:
    //          - SqlTrx, 
    //          - TerminalId
    //
    // RETURNS:
    //      - true
    //      - false
    //
    public static Boolean Trx_ResetStatusBitmaskHighRoller(SqlTransaction SqlTrx, Int32 TerminalId)
    {
      // Clears the bits of the constant mask in the terminal's played/won flags, leaving all other
      // bits as they were.
      StringBuilder _strBuilder;

      try
      {
        _strBuilder = new StringBuilder();
        _strBuilder.AppendLine("     UPDATE TERMINAL_STATUS ");
        // AND with the complement of the mask turns those bits off and keeps every other bit.
        _strBuilder.AppendLine("     SET TS_PLAYED_WON_FLAGS = TS_PLAYED_WON_FLAGS & ~(" + 48 + ") ");
        _strBuilder.AppendLine("     WHERE TS_TERMINAL_ID = @pTerminalId");

        using (SqlCommand _sql_command = new SqlCommand(_strBuilder.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          // ExecuteNonQuery returns the affected row count, so a terminal with no status row gives
          // 0 and still returns true.
          if (_sql_command.ExecuteNonQuery() != -1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Add Played and Won to account (e.g. mobile banks)
    //
    //  PARAMS:
    //      - INPUT: 
    //          - AccountId
    //          - BalanceToAdd
    //          - PlaySessionId
    //          - TerminalId
    //          - Trx
    //
    // RETURNS:
    //      - true: Update account OK.
    //      - false: Update account fails.
    //
    public static Boolean Trx_AddBalancesToAccount(Int64 AccountId,
                                                   Int64 PlaySessionId,
                                                   Int32 TerminalId,
                                                   AccountBalance BalanceToAdd,
                                                   SqlTransaction Trx)
    {
      // Closes a session from the deltas stored for it, crediting the account with the session's
      // own delta. BalanceToAdd is used only for the mismatch check and the final-balance record.
      AccountBalance _final_balance;
      InSessionParameters _in_session_delta;
      StringBuilder _message;
      Boolean _balance_mismatch;

      _message = new StringBuilder();

      // Reads the played, won, balance and balance-in deltas accumulated for the play session.
      if (!Trx_GetDeltaPlayedWon(PlaySessionId, out _in_session_delta, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_GetDeltaPlayedWon failed. AccountId " + AccountId + " PSId" + PlaySessionId);
        return false;
      }

      // _message collects any detail from the played and won update and is appended to the error
      // log.
      if (!Trx_UpdatePlayedAndWon(_in_session_delta, _message, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_UpdatePlayedAndWon failed." + _message);
        return false;
      }

      AccountBalance _delta = new AccountBalance(_in_session_delta.Balance);
      AccountBalance _final_delta = new AccountBalance(_delta);

      // Example: a session delta of 80 against a BalanceToAdd of 100 logs a mismatch, but
      // processing continues with 80.
      _balance_mismatch = _delta.TotalBalance != BalanceToAdd.TotalBalance;
      if (_balance_mismatch)
      {
        Log.Error("Trx_AddBalancesToAccount: mismatch  balance." + _delta + " / " + BalanceToAdd);
      }

      // Stores both the session delta and the caller's amount with the mismatch flag, so the
      // difference is kept on the session.
      if (!Trx_PlaySessionSetFinalBalance(PlaySessionId, _final_delta.TotalBalance, BalanceToAdd.TotalBalance, _balance_mismatch, MovementType.TransferCreditCancelCurrentOpen, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_PlaySessionSetFinalBalance.");
        return false;
      }

      // The account is credited with the session delta, not with BalanceToAdd.
      if (!Trx_UpdateAccountBalance(AccountId, _final_delta, out _final_balance, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_UpdateAccountBalance.");
        return false;
      }

      AccountBalance _in_balance;
      AccountBalance _out_balance;
      AccountBalance _in_meters_delta;

      // The in-balance and out-balance returned here become the session's in and out meters
      // further down.
      if (!Trx_UpdateAccountInSession(InSessionAction.EndSession, AccountId, 0, _final_delta, _in_session_delta.BalanceIn,
                                      out _in_balance, out _out_balance, out _in_meters_delta, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_UpdateAccountInSession.");
        return false;
      }

      if (!Trx_UnlinkPromotionsInSession(AccountId, PlaySessionId, 0, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_UnlinkPromotionsInSession.");
        return false;
      }

      if (!Trx_PlaySessionSetMeters(PlaySessionId, _in_balance, _in_session_delta.Played, _in_session_delta.Won, _out_balance, 0, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_PlaySessionSetMeters failed.");
        return false;
      }

      if (!Trx_UnlinkAccountTerminal(AccountId, TerminalId, PlaySessionId, Trx))
      {
        Log.Error("Trx_AddBalancesToAccount: Trx_UnlinkAccountTerminal failed.");
        return false;
      }

      // 7 - 10
      if (_in_session_delta.Played.TotalBalance > 0)
      {
        // 7. Reset cancellable operation
        if (!Trx_ResetCancellableOperation(AccountId, Trx))
        {
          Log.Error("Trx_AddBalancesToAccount: Trx_ResetCancellableOperation failed.");
          return false;
        }

        Terminal.TerminalInfo _terminal_info;

        // Terminal info is read only here, because it is needed only for the jackpot contribution.
        if (!Terminal.Trx_GetTerminalInfo(TerminalId, out _terminal_info, Trx))
        {
          Log.Error("Trx_AddBalancesToAccount: Trx_GetTerminalInfo failed.");
          return false;
        }

        // 9.a Site Jackpot Contribution
        if (!Trx_SiteJackpotContribution(_terminal_info, _in_session_delta.Played, Trx))
        {
          Log.Error("Trx_AddBalancesToAccount: Trx_SiteJackpotContribution failed.");
          return false;
        }

        // 10. Promotion PromoNotRedeemable Exhausted
        if (!Trx_PromoMarkAsExhausted(AccountId, Trx))
        {
          Log.Error("Trx_AddBalancesToAccount: Trx_PromoMarkAsExhausted failed.");
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Delegates with NegativeValues false, so the session id is stored as is.
    /// </summary>
    public static Boolean Trx_PlaySessionToPending(TimeSpan Play_Session_duration, PlaySessionCloseParameters Params, EndSessionOutput Output, TerminalTypes TerminalType, SqlTransaction Trx)
    {
      return Trx_PlaySessionToPending(Play_Session_duration, Params, Output, TerminalType, false, Trx);
    }

    public static Boolean Trx_PlaySessionToPending(TimeSpan Play_Session_duration, PlaySessionCloseParameters Params, EndSessionOutput Output, TerminalTypes TerminalType, bool NegativeValues, SqlTransaction Trx)
    {
      Decimal _coin_in;
      int _default_mode;

      // Coin-in starts as redeemable played, floored at 0.
      _coin_in = Params.Played.TotalRedeemable;
      _coin_in = Math.Max(0, _coin_in);

      Int32.TryParse(ReadGeneralParams("Buckets", "AssignmentMode.BySpentCredit", Trx), out _default_mode);

      if (_default_mode == 1)
      {
          // When assignment by spent credit is on, coin-in is net of winnings. Example: played
          // 100, won 30 gives 70. Won 120 gives 0.
          _coin_in = Math.Max(0, Params.Played.TotalRedeemable - Params.Won.TotalRedeemable);
      }
      else 
      {
          // Otherwise, with fun plays enabled, fun credit is subtracted. Example: 100 played, 20
          // fun credit gives 80, floored at 0.
          if (ReadGeneralParams("Features", "FunPlays.Enabled", Trx).Equals("1"))
          {
              _coin_in -= Params.FunCredit;
          }
          _coin_in = Math.Max(0, _coin_in);
      }

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("  INSERT INTO PENDING_PLAY_SESSIONS_TO_PLAYER_TRACKING ");
        _sb.AppendLine("  (                                                    ");
        _sb.AppendLine("       PPS_SESSION_ID,                                 ");
        _sb.AppendLine("       PPS_ACCOUNT_ID,                                 ");
        _sb.AppendLine("       PPS_COIN_IN,                                    ");
        _sb.AppendLine("       PPS_TERMINAL_ID,                                ");
        _sb.AppendLine("       PPS_DURATION_TOTAL_MINUTES,                     ");
        _sb.AppendLine("       PPS_PARAMS_NUMPLAYED,                           ");
        _sb.AppendLine("       PPS_PARAMS_BALANCE_MISMATCH,                    ");
        _sb.AppendLine("       PPS_TERMINAL_TYPE,                              ");
        _sb.AppendLine("       PPS_DATETIMECREATED                             ");
        _sb.AppendLine("  ) VALUES (                                           ");
        _sb.AppendLine("       @pps_session_id,                                ");
        _sb.AppendLine("       @pps_account_id,                                ");
        _sb.AppendLine("       @pps_coin_in,                                   ");
        _sb.AppendLine("       @pps_terminal_id,                               ");
        _sb.AppendLine("       @pps_duration_total_minutes,                    ");
        _sb.AppendLine("       @pps_params_numplayed,                          ");
        _sb.AppendLine("       @pps_params_balance_mismatch,                   ");
        _sb.AppendLine("       @pps_terminal_type,                             ");
        _sb.AppendLine("       getdate()                                       ");
        _sb.AppendLine("  )                                                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // With NegativeValues the session id is negated. Example: 12345 is stored as -12345.
          _cmd.Parameters.Add("@pps_session_id", SqlDbType.BigInt).Value = NegativeValues ? Params.PlaySessionId * -1 : Params.PlaySessionId;
          _cmd.Parameters.Add("@pps_account_id", SqlDbType.BigInt).Value = Params.AccountId;
          _cmd.Parameters.Add("@pps_coin_in", SqlDbType.Money).Value = _coin_in;
          _cmd.Parameters.Add("@pps_terminal_id", SqlDbType.Int).Value = Params.TerminalId;
          // The duration is sent in minutes taken from the elapsed time of the status change.
          _cmd.Parameters.Add("@pps_duration_total_minutes", SqlDbType.Int).Value = Play_Session_duration.TotalMinutes;
          _cmd.Parameters.Add("@pps_params_numplayed", SqlDbType.BigInt).Value = Params.NumPlayed;
          _cmd.Parameters.Add("@pps_params_balance_mismatch", SqlDbType.Bit).Value = Params.BalanceMismatch;
          _cmd.Parameters.Add("@pps_terminal_type", SqlDbType.Int).Value = TerminalType;

          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        // A failed insert is logged as a message and the method returns false.
        Log.Message(_ex.Message.ToString());
      }

      return false;
    } // Trx_PlaySessionToPending
     
    #region Private Functions 

    //------------------------------------------------------------------------------
    // PURPOSE : Provide contribution to Site Jackpot (only if terminal is PromoBOX enabled)
    //
    //  PARAMS :
    //      - INPUT : 
    //           - TerminalInfo
    //           - Played
    //           - Trx
    //
    //      - OUTPUT :
    //
    // RETURNS :
    //      - True: Update was succesful.
    //      - False: Unable to provide contribution to SiteJackpot.
    // 
    //   NOTES :
    //
    private static Boolean Trx_SiteJackpotContribution(Terminal.TerminalInfo TerminalInfo,
                                                       AccountBalance Played,
                                                       SqlTransaction Trx)
    {
      decimal _promobox_notify_coin_played_amount;

      try
      {
        // Terminals without the site-jackpot flag succeed without any update.
        if (!TerminalInfo.PvSiteJackpot)
        {
          return true;
        }

        // If the threshold parses to a positive value and either played total reaches it, the
        // contribution is skipped with a warning but still reported as success. Example: threshold
        // 10000, played 12000. An unparsable threshold or one of 0 or less means no cap.
        if (decimal.TryParse(ReadGeneralParams("SiteJackpot", "ToJackpotMaxPlayedOnSession", Trx)
                            , out _promobox_notify_coin_played_amount))
        {
          if (_promobox_notify_coin_played_amount > 0)
          {
            if (Played.TotalBalance >= _promobox_notify_coin_played_amount
                || Played.TotalRedeemable >= _promobox_notify_coin_played_amount)
            {
              StringBuilder _sb;

              _sb = new StringBuilder();
              _sb.AppendLine("Trx_SiteJackpotContribution *** Played exceeded *** "
                             + string.Format("PlaySessionId: {0} ", TerminalInfo.CurrentPlaySessionId));
              _sb.AppendLine(String.Format("Played TotalBalance:{0}, TotalRedeemable:{1}",
                             Played.TotalBalance, Played.TotalRedeemable));

              Log.Message("WARNING: " + _sb);

              return true;
            }
          }
        }

        StringBuilder _sb2;

        _sb2 = new StringBuilder();
        _sb2.AppendLine("  UPDATE SITE_JACKPOT_PARAMETERS");
        // Every enabled jackpot row grows by redeemable played or by total played, depending on
        // its own SJP_ONLY_REDEEMABLE setting.
        _sb2.AppendLine("     SET SJP_PLAYED  = SJP_PLAYED + CASE WHEN (SJP_ONLY_REDEEMABLE = 1) THEN @pTotalRedeemablePlayed ELSE @pTotalPlayed END");
        _sb2.AppendLine("   WHERE SJP_ENABLED = 1");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb2.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTotalRedeemablePlayed", SqlDbType.Money).Value = Played.TotalRedeemable;
          _sql_cmd.Parameters.Add("@pTotalPlayed", SqlDbType.Money).Value = Played.TotalBalance;
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch
      {
      }

      return false;
    } // Trx_SiteJackpotContribution

    //------------------------------------------------------------------------------
    // PURPOSE : Amount played on terminal (Mobile bank)
    //
    //  PARAMS :
    //      - INPUT :
    //           - TerminalInfo
    //           - Played
    //           - Trx
    //
    //      - OUTPUT :
    //
    // RETURNS :
    //       - True: Update was succesful.
    //       - False: Unable to update amount by terminal.
    // 
    //   NOTES :
    //
    private static Boolean Trx_JackpotAmountTerminal(Terminal.TerminalInfo TerminalInfo,
                                                     AccountBalance Played,
                                                     SqlTransaction Trx)
    {
      int _is_jackpot_enabled;
      int _contribution_mode;

      try
      {
        // An unparsable Enabled value parses to 0, which counts as disabled and returns true.
        int.TryParse(ReadGeneralParams("Jackpots", "Enabled", Trx), out _is_jackpot_enabled);

        if (_is_jackpot_enabled != 1)
        {
          return true;
        }

        // A missing or unparsable mode defaults to 1. Only mode 0 adds per-terminal amounts, so
        // other modes return true with no update.
        if (!int.TryParse(ReadGeneralParams("Jackpots", "ContributionMode", Trx), out _contribution_mode))
        {
          _contribution_mode = 1;
        }

        if (_contribution_mode != 0)
        {
          return true;
        }

        StringBuilder _sb;

        _sb = new StringBuilder();
        // Updates the terminal's row if one exists, otherwise inserts it, adding the redeemable
        // played amount.
        _sb.AppendLine(" IF EXISTS (SELECT   1                               ");
        _sb.AppendLine("              FROM   JACKPOTS_AMOUNT_TERMINALS       ");
        _sb.AppendLine("             WHERE   JAT_TERMINAL_ID = @pTerminalId) ");
        _sb.AppendLine(" BEGIN                                               ");
        _sb.AppendLine("   UPDATE   JACKPOTS_AMOUNT_TERMINALS                ");
        _sb.AppendLine("      SET   JAT_AMOUNT = JAT_AMOUNT + @pAmount       ");
        _sb.AppendLine("    WHERE   JAT_TERMINAL_ID = @pTerminalId           ");
        _sb.AppendLine(" END                                                 ");
        _sb.AppendLine(" ELSE                                                ");
        _sb.AppendLine(" BEGIN                                               ");
        _sb.AppendLine("   INSERT INTO   JACKPOTS_AMOUNT_TERMINALS           ");
        _sb.AppendLine("               ( JAT_TERMINAL_ID                     ");
        _sb.AppendLine("               , JAT_AMOUNT)                         ");
        _sb.AppendLine("        VALUES ( @pTerminalId                        ");
        _sb.AppendLine("               , @pAmount)                           ");
        _sb.AppendLine(" END                                                 ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalInfo.TerminalId;
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Played.TotalRedeemable;

          // Success needs exactly one affected row from the update or insert. Zero or several rows
          // give false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch
      {
      }

      return false;
    } // Trx_JackpotAmountTerminal


    #endregion Private Functions

    #endregion " Private Functions "
  }
}
