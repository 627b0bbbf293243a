/*
 * Registers a handpay against an account, or cancels one, inside the caller's SQL transaction, and
 * returns false on any failed step. It reads the current balance and works out the movement types
 * and the insert-or-update handpay SQL. It then turns the handpay into a signed balance delta,
 * updates play session, account, operation, account-movement and cashier-movement records, and
 * runs the handpay SQL. After that it builds and saves a voucher, mirrors the handpay into
 * LiveOperation when the local payment system is installed but its thread is not connected, and
 * reports progressive jackpots. OperationId is reused unless InsertOperation is set or it is zero.
 * Any exception is logged and ends in false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.LPS.Domain.Dto;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common
{
  public partial class Handpays
  {
    /// <summary>
    /// Register Or Cancel
    /// </summary>
    public static Boolean RegisterOrCancel(HandpayRegisterOrCancelParameters InputHandpay
                                       , CashierSessionInfo SessionInfo
                                       , Boolean InsertOperation
                                       , WELVOLIA.Common.VoucherValidationNumber Ticket
                                       , OperationCode OperationCode
                                       , Int64? UpdatePlaySessionId
                                       , ref Int64 OperationId
                                       , out Int64 PlaySessionId
                                       , out Int16 HandpayErrorMsg
                                       , SqlTransaction Trx
                                       , Boolean isPaymentByTicket = false
                                       , Int64 voucherIdLps = 0
                                       , Boolean isTitoTicketService = false
    )
    {
      // _total is the signed delta applied to the account: positive when registering, negative
      // when cancelling. _total_aux is equal to it on the play-session path and is built from
      // HandpayAmt0 on the TiTo or fixed-major-prize path.
      MultiPromos.AccountBalance _total;
      MultiPromos.AccountBalance _total_aux;
      MultiPromos.AccountBalance _playable;
      MultiPromos.AccountBalance _expected_initial_balance;
      MultiPromos.AccountBalance _expected_final_balance;
      MultiPromos.AccountBalance _expected_redeemable;
      MultiPromos.AccountBalance _cancel_balance;
      MultiPromos.AccountBalance _final_balance;
      MultiPromos.InSessionParameters _insession;
      TerminalTypes _terminal_type;
      CardData _card;
      Currency _paid_redeem;
      Currency _paid_not_redeemable;
      System.Text.StringBuilder _dr;
      OperationCode _operation_code_card;
      Currency _handpay_msg;
      Decimal _handpay;
      Decimal _devolution_amount;
      CashierMovementsTable _cashier_mov_cancel_handpay_table;
      AccountMovementsTable _mov_table;
      Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher _insert_prize;
      HANDPAY_QUERY_TYPE _handpay_type;
      SqlParameter _param_out;
      Boolean _gml;
      Boolean _is_mico2;
      Boolean _is_cancel_flag;
      Boolean _is_old_payment;
      Decimal _float_dual_amount;
      Decimal _amt_0;
      String _cur_0;
      MovementType _log_type;
      CASHIER_MOVEMENT _cashier_mov;
      Int32 _client_id;
      Int32 _result;
      Int64 _ini_mov_id;
      StringBuilder _sql;
      StringBuilder _sb;
      Decimal _played_amount;
      Boolean _skip_player_accumulation;
      Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.VoucherCardHandpayInputParams _in_params;
      HPAmountsCalculated _hp_amounts;
      Decimal _playable_base;
      String _national_iso;

      _card = InputHandpay.CardData;
      _log_type = default(MovementType);
      _cashier_mov = default(CASHIER_MOVEMENT);

      // The national ISO code is only known when floor dual currency is enabled. It may later be
      // replaced by the session's ISO code or cleared to null, depending on the cashier movement
      // type.
      _national_iso = (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled())
                      ? CurrencyExchange.GetNationalCurrency()
                      : null;

      _client_id = 0;

      // Stays 0 when there is no card data. It is only consumed by CalculateCashAmountHandpay on
      // the TiTo path.
      if (_card != null)
      {
        _client_id = _card.GetRelatedPlayerCountry;
      }

      // Both start at zero, so paths that skip the cancel read or the account balance update still
      // pass zero balances to the movement and voucher code below.
      _cancel_balance = MultiPromos.AccountBalance.Zero;
      _final_balance = MultiPromos.AccountBalance.Zero;

      _sb = new StringBuilder();
      _sql = new StringBuilder();
      _dr = new StringBuilder();

      _is_old_payment = false;

      _handpay_type = HANDPAY_QUERY_TYPE.NONE;

      _is_cancel_flag = false;

      // Most play-session, playable-balance and promotion steps below run only when this is false,
      // meaning WorkMeHow is not TiTo.
      _gml = InputHandpay.WorkMeHow == WORK_ME_HOW.TiTo;

      _is_mico2 = WELVOLIA.Common.TITO.Utils.IsMico2();

      // Created only when the local payment system is installed. It supplies operation ids and
      // live operation rows further down.
      LiveOperation _live_operation_manager = Bralavia.CommonExtended.LocalPaymentSystem.Installed ? new LiveOperation(SessionInfo.TerminalId) : null;

      PlaySessionId = 0;
      // Starts at 1. It changes only to 9 or 10, when the handpay SQL does not affect exactly one
      // row and the stored status shows the handpay as paid or voided.
      HandpayErrorMsg = 1;

      //////////////////////////// Get previous balance /////////////////////////
      try
      {
        // Applying a zero delta returns the current balance and play session id. PlaySessionId may
        // be overwritten later when a handpay play session row is inserted.
        _expected_initial_balance = MultiPromos.AccountBalance.Zero;

        // Get 'Initial Balance'

        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_card.AccountId, MultiPromos.AccountBalance.Zero, out _expected_initial_balance, out  PlaySessionId, Trx))
        {
          return false;
        }

        // Must run before GetHandpaySql, because it sets _handpay_type, which selects the insert
        // or update statement. It also sets the account movement type, the cashier movement type
        // and the old-payment flag.
        if (!GetTypes(InputHandpay, ref _log_type, ref _cashier_mov, ref _handpay_type, isPaymentByTicket, ref _is_old_payment))
        {
          return false;
        }

        _sql = GetHandpaySql(_handpay_type, InputHandpay, _is_old_payment);

        // Outside TiTo, a failure to read the playable balance aborts the whole operation before
        // anything is written.
        if (!_gml)
        {
          // Get 'Playable'
          if (!WELVOLIA.CommonA.MultiPromos.Trx_GetPlayableBalance(_card.AccountId, InputHandpay.TerminalId, Int64.MinValue, 0, _expected_initial_balance, out _playable, Trx))
          {
            Log.Error("Trx_GetPlayableBalance failed.");
            return false;
          }
        }

        // Handpay value
        if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled()) 
        {
          // With floor dual currency the amount in the HandpayAmt0 field is used; otherwise
          // HandpayAmount is used.
          _handpay = InputHandpay.HandpayAmt0;
        } 
        else 
        {
          _handpay = InputHandpay.HandpayAmount;
        }

        // Reset to zero, so a register starts the play-session arithmetic from an empty balance
        // and _total becomes just the handpay delta. A non-TiTo cancellation instead loads the
        // amount originally paid on the play session being cancelled.
        _expected_initial_balance = MultiPromos.AccountBalance.Zero;
        if (!_gml && InputHandpay.CancelHandpay)
        {
          using (SqlCommand _sql_cmd = new SqlCommand("SELECT PS_HANDPAYS_PAID_AMOUNT FROM PLAY_SESSIONS WHERE PS_PLAY_SESSION_ID = @pPlaySessionId", Trx.Connection, Trx))
          {
            _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = InputHandpay.CancelPlaySessionId;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              if (!_sql_reader.Read())
              {
                Log.Error("Read HandPay amounts to be cancelled.");

                return false;
              }

              // The whole previously paid amount is placed in the redeemable bucket, with both
              // promo buckets zero. _cancel_balance keeps a copy for the consistency check and for
              // the cancel play-session row.
              _expected_initial_balance = new MultiPromos.AccountBalance(_sql_reader.GetDecimal(0), 0, 0);
              _cancel_balance = new MultiPromos.AccountBalance(_expected_initial_balance);
            }
          }
        }

        // Update Play Session
        if (!_gml && InputHandpay.HandpayType != HANDPAY_TYPE.MAJOR_PRIZE_FIXED)
        {
          _played_amount = 0;

          _insession = new MultiPromos.InSessionParameters();
          _insession.AccountId = _card.AccountId;
          _insession.Balance = new MultiPromos.AccountBalance(_expected_initial_balance);
          _insession.PlaySessionId = Int64.MinValue;

          // A cancellation counts the handpay as played, which draws it back out of the balance. A
          // register counts it as won.
          if (InputHandpay.CancelHandpay)
          {
            _insession.DeltaPlayed = _handpay;
            _insession.DeltaWon = 0;
          }
          else
          {
            _insession.DeltaPlayed = 0;
            _insession.DeltaWon = _handpay;
          }

          // When a related play session is given, the won amount is held back from
          // Trx_UpdatePlayedAndWon and added straight to the redeemable balance afterwards, so
          // _total still includes it. For example, registering 500 calls with DeltaWon 0, then
          // adds 500 to Redeemable.
          if (UpdatePlaySessionId.HasValue)
          {
            _played_amount = _insession.DeltaWon;
            _insession.DeltaWon = 0;
          }

          if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdatePlayedAndWon(_insession, _dr, true, Trx))
          {
            Log.Message(_dr.ToString());
            Log.Error("Trx_UpdatePlayedAndWon failed.");

            return false;
          }

          if (UpdatePlaySessionId.HasValue)
          {
            //restore
            _insession.DeltaWon = _played_amount;
            _insession.Balance.Redeemable += _insession.DeltaWon;
          }

          // The delta is the balance after the played/won update minus the starting balance. For a
          // non-TiTo cancel of 300 read from the play session, it is expected to come out as −300
          // redeemable.
          _total = (_insession.Balance - _expected_initial_balance);
          _total_aux = _total;
        }
        else
        {
          // All of the handpay goes to the redeemable bucket; promo buckets stay zero.
          _total = new MultiPromos.AccountBalance(_handpay, 0, 0);   // FOR MPO NO BUCKETS
          _total_aux = new MultiPromos.AccountBalance(InputHandpay.HandpayAmt0, 0, 0);

          // A TiTo cancellation negates both deltas so the balance goes down. _cancel_balance
          // keeps the positive amount: a handpay of 200 gives _total −200 and _cancel_balance
          // +200.
          if (_gml && InputHandpay.CancelHandpay)
          {
            _cancel_balance = new MultiPromos.AccountBalance(_total);
            _total = MultiPromos.AccountBalance.Negate(_total);
            _total_aux = MultiPromos.AccountBalance.Negate(_total_aux);
          }
        }//!_gml

        // Each bucket of the negated delta must equal the amount read from the cancelled play
        // session; for example 300 read requires _total to be −300. A mismatch returns false after
        // the played/won update has already run inside Trx.
        if (!_gml && InputHandpay.CancelHandpay)
        {
          _expected_final_balance = MultiPromos.AccountBalance.Negate(_total);
          if (_expected_final_balance.Redeemable != _cancel_balance.Redeemable ||
              _expected_final_balance.PromoRedeemable != _cancel_balance.PromoRedeemable ||
              _expected_final_balance.PromoNotRedeemable != _cancel_balance.PromoNotRedeemable)
          {
            Log.Error("HandPay balance mismatch.");

            return false;
          }
        }//!_gml

        // Only non-TiTo flows unlink the account's in-session promotions.
        if (!_gml)
        {
          // Unlink all promotions
          if (!WELVOLIA.CommonA.MultiPromos.Trx_UnlinkPromotionsInSession(_card.AccountId, Int64.MinValue, 0, Trx))
          {
            Log.Error("Trx_UnlinkPromotionsInSession failed.");

            return false;
          }
        }//!_gml

        // Get Terminal Type
        if (!Terminal.Trx_GetTerminalType(InputHandpay.TerminalId, Trx, out _terminal_type))
        {
          Log.Error("Terminal.Trx_GetTerminalType failed.");

          return false;
        }

        // Both stay zero except for manual and fixed-major-prize handpays, where they carry the
        // delta. They are then passed as play session meters.
        _expected_final_balance = MultiPromos.AccountBalance.Zero;
        _expected_redeemable = MultiPromos.AccountBalance.Zero;

        if (InputHandpay.HandpayType == HANDPAY_TYPE.MANUAL || InputHandpay.HandpayType == HANDPAY_TYPE.MAJOR_PRIZE_FIXED)
        {
          _expected_final_balance = new MultiPromos.AccountBalance(_total);
          _expected_redeemable = new MultiPromos.AccountBalance(_total_aux);
        }

        // The play session rows, meters, account balance update, initial cash-in update and
        // activity date run only while the local payment system thread is connected. Otherwise
        // _final_balance stays zero.
        if (Bralavia.CommonExtended.LocalPaymentSystem.LpsThreadConnected)
        {
          if (InputHandpay.CancelHandpay)
          {
            // Insert a PLAY_SESSION row for cancel HandPay
            if (!WELVOLIA.CommonA.MultiPromos.Trx_HandpayInsertPlaySession(InputHandpay.HandpayType,
                                                          _card.AccountId,
                                                          InputHandpay.TerminalId,
                                                          _terminal_type,
                                                          _cancel_balance,
                                                          _total_aux,
                                                          InputHandpay.HandpayId,
                                                          false,
                                                          null,
                                                          out _is_cancel_flag,
                                                          out PlaySessionId,
                                                          Trx))
            {
              Log.Error("Trx_HandpayInsertPlaySession failed.");

              return false;
            }

            // Meters are skipped for cancelled-credits handpays and when the insert reported the
            // cancel flag.
            if (InputHandpay.HandpayType != HANDPAY_TYPE.CANCELLED_CREDITS && !_is_cancel_flag &&
                !WELVOLIA.CommonA.MultiPromos.Trx_PlaySessionSetMeters(PlaySessionId, _cancel_balance, MultiPromos.AccountBalance.Zero, _expected_final_balance, MultiPromos.AccountBalance.Zero, 0, Trx))
            {
              Log.Error("Trx_PlaySessionSetMeters Cancel failed.");

              return false;
            }
          }
          else
          {
            if (Bralavia.CommonExtended.LocalPaymentSystem.LpsThreadConnected)
            {
              // Insert a PLAY_SESSION row for register HandPay - updated if in MICO2.
              if (OperationCode != OperationCode.PROMOTION_REDEEM  //for  drawings we do not to create a play session
                  && !WELVOLIA.CommonA.MultiPromos.Trx_HandpayInsertPlaySession(InputHandpay.HandpayType,
                                                            _card.AccountId,
                                                            InputHandpay.TerminalId,
                                                            _terminal_type,
                                                            MultiPromos.AccountBalance.Zero,
                                                            _total_aux,
                                                            InputHandpay.HandpayId,
                                                            InputHandpay.PastPayment,
                                                            InputHandpay.HandpayDate,
                                                            out _is_cancel_flag,
                                                            out PlaySessionId,
                                                            Trx))
              {
                Log.Error("Trx_HandpayInsertPlaySession failed.");

                return false;
              }

              if (InputHandpay.HandpayType != HANDPAY_TYPE.CANCELLED_CREDITS && !_is_cancel_flag 
                  && OperationCode != OperationCode.PROMOTION_REDEEM // for drawings we dont need it (no play session)
                  && !WELVOLIA.CommonA.MultiPromos.Trx_PlaySessionSetMeters(PlaySessionId, MultiPromos.AccountBalance.Zero, MultiPromos.AccountBalance.Zero, _expected_redeemable, _total_aux, 0, Trx))
              {
                Log.Error("Trx_PlaySessionSetMeters Register failed.");

                return false;
              }
            }
          }

          if (InputHandpay.UpdateAccountBalance)
          {
            // MICO2 Not in the system is not previously created,
            // for promotions redeem either, it's only updated in the system
            if ((_is_mico2 && !InputHandpay.CancelHandpay) || ((!_gml || !InputHandpay.CancelHandpay) && !InputHandpay.CardData.IsVirtualCard) || (Misc.IsGamingHallModeEnabled() && (!InputHandpay.CancelHandpay || !InputHandpay.CardData.IsVirtualCard)) || (_gml && !InputHandpay.CancelHandpay))
            {
              Boolean _is_session_for_api;

              _is_session_for_api = SessionInfo.IsSessionFromApi;

              // The balance after the delta comes back in _final_balance, which the account
              // movement and the cancel voucher use.
              if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_card.AccountId, _total, _is_session_for_api, out _final_balance, Trx))
              {
                Log.Error("Trx_UpdateAccountBalance failed.");

                return false;
              }
            }
          }

          if (_gml)
          {
            StringBuilder _sb_update;

            _skip_player_accumulation = false;

            // Manual, manual-tax-devolution and fixed-major-prize handpays set the skip flag for
            // MaxDevolutionAmount. The result of that call is added to AC_INITIAL_CASH_IN.
            if (InputHandpay.HandpayType == HANDPAY_TYPE.MANUAL || (int)InputHandpay.HandpayType == (int)WELVOLIA.Common.TITO.HandPayType.MANUAL_TAX_DEVOLUTION || InputHandpay.HandpayType == HANDPAY_TYPE.MAJOR_PRIZE_FIXED)
            {
              _skip_player_accumulation = true;
            }

            _sb_update = new StringBuilder();
            _sb_update.AppendLine("UPDATE   ACCOUNTS ");
            _sb_update.AppendLine("   SET   AC_INITIAL_CASH_IN = AC_INITIAL_CASH_IN + @pDevolution ");
            _sb_update.AppendLine(" WHERE   AC_ACCOUNT_ID      = @pAccountId");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb_update.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd.Parameters.Add("@pDevolution", SqlDbType.Money).Value = WELVOLIA.CommonA.TITO.Utils.MaxDevolutionAmount(_handpay, _skip_player_accumulation).SqlMoney;
              _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _card.AccountId;

              // The update must touch exactly one account row; zero or several rows abort.
              if (_sql_cmd.ExecuteNonQuery() != 1)
              {
                Log.Error("RegisterOrCancel: Update Initial CashIn. AccountId: " + _card.AccountId);

                return false;
              }
            } // using
          } // if gml

          // Update Account Date
          if (!WELVOLIA.CommonA.MultiPromos.Trx_SetActivity(_card.AccountId, Trx))
          {
            Log.Error("Trx_SetActivity failed.");

            return false;
          }
        }

        // Set AccountMovements AccountBalance
        _expected_initial_balance = new MultiPromos.AccountBalance(_final_balance);

        // A negative delta is treated as a cancellation. Its absolute value goes to the
        // redeemable-paid column and is the amount shown on the operation and cashier movement; a
        // delta of −200 gives 200.
        if (_total.TotalBalance < 0)
        {
          _paid_redeem = Math.Abs(_total.TotalBalance);
          _paid_not_redeemable = 0;

          _expected_initial_balance -= _total;

          _operation_code_card = OperationCode.HANDPAY_CANCELLATION;
          _handpay_msg = _paid_redeem;
        }
        else
        {
          _paid_redeem = 0;
          // A zero or positive delta is a register and goes to the not-redeemable column. The
          // PROMOTION_REDEEM code passed in is kept; any other code becomes HANDPAY.
          _paid_not_redeemable = _total.TotalBalance;
          _expected_initial_balance -= _total;

          _operation_code_card = (OperationCode == OperationCode.PROMOTION_REDEEM )
                                                  ? OperationCode.PROMOTION_REDEEM
                                                  : OperationCode.HANDPAY;

          _handpay_msg = _paid_not_redeemable;
        }

        if (isPaymentByTicket)  // Si se paga un ticket, se pone el tipo de pago a efectivo independientemente del cupón/handpay.
        {
          _operation_code_card = OperationCode.TITO_TICKET_PAYMENT;
        }

        // A new operation is created only when asked for, or when the caller has none. Otherwise
        // the caller's OperationId is reused.
        if (InsertOperation || OperationId == 0)
        {
          if (!Bralavia.CommonExtended.LocalPaymentSystem.LpsThreadConnected)
          {
            // Without the connected thread, the id comes from LiveOperation. The OperationCode
            // parameter is also replaced here, which changes the paid status chosen for the SQL
            // and the voucher code below.
            OperationId = _live_operation_manager.GetNextOperationId(Trx);
            OperationCode = _operation_code_card;
          }
          else
          {
            var request = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.Create(SessionInfo.CashierSessionId).Create(
              _operation_code_card,
              _card.AccountId,
              SessionInfo.CashierSessionId,
              0,
              0,
              _handpay_msg,
              0,
              0,
              InputHandpay.AccountOperationReasonId,
              InputHandpay.AccountOperationComment,
              InputHandpay.AccountOperationCommentHandPay
              );

            // OperationId takes the returned value before Success is checked, so a failed insert
            // leaves the ref argument changed.
            ResponseDto<long> responseInsert = operationsController.OperationsBusinessLogic.InsertOperation(request, Trx);
            OperationId = responseInsert.DataOut;

            if (!responseInsert.Success)
            {
              Log.Error("DB_Handpays. Error calling to DB_InsertOperation. CardId: " + _card.AccountId);

              return false;
            }
          }
        }

        _mov_table = new AccountMovementsTable(SessionInfo);

        // The row carries balance before, paid redeemable, paid not-redeemable and balance after.
        // It is written to the database only when the connected-thread check below passes.
        if (!_mov_table.Add(OperationId,
                            _card.AccountId,
                            _log_type,
                            _expected_initial_balance.TotalBalance,
                            _paid_redeem,
                            _paid_not_redeemable,
                            _final_balance.TotalBalance))
        {
          Log.Error("HandpayRegisterOrCancel: Error adding card movement. Operation: " + OperationId);

          return false;
        }

        if (Bralavia.CommonExtended.LocalPaymentSystem.LpsThreadConnected && !_mov_table.Save(Trx))
        {
          Log.Error("HandpayRegisterOrCancel: Error adding card movement. Operation: " + OperationId);

          return false;
        }

        // A cancel points the handpay at the movement of the handpay being cancelled; a register
        // points it at the movement just saved.
        if (InputHandpay.CancelHandpay)
        {
          _ini_mov_id = InputHandpay.CancelMovementId;
        }
        else
        {
          _ini_mov_id = _mov_table.LastSavedMovementId;
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
        {
          // Gives the amount, the amount-0 value and the currency code bound below. These are
          // based on HandpayAmt0 and the terminal.
          WELVOLIA.Common.TITO.HandPay.GetFloorDualCurrency(
              InputHandpay.HandpayAmt0, InputHandpay.TerminalId, out _float_dual_amount, out _amt_0, out _cur_0, Trx);

          _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = _ini_mov_id;
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = InputHandpay.TerminalId;
          // The insert amount is negated for cancellations, so a cancelled handpay of 200 is
          // stored as −200.
          _sql_cmd.Parameters.Add("@pInsertHandpayAmount", SqlDbType.Money).Value = (InputHandpay.CancelHandpay ? -1 : 1) * _float_dual_amount;
          _sql_cmd.Parameters.Add("@pUpdateHandpayAmount", SqlDbType.Money).Value = _amt_0;
          // A handpay date later than WGDB.MinDate is kept; otherwise the current database time is
          // used. The effective date follows the same rule.
          _sql_cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = (InputHandpay.HandpayDate > WGDB.MinDate ? InputHandpay.HandpayDate : WGDB.Now);
          _sql_cmd.Parameters.Add("@pAmount1", SqlDbType.Money).Value = _float_dual_amount;
          _sql_cmd.Parameters.Add("@pCurren1", SqlDbType.NVarChar, 3).Value = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "");

          // @pIsTaxable is bound only when a value is present, so the selected SQL must not need
          // it in other cases.
          if (InputHandpay.IsTaxable.HasValue)
          {
            _sql_cmd.Parameters.Add("@pIsTaxable", SqlDbType.Bit).Value = InputHandpay.IsTaxable;
          }
          _sql_cmd.Parameters.Add("@pCancelMovementId", SqlDbType.BigInt).Value = InputHandpay.CancelMovementId;
          _sql_cmd.Parameters.Add("@pCancelPlaySessionId", SqlDbType.BigInt).Value = InputHandpay.CancelPlaySessionId;
          _sql_cmd.Parameters.Add("@pTerminalName", SqlDbType.NVarChar, 50).Value = InputHandpay.TerminalName;
          _sql_cmd.Parameters.Add("@pTerminalProvider", SqlDbType.NVarChar, 50).Value = InputHandpay.TerminalProvider;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = InputHandpay.HandpayType;

          // A ProgressiveId of 0 is stored as NULL rather than 0.
          _sql_cmd.Parameters.Add("@pProgressiveId", SqlDbType.BigInt).Value = InputHandpay.ProgressiveId == 0 ? DBNull.Value : (Object)InputHandpay.ProgressiveId;
          _sql_cmd.Parameters.Add("@pLevel", SqlDbType.Int).Value = InputHandpay.Level;
          _sql_cmd.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.PENDING; // no tax for handpay -> allways pending.
          _sql_cmd.Parameters.Add("@pEffectiveDate", SqlDbType.DateTime).Value = (InputHandpay.HandpayDate > WGDB.MinDate ? InputHandpay.HandpayDate : WGDB.Now);
          _sql_cmd.Parameters.Add("@pPastPayment", SqlDbType.Bit).Value = InputHandpay.PastPayment;

          // A register whose status is DEVOLUTION_PAID keeps that status. Otherwise it is marked
          // DRAWING_PAID for promotion redeems, or PAID for everything else.
          if (!InputHandpay.CancelHandpay && InputHandpay.Status == (Int32)HANDPAY_STATUS.DEVOLUTION_PAID)
          {
            _sql_cmd.Parameters.Add("@pStatusPaid", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.DEVOLUTION_PAID;// HandPay comming from Sas exception status (CASHIER_HANDPAY has already payed).
          }
          else
          {
            var _status_paid = OperationCode == OperationCode.PROMOTION_REDEEM ? (Int32)HANDPAY_STATUS.DRAWING_PAID : (Int32)HANDPAY_STATUS.PAID;

            _sql_cmd.Parameters.Add("@pStatusPaid", SqlDbType.Int).Value = _status_paid;
          }
          _sql_cmd.Parameters.Add("@pStatusVoided", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.VOIDED;
          _sql_cmd.Parameters.Add("@pMaskStatus", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.MASK_STATUS;
          _sql_cmd.Parameters.Add("@pMaskTax", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.MASK_TAX;

          _sql_cmd.Parameters.Add("@pTaxBaseAmount", SqlDbType.Money).Value = InputHandpay.TaxBaseAmount;
          _sql_cmd.Parameters.Add("@pTaxAmount", SqlDbType.Money).Value = InputHandpay.TaxAmount;
          _sql_cmd.Parameters.Add("@pTaxPercentage", SqlDbType.Decimal).Value = InputHandpay.TaxBasePct;
          _sql_cmd.Parameters.Add("@pTaxType", SqlDbType.Decimal).Value = InputHandpay.TaxType;
          
          _sql_cmd.Parameters.Add("@pAmount0", SqlDbType.Money).Value      = _amt_0;
          _sql_cmd.Parameters.Add("@pCurren0", SqlDbType.NVarChar, 3).Value = _cur_0;

          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_cmd.Parameters.Add("@pTransactionId", SqlDbType.BigInt).Value = OperationId;

          _sql_cmd.Parameters.Add("@pRoundingMode", SqlDbType.Int).Value = (int)InputHandpay.RoundingMode;
          _sql_cmd.Parameters.Add("@pRoundingTaxApplied", SqlDbType.Decimal).Value = InputHandpay.TaxBasePct;
          _sql_cmd.Parameters.Add("@pRoundingTaxAmount", SqlDbType.Int).Value = InputHandpay.RoundedTax;
          _sql_cmd.Parameters.Add("@pRoundingAmount", SqlDbType.Int).Value = InputHandpay.RoundedBase;

          // Filled by the SQL with the new handpay id. It is read back only for INSERT_PAY
          // statements.
          _param_out = new SqlParameter("@pNewHpId", System.Data.SqlDbType.BigInt);
          _param_out.Direction = ParameterDirection.Output;
          _sql_cmd.Parameters.Add(_param_out);

          // TAX_CREDIT takes precedence over TAX_RETENTION when both bits are set; with neither
          // bit set the tax status is 0.
          if (StatusActivated(InputHandpay.Status, HANDPAY_STATUS.TAX_CREDIT))
          {
            _sql_cmd.Parameters.Add("@pStatusTax", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.TAX_CREDIT;
          }
          else
          {
            if (StatusActivated(InputHandpay.Status, HANDPAY_STATUS.TAX_RETENTION))
            {
              _sql_cmd.Parameters.Add("@pStatusTax", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.TAX_RETENTION;
            }
            else
            {
              _sql_cmd.Parameters.Add("@pStatusTax", SqlDbType.Int).Value = (Int32)0;
            }
          }

          // A missing or non-positive account id is stored as NULL.
          if (InputHandpay.CardData.AccountId > 0)
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = InputHandpay.CardData.AccountId;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = DBNull.Value;
          }

          _result = _sql_cmd.ExecuteNonQuery();

          // Anything other than exactly one affected row fails the call. Before returning false it
          // builds a diagnostic text and reads the stored status to tell an already handled
          // handpay apart from a real error.
          if (_result != 1)
          {
            _sb.AppendLine("WELVOLIA.Common.Handpays.RegisterOrCancel");
            _sb.AppendLine("Update/Insert HandPay failed.");
            _sb.AppendLine(string.Format("Records affected: {0}", _result.ToString()));
            _sb.AppendLine("Executed query:");
            _sb.AppendLine(_sql.ToString());
            _sb.AppendLine("WHERE clause involved parameters:");
            _sb.AppendLine(string.Format(" - @pTerminalId: {0}", InputHandpay.TerminalId));
            _sb.AppendLine(string.Format(" - @pDateTime: {0}", InputHandpay.HandpayDate));
            _sb.AppendLine(string.Format(" - @pAmount0: {0}", _amt_0));
            _sb.AppendLine(string.Format(" - @pUpdateHandpayAmount: {0}", _amt_0));
            _sb.AppendLine(string.Format(" - @pMaskStatus: {0}", (Int32)HANDPAY_STATUS.MASK_STATUS));

            var _is_error = true;
            Int32 _previous_status;

            if (!GetHandpayStatus(InputHandpay, out _previous_status, Trx))
            {
              Log.Error("WELVOLIA.Common.Handpays.RegisterOrCancel: GetHandpayStatus");
              Log.Error(_sb.ToString());

              return false;
            }

            // Both checks run, so when PAID and VOIDED are both set the code ends as 10. Either
            // case is logged as a warning rather than an error.
            if (StatusActivated(_previous_status, HANDPAY_STATUS.PAID))
            {
              HandpayErrorMsg = 9;
              _sb.AppendLine(string.Format("WELVOLIA.Common.Handpays.RegisterOrCancel: Handpay already payed."));
              _is_error = false;
            }
            if (StatusActivated(_previous_status, HANDPAY_STATUS.VOIDED))
            {
              HandpayErrorMsg = 10;
              _sb.AppendLine(string.Format("WELVOLIA.Common.Handpays.RegisterOrCancel: Handpay voided."));
              _is_error = false;
            }

            if (_is_error)
            {
              Log.Error(_sb.ToString());
            }
            else
            {
              Log.Warning(_sb.ToString());
            }

            return false;
          }

          // Only an insert gives back a new id. It is written into InputHandpay so the movements,
          // voucher and LiveOperation steps below can link to the handpay.
          if (_handpay_type == HANDPAY_QUERY_TYPE.INSERT_PAY && _param_out.Value != DBNull.Value)
          {
            InputHandpay.HandpayId = (Int64)_param_out.Value;
          }
        }

        _cashier_mov_cancel_handpay_table = new CashierMovementsTable(SessionInfo);

        // Cashier movement.
        if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && SessionInfo != null)
        {
          switch (_cashier_mov)
          {
            case CASHIER_MOVEMENT.HANDPAY_VALIDATION:
            case CASHIER_MOVEMENT.HANDPAY_CANCELLATION:
            case CASHIER_MOVEMENT.TITO_TICKET_DEVOLUTION_AMOUNT:
            case CASHIER_MOVEMENT.TITO_CASHDESK_DRAW:
            case CASHIER_MOVEMENT.TITO_MACHINE_TICKET_CASH_OUT:
            case CASHIER_MOVEMENT.TITO_TICKET_PAYMENT_AMOUNT:
              {
                _national_iso = (!String.IsNullOrEmpty(SessionInfo.CurrentIsoCode))
                                     ? SessionInfo.CurrentIsoCode
                                     : _national_iso;
              }
              break;

            default:
              _national_iso = null;
              break;
          }
        }

        // When paying by ticket, the cashier movement shows the ticket amount instead of the
        // handpay amount.
        if (Ticket != null && isPaymentByTicket)
        {
          _handpay_msg = Ticket.Amount;
        }

        if (!_cashier_mov_cancel_handpay_table.Add(OperationId,
                                                   _cashier_mov,
                                                   _handpay_msg,
                                                   _card.AccountId, 
                                                   _card.TrackData,
                                                   iSOCode: _national_iso))
        {
          Log.Error("HandpayRegisterOrCancel: Error adding cashier movement. Operation: " + OperationId);

          return false;
        }

        // In gaming hall mode, a handpay or tax movement records the tax amount as the auxiliary
        // amount of the movement just added.
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && InputHandpay.TaxAmount > 0)
        {
          if (_cashier_mov == CASHIER_MOVEMENT.HANDPAY_CANCELLATION || _cashier_mov == CASHIER_MOVEMENT.HANDPAY_VALIDATION
           || _cashier_mov == CASHIER_MOVEMENT.CANCEL_HANDPAY_TAX || _cashier_mov == CASHIER_MOVEMENT.HANDPAY_TAX)
          {
            _cashier_mov_cancel_handpay_table.SetAuxAmountInLastMov(InputHandpay.TaxAmount);
          }
        }

        // Links the movement just added to the handpay id.
        if (InputHandpay.HandpayId > 0)
        {
          _cashier_mov_cancel_handpay_table.AddRelatedIdInLastMov(InputHandpay.HandpayId);
        }

        // If isPaymentByTicket == true, an aclaratory movement of the ticket is needed
        if (_gml && Ticket != null && isPaymentByTicket && !InputHandpay.CancelHandpay)
        {
          if (!_cashier_mov_cancel_handpay_table.Add(OperationId,
            CASHIER_MOVEMENT.TITO_TICKET_PAYMENT_AMOUNT,
                                                   _handpay,
                                                   _card.AccountId,
                                                   _card.TrackData,
                                                   string.Empty, iSOCode: _national_iso))
          {
            Log.Error("HandpayRegisterOrCancel: Error adding cashier movement. Operation: " + OperationId);

            return false;
          }

          if (InputHandpay.HandpayId > 0)
          {
            _cashier_mov_cancel_handpay_table.AddRelatedIdInLastMov(InputHandpay.HandpayId);
          }
        }

        // Taken whenever a TiTo handpay is registered rather than cancelled. It adds a devolution
        // movement with the tax base as sub-amount, then adds the tax amount to that same
        // movement.
        if (_gml && !InputHandpay.CancelHandpay || (_gml && !InputHandpay.CancelHandpay && (isPaymentByTicket && Ticket != null && !Ticket.IsGrossAmount)))
        {
          if (!_cashier_mov_cancel_handpay_table.Add(OperationId, CASHIER_MOVEMENT.TITO_TICKET_DEVOLUTION_AMOUNT, _handpay_msg,   _card.AccountId, _card.TrackData, string.Empty, iSOCode: _national_iso, aux_amount: 0, card_deposit: 0,
            sub_amount: InputHandpay.TaxBaseAmount))
          {
            Log.Error("HandpayRegisterOrCancel: Error adding cashier movement. Operation: " + OperationId);

            return false;
          }
          _cashier_mov_cancel_handpay_table.AddSubAmountInLastMov(InputHandpay.TaxAmount);
        }

        // Links whichever movement is now last in the table to the handpay id.
        if (InputHandpay.HandpayId > 0)
        {
          _cashier_mov_cancel_handpay_table.AddRelatedIdInLastMov(InputHandpay.HandpayId);
        }

        // Cashier movements are written to the database only while the local payment system thread
        // is connected.
        if (Bralavia.CommonExtended.LocalPaymentSystem.LpsThreadConnected && !_cashier_mov_cancel_handpay_table.Save(Trx))
        {
          Log.Error("HandpayRegisterOrCancel: Error saving cashier movement. Operation: " + OperationId);

          return false;
        }

        _insert_prize = null;
        // A non-TiTo cancel gets a cancellation voucher showing the balance before and after. A
        // TiTo cancel leaves _insert_prize null, so no voucher is saved.
        if (InputHandpay.CancelHandpay)
        {
          if (!_gml)
          {
            Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.VoucherCardHandpayCancellationInputParams _input_params;

            _input_params = new Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.VoucherCardHandpayCancellationInputParams();
            _input_params.VoucherAccountInfo = _card.VoucherAccountInfo();
            _input_params.TerminalName = InputHandpay.TerminalName;
            _input_params.TerminalProvider = InputHandpay.TerminalProvider;
            _input_params.Type = InputHandpay.HandpayType;
            _input_params.Level = InputHandpay.Level;
            _input_params.InitialAmount = _expected_initial_balance.TotalBalance;
            _input_params.FinalAmount = _final_balance.TotalBalance;
            _input_params.HandpayAmount = _handpay;
            _insert_prize = new Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardHandpayCancellation(
                      new VoucherBusinessLogic.Factories.VoucherCardHandpayCancellationFactory().Create(
                          Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.ForePrint, OperationCode.HANDPAY_CANCELLATION,
                          _input_params, ReportColumn.Provider,
                          Trx), Trx);
          }
        }
        else
        {
          Currency _handpay_cash_redemp;
          Currency _handpay_total_redemp;
          
          // By default the full handpay counts as both cash paid and total redeemed. A TiTo
          // handpay outside MICO2 recomputes both from status, tax base, tax type and tax amount.
          _handpay_cash_redemp = _handpay;
          _handpay_total_redemp = _handpay_cash_redemp;

          if (_gml && !_is_mico2)
          {
            if (!CalculateCashAmountHandpay(InputHandpay.Status, _handpay, InputHandpay.TaxBaseAmount, InputHandpay.HandpayType, InputHandpay.CardData, InputHandpay.IsApplyTaxes, false, InputHandpay.TaxType, InputHandpay.TaxAmount, out _hp_amounts, _client_id, Trx))
            {
              return false;
            }
            _handpay_cash_redemp = _hp_amounts.CashRedeem.TotalPaid;
            _handpay_total_redemp = _hp_amounts.CashRedeem.TotalRedeemed;
          }//_gml

          VoucherCardHandpayInputParamsFactory _params_factory = new VoucherCardHandpayInputParamsFactory();

          _in_params = _params_factory.Create(_card.VoucherAccountInfo(),
                                              isPaymentByTicket,
                                              _handpay_total_redemp,
                                              Ticket, 
                                              Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.ForePrint,
                                              _handpay_cash_redemp, 
                                              _expected_initial_balance.TotalBalance,
                                              InputHandpay);

          VoucherCardHandpayDto _voucher_card_handpay_input = new VoucherBusinessLogic.Factories.VoucherCardHandpayFactory().Create(OperationId, _in_params.Mode, OperationCode, _in_params,
                (OperationCode == OperationCode.PROMOTION_REDEEM), InputHandpay.HandpayId, WELVOLIA.CommonA.TITO.ValidationNumberManager.FormatValidationNumber, DevolutionPrizeParts.GetTaxesHtml, TerminalReport.GetReportColumnName(ReportColumn.Provider), Trx);


          // With the local payment system installed, the voucher is built in offline mode. The
          // exploit-data thread switches to online mode and uses voucherIdLps when that id is
          // non-zero.
          if (Bralavia.CommonExtended.LocalPaymentSystem.Installed && Bralavia.CommonExtended.LocalPaymentSystem.IsExploitDataThread)
          {
            // Voucher of LPS is saved independently and then introduced in the db
            _voucher_card_handpay_input.WorkMode = voucherIdLps == 0 ? Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherWorkModes.Offline : Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherWorkModes.Online;
            _voucher_card_handpay_input.VoucherId = voucherIdLps;
          }
          else if (Bralavia.CommonExtended.LocalPaymentSystem.Installed && !Bralavia.CommonExtended.LocalPaymentSystem.IsExploitDataThread)
          {
            // to avoid to generate the voucherId in vouchers base
            _voucher_card_handpay_input.WorkMode = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherWorkModes.Offline;
          }

          // Set after the factory has built the voucher DTO with the actual operation code, so the
          // saved voucher always carries HANDPAY.
          _voucher_card_handpay_input.OperationCode = OperationCode.HANDPAY;

          _insert_prize = new Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardHandpay(_voucher_card_handpay_input, Trx);
        }

        // With the local payment system installed but its thread not connected, the handpay is
        // mirrored into LiveOperation. This step is skipped for the ticket service and when there
        // is no voucher.
        if (Bralavia.CommonExtended.LocalPaymentSystem.Installed && !Bralavia.CommonExtended.LocalPaymentSystem.LpsThreadConnected && _insert_prize != null && !isTitoTicketService)
        {
          // Handpay insert into LiveOperation
          bool regular_handpay = false;

          // Special progressive and tax devolution or savings types also add a HandPay-subtype
          // row. Every handpay then adds a BasicHandPay row.
          if (InputHandpay.HandpayType == HANDPAY_TYPE.SPECIAL_PROGRESSIVE ||
              (int)InputHandpay.HandpayType == (int)WELVOLIA.Common.TITO.HandPayType.SPECIAL_PROGRESSIVE_TAX_DEVOLUTION ||
              (int)InputHandpay.HandpayType == (int)WELVOLIA.Common.TITO.HandPayType.MANUAL_TAX_DEVOLUTION ||
              (int)InputHandpay.HandpayType == (int)WELVOLIA.Common.TITO.HandPayType.MANUAL_TAX_SAVINGS)
          {
            // Use of special LiveOperation SubType
            regular_handpay = true;
            _live_operation_manager.AddHandpayLiveOperation(InputHandpay, Trx, Bralavia.LPS.OperationSubType.HandPay, _insert_prize.VoucherHTML, _insert_prize.VoucherId);
          }
          // Use of regular LiveOperation SubType
          _live_operation_manager.AddHandpayLiveOperation(InputHandpay, Trx, Bralavia.LPS.OperationSubType.BasicHandPay, _insert_prize.VoucherHTML, _insert_prize.VoucherId);


          // OperationId is replaced by the id stored for the handpay under the matching subtype,
          // or under HandPayCancel when cancelling. The voucher and live operation rows below use
          // this id.
          if (regular_handpay)
          {
            OperationId = _live_operation_manager.GetInsertedHandpayOperationId(InputHandpay.HandpayId, InputHandpay.CancelHandpay ? Bralavia.LPS.OperationSubType.HandPayCancel : Bralavia.LPS.OperationSubType.HandPay, Trx);
          }
          else
          {
            OperationId = _live_operation_manager.GetInsertedHandpayOperationId(InputHandpay.HandpayId, InputHandpay.CancelHandpay ? Bralavia.LPS.OperationSubType.HandPayCancel : Bralavia.LPS.OperationSubType.BasicHandPay, Trx);
          }

          // After the reverse, element 0 is the last BasicHandPay cash-desk row returned for this
          // handpay id. That row is stamped with the final OperationId and the LPS voucher id.
          List<LiveOperationDto> liveOperationList = _live_operation_manager.GetByCondition(string.Format("lo_reference_id1 = {0} AND RTRIM(LTRIM(lo_operation_type)) = '{1}' AND RTRIM(LTRIM(lo_operation_subtype)) = '{2}'", InputHandpay.HandpayId, Bralavia.LPS.OperationType.CashDesk.ToString(), Bralavia.LPS.OperationSubType.BasicHandPay.ToString()), Trx);
          liveOperationList.Reverse();

          LiveOperationDto liveOps = liveOperationList.ToArray()[0];

          if (liveOps != null)
          {
            liveOps.OperationId = OperationId;
            liveOps.VoucherId = voucherIdLps;
            _live_operation_manager.Update(liveOps, Trx);
          }

          // Update the operationId of the handpay in the PromosToRedeem Dictionary in LPS
          UpdateOperationIdLPS(InputHandpay.HandpayId, OperationId, Trx);
          
        }

        if (_insert_prize != null)
        {
          // Saved only after any LiveOperation renumbering, so the voucher records the final
          // OperationId.
          if (!_insert_prize.Save(OperationId, Trx))
          {
            Log.Error("VoucherCardHandpay failed.");

            return false;
          }
        }
        
        // The tax base is the default, and it stays in use unless a progressive jackpot is
        // reported.
        _playable_base = InputHandpay.TaxBaseAmount;

        if (GeneralParam.GetBoolean("Progressives", "Enabled"))
        {
          if (InputHandpay.HandpayType == HANDPAY_TYPE.MANUAL || (int)InputHandpay.HandpayType == (int)WELVOLIA.Common.TITO.HandPayType.MANUAL_TAX_DEVOLUTION)
          {
            // For manual handpays tied to a progressive level from 1 to 32, the handpay amount is
            // reported as paid or cancelled on that progressive. Manual tax devolutions are
            // excluded, and a zero amount is not reported.
            if (InputHandpay.Level >= 1 && InputHandpay.Level <= 32 && InputHandpay.ProgressiveId > 0 && (int)InputHandpay.HandpayType != (int)WELVOLIA.Common.TITO.HandPayType.MANUAL_TAX_DEVOLUTION)
            {
              _playable_base = _handpay;
              if (_playable_base > 0 && !Progressives.ProgressiveJackpotPaid(InputHandpay.ProgressiveId, InputHandpay.Level, _playable_base, InputHandpay.TerminalId,
                                  InputHandpay.HandpayId, InputHandpay.CancelHandpay, Trx))
              {
                return false;
              }
            }
          }
        }

        // Hands the voucher back to the caller. It is null for TiTo cancellations.
        InputHandpay.Voucher = _insert_prize;

        if (UpdatePlaySessionId.HasValue)
        {
          // The related play session gets the handpay as devolution unless the insert reported the
          // cancel flag or this is a promotion redeem; in those cases it gets 0. A failure here is
          // only logged and the call still returns true.
          _devolution_amount = _handpay;
          if (_is_cancel_flag || OperationCode == OperationCode.PROMOTION_REDEEM )
          {
            _devolution_amount = 0;
          }

          if (!UpdatePlaySession(UpdatePlaySessionId.Value, _handpay, _devolution_amount, InputHandpay.HandpayType, Trx))
          {
            Log.Message("*** WCP_MsgEGMHandpays: Error occurred updating the related PlaySession the Handpay!  PlaySessionId: " + UpdatePlaySessionId);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // An exception after the initial setup is logged and leads to false. OperationId,
        // PlaySessionId and HandpayErrorMsg keep whatever values they held at that point.
        Log.Exception(_ex);
      }

      return false;
    }

  }
}
