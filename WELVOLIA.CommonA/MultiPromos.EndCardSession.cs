/*
 * Ends a play session for a terminal and settles its balance, all inside the caller's
 * SqlTransaction. Trx_OnEndCardSession first validates the request. It then works out played and
 * won deltas by a path chosen from the terminal type, the TITO and Mico2 flags and general params,
 * and compares the balance the machine reported with the balance computed from those deltas. A
 * savepoint taken before the money updates lets a large mismatch undo them; otherwise the final
 * balance is stored, the session is closed and reserved credit may be released. The remaining
 * helpers store found and remaining amounts, classify accounts by holder level and read a playable
 * balance by external terminal name.
 */
namespace WELVOLIA.CommonA
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using WELVOLIA.Common;
    using Bralavia.Database;
    using Bralavia.Enums;
    using Bralavia.Logger;

    public static partial class MultiPromos
    {
        /// <summary>
        /// Returns true when the session was closed, and also when a large mismatch on a non-TITO
        /// session was recorded and the session left open with Output set to BalanceMismatch; the
        /// other exits return false. All database work runs on Trx, and nothing here commits it or
        /// rolls it back as a whole, so the caller decides the outcome.
        /// </summary>
        public static Boolean Trx_OnEndCardSession(Int32 TerminalId, TerminalTypes TerminalType, String TerminalName, WELVOLIA.Common.MultiPromos.EndSessionInput Input, String VendorId, Boolean ForceGetLogger, out WELVOLIA.Common.MultiPromos.EndSessionOutput Output, SqlTransaction Trx)
        {
            WELVOLIA.Common.MultiPromos.AccountBalance _balance_to_account;
            WELVOLIA.Common.MultiPromos.AccountBalance _to_sec_balance;
            Boolean _balance_mismatch;
            Boolean _balance_mismatch_fix;
            WELVOLIA.Common.MultiPromos.PlaySessionCloseParameters _close_params;
            Decimal _balance;
            WELVOLIA.Common.MultiPromos.InSessionParameters _inSession_params;
            WELVOLIA.Common.MultiPromos.InSessionParameters _inSessionOut = null;

            // Output starts as NoChange with an empty message, so a return false below that sets
            // no error of its own still reports NoChange.
            Output = new WELVOLIA.Common.MultiPromos.EndSessionOutput();
            Output.SetError(EndSessionStatus.NoChange, "");

            Boolean _is_tito_mode;
            Boolean _is_tito_session;
            Boolean _IsMico2Session;
            Boolean _has_delta_played_won;
            Int32 _close_sessions_to_zero;
            // Stays Zero for TITO sessions, because only the non-TITO path below takes the
            // snapshot of the balance before the played/won updates.
            WELVOLIA.Common.MultiPromos.AccountBalance _initial_balance = WELVOLIA.Common.MultiPromos.AccountBalance.Zero;

            _is_tito_session = Input.IsTITO;

            _IsMico2Session = Input.IsMico2;

            // TITO mode holds when play mode is on and either the system is Mico2 or the session
            // is not TITO, or, whatever the play mode, when the system is not Mico2 and the
            // session is not TITO. Example: play mode off, not Mico2, TITO session gives false. It
            // uses the input TITO flag before the adjustments below, so they do not change it.
            _is_tito_mode = Misc.PlayMode() == PlayModeState.MODE_ON && (WELVOLIA.Common.TITO.Utils.IsMico2() || !_is_tito_session)
                            || !WELVOLIA.Common.TITO.Utils.IsMico2() && !_is_tito_session;

            // Set only on the non-TITO path when a delta played or won is positive; it forces the
            // fix-up update later even when the balances match.
            _has_delta_played_won = false;

            WELVOLIA.Common.MultiPromos.InSessionParameters _inSession = null;

            // A Mico2 session with an account is handled as non-TITO unless the Site SystemMode
            // general param is exactly "1".
            if (_IsMico2Session && Input.AccountId != 0)
            {
                String _systemMode;
                _systemMode = ReadGeneralParams("Site", "SystemMode", Trx);

                if (!_systemMode.Equals("1"))
                {
                    _is_tito_session = false;
                }
            }

            // If BeforeBalance > 0 then we'll treat the session as a cashable session
            if (Input.BalanceToAccount.TotalBalance > 0)
            {
                _is_tito_session = false;
            }

            try
            {
                // A session id of 0 fails this check, while a transaction id of 0 passes it.
                if (Input.PlaySessionId <= 0
                    || Input.TransactionId < 0)  // When terminal throws a VCP_DELETE_SESSION Transaction Id is Zero
                {
                    Output.SetError(EndSessionStatus.RequestError, "Unexpected PlaySessionId/TransactionId: " + Input.PlaySessionId + ", " + Input.TransactionId);

                    return false;
                }

                // Removes the jackpot from the cancelled-credits meter only when it fits. Example:
                // 150 cancelled with a jackpot of 100 leaves 50, while 80 cancelled with a jackpot
                // of 100 stays 80, so the meter never goes negative here.
                if (Input.Meters.HandpaysCancelledCreditsAmount >= Input.Meters.JackpotAmount)
                {
                    Input.Meters.HandpaysCancelledCreditsAmount -= Input.Meters.JackpotAmount;
                }

                // TITO sessions keep a negative reported balance as it is; other sessions clamp it
                // to zero, e.g. -5 becomes 0, and the warning below records the change.
                if (_is_tito_session)
                {
                    _balance = Input.BalanceFromGM;
                }
                else
                {
                    _balance = Math.Max(0, Input.BalanceFromGM);
                }

                if (_balance != Input.BalanceFromGM)
                {
                    Output.Warning("BalanceFromGM changed from " + Input.BalanceFromGM + ", to " + _balance);
                }

                // SITE warns when meters are missing and then joins the WIN/T3GS path; any other
                // terminal type is rejected before any update is made.
                switch (TerminalType)
                {
                    case TerminalTypes.SITE:

                        // The warning is skipped for cancellations and for requests flagged TITO,
                        // and it never stops processing.
                        if ((Input.TransactionId == 0 || !Input.HasMeters)
                            && Input.MovementType != MovementType.Cancellation
                            && !Input.IsTITO)
                        {
                            Output.Warning("Session Meters not received. PlaySessionId: " + Input.PlaySessionId +
                                            " TransactionId: " + Input.TransactionId + ", HasCounters: " + Input.HasMeters);
                        }

                        goto case TerminalTypes.WIN;

                    default:
                        Output.SetError(EndSessionStatus.RequestError, "Unexpected TerminalType: " + TerminalType.ToString());

                        return false;

                    case TerminalTypes.WIN:
                    case TerminalTypes.T3GS:

                        // Close and cancellation both unlink fun plays, but only a close stores
                        // the played/won meters on the session. A failure there returns before the
                        // savepoint exists.
                        if (Input.MovementType == MovementType.CloseSession
                            || Input.MovementType == MovementType.Cancellation)
                        {
                            WELVOLIA.Common.FunPlays.PlaysActions.FunPlaysUnlink(Input, TerminalId, TerminalName, Trx);
                        }

                        if (Input.MovementType == MovementType.CloseSession)
                        {
                            WELVOLIA.Common.MultiPromos.PlayedWonMeters _played_won_calculated;

                            if (!Trx_UpdatePlaySessionPlayedWon(TerminalType, Input.PlaySessionId, Input.Meters, out _played_won_calculated, Trx))
                            {
                                Output.SetError(EndSessionStatus.NoChange, "Trx_UpdatePlaySessionPlayedWon failed.");

                                return false;
                            }
                        }

                        // Savepoint marking the start of the played/won money updates. Work done
                        // above it, the fun play unlink and the session meters, survives the
                        // rollback to this name that a large balance mismatch triggers later.
                        Trx.Save("CalculatePlayedAndWon");//Save point for calculations on coins

                        // TITO sessions derive their deltas from the input without using the
                        // transaction. Other sessions read them from the database, with a separate
                        // routine for T3GS, and a failed read returns before any further update.
                        if (_is_tito_session)
                        {
                            _inSession_params = TITO_GetDeltaPlayedWon(Input);
                            _inSession_params.TerminalId = TerminalId;
                        }
                        else
                        {
                            if (TerminalType == TerminalTypes.T3GS)
                            {
                                if (!Trx_GetDeltaPlayedWon3GS(Input.PlaySessionId, out _inSession_params, Trx))
                                {
                                    Output.SetError(EndSessionStatus.NoChange, "Trx_GetDeltaPlayedWon failed.");

                                    return false;
                                }
                            }
                            else
                            {
                                if (!Trx_GetDeltaPlayedWon(Input.PlaySessionId, out _inSession_params, Trx))
                                {
                                    Output.SetError(EndSessionStatus.NoChange, "Trx_GetDeltaPlayedWon failed.");

                                    return false;
                                }
                            }


                            Int32 _update_mode;

                            // For Mico2 sessions the original balance parts are saved first so
                            // that the TITO-mode branch below can rebuild the balance from them.
                            if (_IsMico2Session)
                            {
                                _inSession_params.IsMico2 = true;

                                Decimal redeemable;
                                Decimal promoRedeemable;
                                Decimal promoNotRedeemable;

                                redeemable = _inSession_params.Balance.Redeemable;
                                promoRedeemable = _inSession_params.Balance.PromoRedeemable;
                                promoNotRedeemable = _inSession_params.Balance.PromoNotRedeemable;

                                // Each part adds its own cash-in and the amount found in the
                                // machine. Example: redeemable 20 with 30 cashed in and 5 found
                                // becomes 55.
                                _inSession_params.Balance.Redeemable += Input.TitoSessionMeters.RedeemableCashIn + Input.FoundInEgm.Redeemable;
                                _inSession_params.Balance.PromoRedeemable += Input.TitoSessionMeters.PromoReCashIn + Input.FoundInEgm.PromoRedeemable;
                                _inSession_params.Balance.PromoNotRedeemable += Input.TitoSessionMeters.PromoNrCashIn + Input.FoundInEgm.PromoNotRedeemable;

                                _inSession_params.BalanceToAccount = Input.BalanceToAccount;

                                // Outside TITO mode the cash-in stays in the balance and the
                                // found-in-session delta for the play session record is attached.
                                if (!_is_tito_mode)
                                {
                                    // Session.BRALAVIA-94890... BRALAVIA-99074.Fix defaults to 1 when
                                    // missing or not numeric. Only an explicit 0 replaces the
                                    // database deltas with the raw input meters.
                                    int bralavia_99074_fix;
                                    if (!Int32.TryParse(ReadGeneralParams("Session", "BRALAVIA-99074.Fix", Trx), out bralavia_99074_fix))
                                    {
                                        bralavia_99074_fix = 1;
                                    }

                                    if (bralavia_99074_fix == 0)
                                    {
                                        _inSession_params.DeltaPlayed = Input.Meters.PlayedAmount;
                                        _inSession_params.DeltaWon = Input.Meters.WonAmount;
                                    }

                                    //Table PLAY_SESSIONS data
                                    _inSession_params.DeltaBalanceFoundInSession = new WELVOLIA.Common.MultiPromos.AccountBalance(Input.DeltaBalanceFoundInSession);
                                }
                                else //In TITO mode. 
                                {
                                    // Keep original balance simulation "pure"
                                    _inSession_params.Balance.Redeemable = redeemable + Input.FoundInEgm.Redeemable;
                                    // In TITO mode the balance is rebuilt from the saved parts
                                    // plus only the amounts found in the machine, dropping the
                                    // cash-in added above. Example: redeemable 20 with 30 cashed
                                    // in and 5 found ends at 25, not 55.
                                    _inSession_params.Balance.PromoRedeemable = promoRedeemable + Input.FoundInEgm.PromoRedeemable;
                                    _inSession_params.Balance.PromoNotRedeemable = promoNotRedeemable + Input.FoundInEgm.PromoNotRedeemable;
                                }
                            }

                            // With MICO3 enabled, the test below holds whenever the promo
                            // non-redeemable cash-in or the non-redeemable amount found in the
                            // machine is positive, since X > X - y reduces to y > 0. The update
                            // then attaches the newest promotion (highest unique id) whose ticket
                            // was last acted on at this terminal to the session's account and play
                            // session, marked active at level 1.
                            if (ReadGeneralParams("MICO3", "Enabled", Trx).Equals("1"))
                            {
                                //Just for Mico2
                                //Here we have, as example, a Session in Mico3, withOUT promo NR, and then, a Session in Mico2. 
                                //We belive that the promotion was used in the Mico3 egm, and because of that was updated. 
                                if (_inSession_params.Balance.PromoNotRedeemable > (_inSession_params.Balance.PromoNotRedeemable - Input.TitoSessionMeters.PromoNrCashIn)
                                    || _inSession_params.Balance.PromoNotRedeemable > (_inSession_params.Balance.PromoNotRedeemable - Input.FoundInEgm.PromoNotRedeemable))
                                {
                                    // Any exception from the promotion update is caught and
                                    // ignored, so the end-session flow goes on without it.
                                    try
                                    {
                                        StringBuilder _sb;
                                        _sb = new StringBuilder();
                                        _sb.AppendLine("WITH CTE AS");
                                        _sb.AppendLine("(");
                                        _sb.AppendLine("    SELECT TOP 1 *");
                                        _sb.AppendLine("      FROM ACCOUNT_PROMOTIONS");
                                        _sb.AppendLine("INNER JOIN TICKETS");
                                        _sb.AppendLine("        ON ACP_UNIQUE_ID = TI_ACCOUNT_PROMOTION");
                                        _sb.AppendLine("     WHERE TI_LAST_ACTION_TERMINAL_ID = @pTerminalID");
                                        _sb.AppendLine("  ORDER BY ACP_UNIQUE_ID DESC");
                                        _sb.AppendLine(")");
                                        _sb.AppendLine("UPDATE PROMO");
                                        _sb.AppendLine("SET ACP_ACCOUNT_ID = @pAccountID, ACP_ACCOUNT_LEVEL = 1, ACP_STATUS = @pStatusPromo, ACP_PLAY_SESSION_ID = @pSessionID");
                                        _sb.AppendLine("FROM CTE PROMO");

                                        // The account and play session ids come from the deltas
                                        // read above, not from Input.
                                        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                                        {
                                            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
                                            _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = _inSession_params.AccountId;
                                            _sql_cmd.Parameters.Add("@pStatusPromo", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
                                            _sql_cmd.Parameters.Add("@pSessionID", SqlDbType.BigInt).Value = _inSession_params.PlaySessionId;

                                            _sql_cmd.ExecuteNonQuery();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            // Update Play Session Played & Won & Jackpot
                            _initial_balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_inSession_params.Balance);
                            // The snapshot just above is the balance before any played/won update,
                            // used later by the cashless mismatch analysis. From here
                            // _inSessionOut is the same object as _inSession_params, so an update
                            // made through one shows in both, unless the TITO-mode Mico2 case
                            // below replaces it with a fresh database read.
                            _inSessionOut = _inSession_params;
                            if (_is_tito_mode && WELVOLIA.Common.TITO.Utils.IsMico2())
                            {
                                //In this case, we need to update the 2_sec, WON, PLAYED... 
                                if (!Trx_GetDeltaPlayedWon(_inSession_params.PlaySessionId, out _inSessionOut, Trx))
                                {
                                    return false;
                                }
                            }

                            // Update mode defaults to 1 when missing or not numeric. Mode 1 always
                            // uses Trx_UpdatePlayedAndWon, and mode 0 uses it only in TITO mode or
                            // when SystemMode is "1". Any other case, e.g. mode 0 outside those or
                            // mode 2, recalculates through Trx_UpdatePlayedAndWon_AfterGetDeltas,
                            // whose result replaces both _inSession_params and _inSessionOut.
                            if (!int.TryParse(ReadGeneralParams("Credits", "UpdatePlayedAndWon.Mode", Trx), out _update_mode))
                            {
                                _update_mode = 1;
                            }
                            if (((_is_tito_mode || ReadGeneralParams("Site", "SystemMode", Trx).Equals("1")) && _update_mode == 0)
                                || _update_mode == 1)
                            {
                                if (!Trx_UpdatePlayedAndWon(_inSessionOut, Output.ErrorMsg, Trx))
                                {
                                    Output.SetError(EndSessionStatus.NoChange, "Trx_UpdatePlayedAndWon failed.");

                                    return false;
                                }
                            }
                            else
                            {
                                String _error_msgA;

                                if (!Trx_UpdatePlayedAndWon_AfterGetDeltas(Input.PlaySessionId,
                                                                           false,
                                                                           _is_tito_mode,
                                                                           out _inSession_params.Balance,
                                                                           out _inSession_params,
                                                                           out _error_msgA,
                                                                           Trx))
                                {
                                    Log.Error(string.Format("Process: Error on Trx_UpdatePlayedAndWon_AfterGetDeltas: PlaySessionId: {0}. {1}", _inSessionOut.PlaySessionId, _error_msgA));

                                    return false;
                                }
                                _inSessionOut = _inSession_params;
                            }

                            // TITO mode takes played and won from the params the update worked on.
                            // Mico2 sessions outside TITO mode rebuild them from the machine
                            // meters and compare the totals with the computed ones. A difference
                            // is only logged, and only when SystemMode is not "1", so the meter
                            // values are kept either way.
                            if (_is_tito_mode)
                            {
                                _inSession_params.Played = _inSessionOut.Played;
                                _inSession_params.Won = _inSessionOut.Won;
                            }
                            else if (_IsMico2Session)
                            {
                                Decimal _coins_in = _inSession_params.Played.TotalBalance;
                                Decimal _coins_out = _inSession_params.Won.TotalBalance;
                                _inSession_params.Played = new WELVOLIA.Common.MultiPromos.AccountBalance(Input.Meters.PlayedReedemable + Input.Meters.PlayedNonRestrictedAmount, 0, Input.Meters.PlayedRestrictedAmount);
                                _inSession_params.Won = new WELVOLIA.Common.MultiPromos.AccountBalance(Input.Meters.WonAmount, 0, 0);

                                // Restore previous behavior; we really do need to calculate on coin meters... FIX MICO-802
                                if (_inSession_params.Played.TotalBalance != _coins_in ||
                                    _inSession_params.Won.TotalBalance != _coins_out)
                                {
                                    if (!ReadGeneralParams("Site", "SystemMode", Trx).Equals("1"))
                                    {
                                        Log.Warning(String.Format("*** MISSMATCH Trx_UpdatePlayedAndWon PlaySession: {0}, PlayedCalculate: {1}, WonCalculate: {2}, InputPlayed: {3}, InputWon: {4}",
                                                                   Input.PlaySessionId, _coins_in.ToString(), _coins_out.ToString(), _inSession_params.Played.TotalBalance, _inSession_params.Won.TotalBalance));
                                    }
                                }
                            }

                            // Only strictly positive deltas count; zero or negative deltas leave
                            // the fix-up update skipped when the balances match.
                            if (_inSession_params.DeltaPlayed > 0
                                     || _inSession_params.DeltaWon > 0)
                            {
                                _has_delta_played_won = true;
                            }
                        }

                        // End of MONEY movements

                        // Calculate the new balance with tito tickets
                        _inSession = _inSession_params;

                        // The computed balance becomes the balance to account. A separate instance
                        // holds the final balance, which later steps may change and finally write
                        // to the session, so changes to one do not alter the other.
                        _balance_to_account = new WELVOLIA.Common.MultiPromos.AccountBalance(_inSession_params.Balance);
                        _to_sec_balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_balance_to_account);

                        // The second dispatch decides which reported balance is compared: WIN
                        // replaces it with the computed total, T3GS may override it on
                        // cancellation, and all three then share the SITE steps.
                        switch (TerminalType)
                        {
                            case TerminalTypes.WIN:
                                // For WIN the reported balance is replaced by the computed total,
                                // so a non-TITO WIN session shows no total mismatch before the
                                // fix-ups below.
                                _balance = _balance_to_account.TotalBalance;
                                goto case TerminalTypes.SITE;

                            case TerminalTypes.T3GS:

                                //Only TECH
                                if (Input.MovementType == MovementType.Cancellation)
                                {
                                    // For 3GS cash balance always match and we must take the values read from the SMIB.
                                    if (!Input.FinalBalanceSelectedByUserAfterMismatch)
                                    {
                                        _balance = _balance_to_account.TotalBalance;
                                    }


                                    //If CloseSessionToZero is 1, we set to force Balance to Zero on MISMATCH
                                    int.TryParse(ReadGeneralParams("WS2S", "CloseSessionToZero", Trx), out _close_sessions_to_zero);

                                    // A failed parse sets the value to 0, so a missing or
                                    // non-numeric CloseSessionToZero keeps the balance; any
                                    // non-zero value forces the reported balance to 0 for the
                                    // cancellation.
                                    if (_close_sessions_to_zero == 0)
                                    {
                                        goto case TerminalTypes.SITE;
                                    }

                                    //Check only TECH
                                    _balance = 0;
                                    //TECH

                                }
                                goto case TerminalTypes.SITE;

                            default:
                                Output.SetError(EndSessionStatus.RequestError, "Unexpected TerminalType: " + TerminalType.ToString());

                                return false;

                            case TerminalTypes.SITE:

                                // For TITO sessions the check is a meter identity. Example: found
                                // 10 + cash-in 50 + won 20 - played 30 - cash-out 40 - remaining
                                // 10 = 0, so there is no mismatch; any non-zero result is a
                                // mismatch.
                                if (_is_tito_session)// No player tracking for TITO tickets
                                {
                                    _balance_mismatch = Input.FoundInEgm.TotalBalance + Input.TitoSessionMeters.TotalCashIn
                                                        + Input.Meters.WonAmount - Input.Meters.PlayedAmount - Input.TitoSessionMeters.TotalCashOut - Input.RemainingInEgm.TotalBalance != 0;
                                }
                                else
                                {
                                    // Non-TITO sessions compare the computed total with the
                                    // reported one. The cashless analysis below runs only when
                                    // they differ, the Session check flag is on (default true),
                                    // the site is cashless and the reported balance equals the
                                    // initial balance plus machine won minus played, e.g. 100 + 10
                                    // - 30 = 80 reported.
                                    _balance_mismatch = _balance_to_account.TotalBalance != _balance;

                                    //cashless mode. Check if an exact balance mismatch.
                                    if (_balance_mismatch && GeneralParam.GetBoolean("Session", "BRALAVIA-94890.Check", true)
                                        && Misc.IsCashlessMode()
                                        && _balance == _initial_balance.TotalBalance + Input.Meters.WonAmount - Input.Meters.PlayedAmount)
                                    {
                                        //temp balance calculated with point of view using played and won only
                                        WELVOLIA.Common.MultiPromos.AccountBalance _balance_calc = WELVOLIA.Common.MultiPromos.AccountBalance.Zero;
                                        // Recomputes the balance from the center deltas:
                                        // redeemable and promo redeemable merge into the
                                        // redeemable part, and non-redeemable is kept apart.
                                        // Example: initial 100 redeemable and 0 promo, with won 10
                                        // and played 30, gives 80 redeemable.
                                        _balance_calc.Redeemable = _initial_balance.Redeemable + _initial_balance.PromoRedeemable + _inSession_params.DeltaWonRe - _inSession_params.DeltaPlayedRe;
                                        _balance_calc.PromoNotRedeemable = _initial_balance.PromoNotRedeemable + _inSession_params.DeltaWonNr - _inSession_params.DeltaPlayedNr;

                                        // MATCH means the center recomputation agrees with the
                                        // reported balance; the label only goes into the log text.
                                        String _result = (_balance_calc.TotalBalance == _balance) ? "MATCH" : "MISMATCH";

                                        Decimal _ebox_played;
                                        Decimal _ebox_won;
                                        StringBuilder _sb_ebox_h14 = new StringBuilder();
                                        _sb_ebox_h14.AppendLine("--------------------------------------------------");
                                        _sb_ebox_h14.AppendLine("------------ MISMATCH (OnEndSession) -------------");
                                        _sb_ebox_h14.AppendLine("--------------------------------------------------");
                                        _sb_ebox_h14.AppendLine(String.Format("PLaySessionId: {0}", Input.PlaySessionId));
                                        _sb_ebox_h14.AppendLine(String.Format("    AccountId: {0}", Input.AccountId));
                                        _sb_ebox_h14.AppendLine(String.Format("   TerminalId: {0}", TerminalId));
                                        _sb_ebox_h14.AppendLine("--------------------------------------------------");
                                        _sb_ebox_h14.AppendLine("---   EBOX:    [BET - WON] =     " + (Input.Meters.PlayedAmount - Input.Meters.WonAmount).ToString("0.00") + " (" + Input.Meters.PlayedAmount.ToString("0.00") + " - " + Input.Meters.WonAmount.ToString("0.00") + ") ");
                                        _sb_ebox_h14.AppendLine("---   EBOX:    [IN  - OUT] =     " + (_initial_balance.TotalBalance - _balance).ToString("0.00") + " (" + _initial_balance.TotalBalance.ToString("0.00") + " - " + _balance.ToString("0.00") + ") ");
                                        _sb_ebox_h14.AppendLine("---");
                                        // Center played and won are the sums of the redeemable and
                                        // non-redeemable deltas. They are logged beside the
                                        // machine meters so the two sides can be compared.
                                        _ebox_played = (_inSession_params.DeltaPlayedRe + _inSession_params.DeltaPlayedNr);
                                        _ebox_won = (_inSession_params.DeltaWonRe + _inSession_params.DeltaWonNr);
                                        _sb_ebox_h14.AppendLine("--- CENTER:    [BET - WON] =     " + (_ebox_played - _ebox_won).ToString("0.00") + " (" + _ebox_played.ToString("0.00") + " - " + _ebox_won.ToString("0.00") + ") ");
                                        _sb_ebox_h14.AppendLine("--- CENTER:    [IN  - OUT] =     " + (_initial_balance.TotalBalance - _balance_to_account.TotalBalance).ToString("0.00") + " (" + _initial_balance.TotalBalance.ToString("0.00") + " - " + _balance_to_account.TotalBalance.ToString("0.00") + ") ");
                                        _sb_ebox_h14.AppendLine("---");
                                        _sb_ebox_h14.AppendLine(String.Format("--- CENTER: FinalBalanceRecalculate / FromGM = {0} / {1} --> {2}", _balance_calc.TotalBalance, _balance, _result));
                                        _sb_ebox_h14.AppendLine("---");
                                        _sb_ebox_h14.AppendLine(String.Format("--- CENTER: PART RE: [Ini/Played/Won/Final] {0}/{1}/{2}/{3}", _initial_balance.TotalRedeemable, _inSession_params.DeltaPlayedRe, _inSession_params.DeltaWonRe, _balance_to_account.TotalRedeemable));
                                        _sb_ebox_h14.AppendLine(String.Format("--- CENTER: PART NR: [Ini/Played/Won/Final] {0}/{1}/{2}/{3}", _initial_balance.TotalNotRedeemable, _inSession_params.DeltaPlayedNr, _inSession_params.DeltaWonNr, _balance_to_account.TotalNotRedeemable));
                                        _sb_ebox_h14.AppendLine("--------------------------------------------------");

                                        //some other tests for fix and MISMATCH are OK...
                                        if (GeneralParam.GetBoolean("Session", "BRALAVIA-94890.FixRE", true))
                                        {
                                            // Check: both played and won
                                            if (Input.Meters.WonAmount != _ebox_won || Input.Meters.PlayedAmount != _ebox_played)
                                            {
                                                // The redeemable deltas are replaced by the machine
                                                // meters only when the session has no non-redeemable
                                                // or promo-redeemable balance and no non-redeemable
                                                // activity, so nothing is moved between parts.
                                                if (_inSession_params.Balance.TotalNotRedeemable == 0 && _inSession_params.Balance.PromoRedeemable == 0 && _inSession_params.DeltaPlayedNr == 0 && _inSession_params.DeltaWonNr == 0)
                                                {
                                                    _sb_ebox_h14.AppendLine("---  FIX Played & Won RE ");
                                                    // After this swap the session's redeemable deltas
                                                    // equal the machine meters, and _inSession, later
                                                    // used for the close, points at them.
                                                    _inSession_params.DeltaPlayedRe = Input.Meters.PlayedAmount;
                                                    _inSession_params.DeltaWonRe = Input.Meters.WonAmount;

                                                    _inSession = _inSession_params;

                                                    // Puts the whole reported balance in the redeemable
                                                    // part. This assumes the other parts are already
                                                    // zero, which the condition above checks.
                                                    _balance_to_account.Redeemable = _balance;
                                                    _to_sec_balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_balance_to_account);

                                                    _balance_mismatch = false;
                                                }
                                            }
                                        }
                                        // Adopts the recomputed balance as final when it matches
                                        // the reported balance but differs from the current final
                                        // balance, and clears the mismatch.
                                        if (GeneralParam.GetBoolean("Session", "BRALAVIA-94890.FixOut", true)
                                            && _balance_calc.TotalBalance != _to_sec_balance.TotalBalance
                                            && _balance_calc.TotalBalance == _balance
                                            )
                                        {
                                            _sb_ebox_h14.AppendLine("--- FIX Total Out NR ");
                                            _balance_to_account = new WELVOLIA.Common.MultiPromos.AccountBalance(_balance_calc);
                                            _to_sec_balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_balance_to_account);
                                            _balance_mismatch = false;
                                        }
                                        _sb_ebox_h14.AppendLine("--------------------------------------------------");
                                        // The analysis text is logged whether or not either fix
                                        // applied.
                                        Log.Message(_sb_ebox_h14.ToString());
                                    }
                                }
                                // Starts equal to the mismatch flag. Inside the block below it is
                                // cleared and set again only when the difference passes the
                                // configured tolerance.
                                _balance_mismatch_fix = _balance_mismatch;
                                if (_balance_mismatch || _has_delta_played_won)
                                {
                                    _to_sec_balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_balance_to_account);

                                    // Positive when the machine reports more than was computed.
                                    // Example: reported 105 and computed 100 give 5.
                                    Decimal _balance_in_session_balance_delta = _balance - _balance_to_account.TotalBalance;

                                    _balance_mismatch_fix = false;

                                    Decimal _max_value_fix;

                                    if (TerminalType == TerminalTypes.SITE || TerminalType == TerminalTypes.WIN)
                                    {
                                        // The tolerance is stored in cents and converted, e.g. 50
                                        // becomes 0.50, and a missing value parses as 0. SITE and
                                        // WIN flag only a positive difference above it, so a
                                        // reported shortfall does not set the flag here, while
                                        // T3GS compares the absolute difference.
                                        Decimal.TryParse(ReadGeneralParams("SasHost", "MaximumBalanceErrorCents", Trx), out _max_value_fix);
                                        _max_value_fix /= 100;

                                        if (_balance_in_session_balance_delta > _max_value_fix)
                                        {
                                            _balance_mismatch_fix = true;
                                        }
                                    }

                                    if (TerminalType == TerminalTypes.T3GS)
                                    {
                                        Decimal.TryParse(ReadGeneralParams("Interface3GS", "MaximumBalanceErrorCents", Trx), out _max_value_fix);
                                        _max_value_fix /= 100;

                                        if (Math.Abs(_balance_in_session_balance_delta) > _max_value_fix)
                                        {
                                            _balance_mismatch_fix = true;
                                        }
                                    }

                                    WELVOLIA.Common.MultiPromos.InSessionParameters _fix_params;

                                    // The fix-up posts the difference as won when it is positive
                                    // and as played otherwise, e.g. -3 becomes 3 played, so the
                                    // session's played/won meters account for the gap.
                                    _fix_params = new WELVOLIA.Common.MultiPromos.InSessionParameters();
                                    _fix_params.PlaySessionId = Input.PlaySessionId;
                                    _fix_params.AccountId = _inSession_params.AccountId;
                                    _fix_params.TerminalId = _inSession_params.TerminalId;
                                    _fix_params.Balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_balance_to_account);

                                    // The Play Session is not closed: Divide to fit Played & Won Meters and correct Mismatch
                                    if (_balance_in_session_balance_delta > 0)
                                    {
                                        _fix_params.DeltaPlayed = 0;
                                        _fix_params.DeltaWon = _balance_in_session_balance_delta;
                                    }
                                    else
                                    {
                                        _fix_params.DeltaPlayed = Math.Abs(_balance_in_session_balance_delta);
                                        _fix_params.DeltaWon = 0;
                                    }

                                    WELVOLIA.Common.MultiPromos.AccountBalance _updated_balance;

                                    // TITO sessions skip the database fix-up and end with empty
                                    // final and updated balances; other sessions apply it and take
                                    // the resulting balance as final.
                                    if (_is_tito_session)
                                    {
                                        _to_sec_balance = new WELVOLIA.Common.MultiPromos.AccountBalance();
                                        _updated_balance = new WELVOLIA.Common.MultiPromos.AccountBalance();
                                    }
                                    else
                                    {
                                        if (!Trx_UpdatePlayedAndWon(_fix_params, Output.ErrorMsg, Trx))
                                        {
                                            Output.SetError(EndSessionStatus.NoChange, "Trx_UpdatePlayedAndWon failed.");

                                            return false;
                                        }
                                        _updated_balance = _fix_params.Balance;
                                        _to_sec_balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_updated_balance);
                                    }

                                    // A cancellation does not count as a mismatch from here on,
                                    // whatever the tolerance check found.
                                    if (Input.MovementType == MovementType.Cancellation)
                                    {
                                        _balance_mismatch = false;
                                        _balance_mismatch_fix = false;
                                    }

                                    // A large mismatch rolls back to the savepoint, undoing the
                                    // played/won updates made since it, the fix-up included. If
                                    // the fix-up raised the balance above the computed one, the
                                    // final balance falls back to the computed balance.
                                    if (_balance_mismatch_fix)//FIX BALANCE MISMACH
                                    {
                                        if (_updated_balance.TotalBalance > _balance_to_account.TotalBalance)
                                        {
                                            // The final balance is bigger than accumulated during the play:  Played > Won
                                            // WON value has been assigned and its value is major that the original balance
                                            // In this case don't apply WON
                                            _to_sec_balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_balance_to_account);
                                        }

                                        Trx.Rollback("CalculatePlayedAndWon");
                                    }

                                    //If is miss match TITO or WIN send to create log
                                    if (TerminalType == TerminalTypes.SITE || TerminalType == TerminalTypes.WIN)
                                    {
                                        // Requests the machine log for SITE and WIN; a failure
                                        // records an error on Output but processing continues.
                                        if (!InsertWcpCommand(TerminalId, Input.PlaySessionId, Trx))
                                        {
                                            Output.SetError(EndSessionStatus.NoChange, "Calling InsertWcpCommand: TerminalId: " + TerminalId + " PlaySessionId: " + Input.PlaySessionId);
                                        }
                                    }
                                }
                                else
                                {
                                    // FIX MICO-1279
                                    // If a HandPayCancelled will occur but the SessionPlay isn't closed, we need to force the creation of log.
                                    // Because later when HandpaysCancelledCreditsAmount is detected in GUI for EventBill printing, 
                                    // there is no logs of EVENT_HANDPay_Cancelled audit.
                                    if (ForceGetLogger || Input.Meters.HandpaysCancelledCreditsAmount > 0)
                                    {
                                        //If is miss match TITO or WIN send to create log
                                        if (TerminalType == TerminalTypes.SITE || TerminalType == TerminalTypes.WIN)
                                        {
                                            // With no mismatch and no positive delta, the log is
                                            // still requested for SITE and WIN when the caller
                                            // forces it or when cancelled handpay credits remain
                                            // after the jackpot was taken off above.
                                            Log.Message(String.Format("Requesting logger for terminal [{0}]. Forced: {1} or HandPay: {2}", TerminalName, ForceGetLogger, (Input.Meters.HandpaysCancelledCreditsAmount > 0)));

                                            if (!InsertWcpCommand(TerminalId, Input.PlaySessionId, Trx))
                                            {
                                                Output.SetError(EndSessionStatus.NoChange, "Forced calling InsertWcpCommand: TerminalId: " + TerminalId + " PlaySessionId: " + Input.PlaySessionId);
                                            }
                                        }
                                    }
                                }

                                if (!_is_tito_session)
                                {
                                    // Non-TITO sessions store the final total, the reported
                                    // balance and the mismatch flag before any close, so this data
                                    // is kept even when the mismatch path below returns early.
                                    if (!Trx_PlaySessionSetFinalBalance(Input.PlaySessionId, _to_sec_balance.TotalBalance, _balance, _balance_mismatch, Input.MovementType, Trx))
                                    {
                                        Output.SetError(EndSessionStatus.NoChange, "Trx_PlaySessionSetFinalBalance failed.");

                                        return false;
                                    }
                                }

                                // Found and remaining amounts are written only when either total
                                // is positive.
                                if (Input.FoundInEgm.TotalBalance > 0 || Input.RemainingInEgm.TotalBalance > 0)
                                {
                                    if (!Trx_UpdateFoundAndRemainingInEgm(Input.PlaySessionId, Input.FoundInEgm, Input.RemainingInEgm, Trx))
                                    {
                                        Output.SetError(EndSessionStatus.NoChange, "Trx_UpdateFoundAndRemainingInEgm failed.");

                                        return false;
                                    }
                                }


                                // Return a Mismatch error to close the session later in DB (Service layer)
                                if (_balance_mismatch_fix)
                                {
                                    // On a large mismatch Output carries the reported, computed
                                    // and final balances. A non-TITO session returns here with
                                    // true and stays open, while a TITO session goes on to be
                                    // closed.
                                    Output.SetError(EndSessionStatus.BalanceMismatch,
                                                    String.Format("Balance Mismatch: Reported={0}, Calculated={1}, Final={2}",
                                                    Input.BalanceFromGM, _balance_to_account.ToString(), _to_sec_balance.ToString()));

                                    Output.PlaySessionFinalBalance = new WELVOLIA.Common.MultiPromos.AccountBalance(_to_sec_balance);

                                    if (!_is_tito_session)
                                    {
                                        return true;
                                    }
                                }
                                // End of BillIn > BillOut + MoneyCenter - MoneyEGM - BalanceFromGM

                                // Close Play Session
                                _close_params = new WELVOLIA.Common.MultiPromos.PlaySessionCloseParameters();
                                // The close parameters combine the request with the settled
                                // values: the final balance as the amount to add, played and won
                                // from _inSession (possibly replaced by the machine meters) and
                                // the mismatch flag as left after the cancellation clearing.
                                _close_params.MovementType = Input.MovementType;
                                _close_params.CashierName = Input.CashierName;
                                _close_params.PlaySessionId = Input.PlaySessionId;
                                _close_params.AccountId = Input.AccountId;
                                _close_params.TerminalId = TerminalId;
                                _close_params.TerminalName = TerminalName;
                                _close_params.BalanceMismatch = _balance_mismatch;
                                _close_params.BalanceFromGMToAdd = new WELVOLIA.Common.MultiPromos.AccountBalance(_to_sec_balance);
                                _close_params.ErrorMsg = Output.ErrorMsg;

                                _close_params.NumPlayed = Input.Meters.PlayedCount;
                                _close_params.Played = _inSession.Played;
                                _close_params.NumWon = Input.Meters.WonCount;
                                _close_params.FunCredit = Input.Meters.FunCredit;
                                _close_params.Won = _inSession.Won;
                                _close_params.CloseSessionComment = Input.CloseSessionComment;
                                _close_params.CurrentPlaySessionInitialBalance = Input.CurrenPlaySessionInitialBalance;
                                _close_params.IsMico2 = Input.IsMico2;
                                _close_params.HandpaysCancelledCreditsAmount = Input.Meters.HandpaysCancelledCreditsAmount;

                                // Mico2 sessions are closed as TITO too, and their ticket and cash
                                // meters are saved before the close.
                                if (_is_tito_session || _IsMico2Session)
                                {
                                    _close_params.IsTITO = true;
                                    _close_params.VirtualAccountId = Input.VirtualAccountId;
                                    _close_params.TitoSessionMeters = Input.TitoSessionMeters;

                                    if (!Trx_PlaySessionTITOSetMeters(Input.PlaySessionId,
                                                                      Input.TitoSessionMeters.TicketInPromoNr,
                                                                      Input.TitoSessionMeters.TicketInPromoRe,
                                                                      Input.TitoSessionMeters.TicketInCashable,
                                                                      Input.TitoSessionMeters.TicketOutCashable,
                                                                      Input.TitoSessionMeters.TicketOutPromoNr,
                                                                      Input.TitoSessionMeters.CashIn.CashInTotal,
                                                                      Input.TitoSessionMeters.PaidFromHopper,
                                                                      Input.TitoSessionMeters.BillsDispensed,
                                                                      Input.TitoSessionMeters.TotalDrop,
                                                                      Input.TitoSessionMeters.TotalCancelled,
                                                                      Input.TitoSessionMeters.CashIn.CashInCoins,
                                                                      Input.TitoSessionMeters.CashIn.CashInBills,
                                                                      Trx))
                                    {
                                        Output.SetError(EndSessionStatus.NoChange, "Trx_PlaySessionTITOSetMeters failed.");

                                        return false;
                                    }
                                }

                                // The close receives the machine played amount and _inSessionOut,
                                // which is the same object as the params unless the TITO-mode
                                // Mico2 re-read replaced it.
                                if (!Trx_PlaySessionClose(_close_params, Output, Input.Meters.PlayedAmount, _inSessionOut, Trx))
                                {
                                    Output.SetError(EndSessionStatus.NoChange, "Trx_PlaySessionClose failed.");

                                    return false;
                                }

                                // Set only after a successful close; the mismatch branch sets it
                                // earlier for its own return.
                                Output.PlaySessionFinalBalance = new WELVOLIA.Common.MultiPromos.AccountBalance(_to_sec_balance);

                                // Release Reserved Credit (FBM credit)
                                if (TerminalType == TerminalTypes.SITE || TerminalType == TerminalTypes.T3GS)
                                {
                                    String _provider_id_reserved_credit;
                                    // For SITE and T3GS only, reserved credit is released when the
                                    // feature is enabled for a provider equal to VendorId, using
                                    // the reported balance; a failed release makes the whole call
                                    // return false.
                                    if (Trx_GetFBMReservedCreditEnabled(out _provider_id_reserved_credit, Trx) && _provider_id_reserved_credit == VendorId)
                                    {
                                        Boolean _is_acknowledged_cancel_reserve_credit = true;   // Depreceated
                                        REQUEST_TYPE_RESPONSE _requestTypeResponse;
                                        Decimal _gift_request_amount;

                                        if (!Trx_GameGateway_Reserve_Credit(Input.AccountId,
                                                                            Input.BalanceFromGM,
                                                                            REQUEST_TYPE.RequestReleaseCredit,
                                                                            _is_acknowledged_cancel_reserve_credit,
                                                                            out _requestTypeResponse,
                                                                            out _gift_request_amount,
                                                                            Trx))
                                        {
                                            Output.SetError(EndSessionStatus.NoChange, String.Format("Trx_GameGateway_Reserve_Credit failed!!! - AccountId: {0}", Input.AccountId));

                                            return false;
                                        }
                                    }
                                }

                                // Reached only after the session was closed and any credit release
                                // succeeded.
                                Output.SetSuccess();

                                return true;

                        } // TerminalType

                } // Input.MovementType
            }
            catch (Exception _ex)
            {
                // Any exception becomes a NoChange error carrying its message, and the call
                // returns false; the transaction is not touched here.
                Output.SetError(EndSessionStatus.NoChange, _ex.Message);
            }

            return false;
        } // Trx_OnEndCardSession

        // PURPOSE: Check if the Account is Anonymous or Virtual or a Holder < 1
        //
        //  PARAMS:
        //      - INPUT:
        //          - AccountId:
        //
        //      - OUTPUT:
        //          - IsAnonymousOrVirtual: Returns true if account is Anonymous or is Virtual
        //             
        // RETURNS:
        //      - True: If values are in database
        //      - False: Otherwise
        public static bool CheckAnonymousOrVirtualAccount(Int64 AccountId, out Boolean IsAnonymousOrVirtual, SqlTransaction Trx)
        {
            // The return value and the out flag come straight from the private helper below.
            return IsAccountAnonymousOrVirtual(AccountId, out IsAnonymousOrVirtual, Trx);
        }

        //------------------------------------------------------------------------------
        // PURPOSE: Update the amounts found and remaining in the EGM for a play session
        //
        //  PARAMS:
        //      - INPUT:
        //          - PlaySessionId:
        //          - Found
        //          - Remaining
        //          - Trx
        //          
        //        - OUTPUT:
        // 
        // RETURNS:
        //      - bool
        //   
        private static bool Trx_UpdateFoundAndRemainingInEgm(Int64 PlaySessionId, WELVOLIA.Common.MultiPromos.AccountBalance Found, WELVOLIA.Common.MultiPromos.AccountBalance Remaining, SqlTransaction Trx)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            // Writes the found and remaining amounts in one statement keyed by the play session
            // id.
            _sb.AppendLine("UPDATE   PLAY_SESSIONS                      ");
            _sb.AppendLine("   SET   PS_RE_FOUND_IN_EGM     = @pREFoundInEgm ");
            _sb.AppendLine("       , PS_NR_FOUND_IN_EGM     = @pNRFoundInEgm ");
            _sb.AppendLine("       , PS_RE_REMAINING_IN_EGM = @pRERemainingInEgm ");
            _sb.AppendLine("       , PS_NR_REMAINING_IN_EGM = @pNRRemainingInEgm ");
            _sb.AppendLine(" WHERE   PS_PLAY_SESSION_ID     = @pPlaySessionID ");

            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _sql_cmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = PlaySessionId;
                    // Each amount is clamped at zero, e.g. a found redeemable of -2 is stored as
                    // 0; the non-redeemable columns take the total non-redeemable amount rather
                    // than a single part.
                    _sql_cmd.Parameters.Add("@pREFoundInEgm", SqlDbType.Money).Value = Math.Max(Found.Redeemable, 0);
                    _sql_cmd.Parameters.Add("@pNRFoundInEgm", SqlDbType.Money).Value = Math.Max(Found.TotalNotRedeemable, 0);
                    _sql_cmd.Parameters.Add("@pRERemainingInEgm", SqlDbType.Money).Value = Math.Max(Remaining.Redeemable, 0);
                    _sql_cmd.Parameters.Add("@pNRRemainingInEgm", SqlDbType.Money).Value = Math.Max(Remaining.TotalNotRedeemable, 0);

                    // Succeeds only when exactly one session row changed, so a missing session
                    // gives false; exceptions are logged and also give false.
                    return _sql_cmd.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        } // Trx_UpdateFoundAndRemainingInEgm


        /// <summary>
        /// Returns false only on a database exception. Virtual-terminal accounts read as level 0
        /// and a null holder level reads as 0, so both count as anonymous or virtual; an account id
        /// with no row also leaves the level at 0 and sets the flag true.
        /// </summary>
        private static Boolean IsAccountAnonymousOrVirtual(Int64 AccountId, out Boolean IsAnonymousOrVirtual, SqlTransaction Trx)
        {
            // Cleared first so the out value is defined on the exception path as well.
            IsAnonymousOrVirtual = false;

            int _holder_level = 0;
            
            try
            {
                StringBuilder _sb;
                
                _sb = new StringBuilder();
                _sb.AppendLine(" SELECT   CASE WHEN AC_TYPE = @pAccountVirtualTerminal ");
                _sb.AppendLine("                 THEN 0                                ");
                _sb.AppendLine("                 ELSE ISNULL(AC_HOLDER_LEVEL, 0)       ");
                _sb.AppendLine("          END                                          ");
                _sb.AppendLine("   FROM   ACCOUNTS                                     ");
                _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId                  ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    
                    _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                    _cmd.Parameters.Add("@pAccountVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        if (_reader.Read())
                        {
                            // Reads only the first column of the first row.
                            _holder_level = _reader.GetInt32(0);
                        }
                    }
                }


                // Check if is an Anonymous or Virtual Account
                IsAnonymousOrVirtual = _holder_level == 0;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                return false;
            }

            return true;
        } // IsAccountAnonymousOrVirtual


        /// <summary>
        /// Opens its own transaction instead of taking one, resolves the terminal by external name,
        /// and returns false with an empty balance when the terminal is not found.
        /// </summary>
        public static Boolean ReadPlayableBalanceByExternalId(long AccountId, String ExternalTerminalName, out WELVOLIA.Common.MultiPromos.PromoBalance PlayableBalance)
        {
            PlayableBalance = new WELVOLIA.Common.MultiPromos.PromoBalance();

            using (DB_TRX _db_trx = new DB_TRX())
            {
                Terminal.TerminalInfo TerminalInfo;

                if (!Terminal.Trx_GetTerminalInfoByExternalId(ExternalTerminalName, out TerminalInfo, _db_trx.SqlTransaction))
                {
                    return false;
                }

                // The balance itself comes from ReadPlayableBalance, which is called without the
                // transaction opened here.
                return ReadPlayableBalance(AccountId, TerminalInfo, out PlayableBalance);
            }
        } // ReadPlayableBalanceByExternalId

    } // MultiPromos
}
