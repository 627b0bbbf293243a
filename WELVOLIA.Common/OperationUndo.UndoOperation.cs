/*
 * Reverses a previously recorded account operation. Every database call runs on the caller's
 * SqlTransaction, and nothing here commits it. UndoOperation first checks that the operation can
 * be reversed, or in TPV force mode fetches it directly, and obtains an undo operation id. It then
 * builds reversing account and cashier movements, reverts mobile bank, cage stock, bank
 * transaction, promotion, tax, junket, ticket, credit line and threshold records, and can build
 * undo vouchers. The private helpers return their results through ref and out parameters; several
 * signal failure by clearing a shared continue flag, which the main method resets to true before
 * each call and checks afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using VoucherWorkMode = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.WorkMode;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    /// <summary>
    /// Returns true only when every step succeeds. On failure it returns false and Error carries
    /// the specific cause where one is known, otherwise Unknown. _undo_operation_id receives the
    /// new or reused undo id, and VoucherList holds the vouchers built when
    /// Input.GenerateVoucherForUndo is set. When CashEnoughRequired is false, an insufficient-cash
    /// result from the reversibility check does not stop the undo. Exceptions are logged and also
    /// produce false.
    /// </summary>
    public static Boolean UndoOperation (InputUndoOperation Input, Boolean UndoFromGUI, out ArrayList VoucherList, out UndoError Error, out Int64 _undo_operation_id, SqlTransaction Trx, Boolean UseTodayOpening = false, Boolean CashEnoughRequired = true, Int64 VoucherIdLps = 0)
    {
      StringBuilder _sb;
      AccountMovementsTable ac_MovTable;
      Currency _cards_price;
      Currency _undo_cards_price;
      MultiPromos.AccountBalance _ac_initial_balance;
      MultiPromos.AccountBalance _balance;
      Currency _ac_balance;
      Currency _ac_final_balance;
      Currency _ac_initial_balance_points;
      Currency _ac_final_balance_points;
      Currency _ac_sub_amount;
      Currency _ac_add_amount;
      Decimal _points_sy;
      Decimal _sub_amount;
      CashierMovementsTable cm_MovTable;
      Decimal _points;
      Boolean _card_paid;
      MultiPromos.PromoBalance _promo_balance = new MultiPromos.PromoBalance();
      MultiPromos.PromoBalance _total_promo_balance_to_cancel = new MultiPromos.PromoBalance();
      Currency _amount;
      Currency _amount_original;
      Currency _redeemable;
      Currency _promo_redeemable;
      String _isoCode;
      CurrencyExchangeType _currencyType;
      CurrencyIsoType _currency_iso_type;
      CancellableOperation _cancellable_operation;
      MultiPromos.AccountBalance _ac_pin_pad_addition;
      DataTable _table_pin_pad;
      // The out parameters are assigned up front so that every early return leaves them with
      // defined values.
      _undo_operation_id = 0;
      VoucherList = new ArrayList();
      TypeSplitsDto _splitConfiguration;
      AccountOperations.Operation _account_operation;
      CurrencyExchangeResult _chips_exchange_result;

      WELVOLIA.CommonA.Ticket _ticket;
      Int64 _orginal_account_id;
      Int64 _target_account_id;
      List<Int64> _ticketsList;

      _target_account_id = 0;
      _ticket = null;
      _ticketsList = new List<Int64>();
      String _orginal_track_data;
      ac_MovTable = null;
      _ac_initial_balance = MultiPromos.AccountBalance.Zero;
      _points = 0;

      // This starting currency and chip type is passed by ref to CheckIfOperationIsReversible,
      // which may replace it before CalculateValuesOperationWithPromo uses it.
      _currency_iso_type = new CurrencyIsoType (CurrencyExchange.GetNationalCurrency (), CurrencyExchangeType.CASINO_CHIP_RE);
      DataTable _cage_movements = null;
      CardData _card_data = null;

      Boolean _continue = true;
      DataTable dtAccountMovements;
      decimal _mobilebankAmount;
      Bralavia.Constants.Legacy.MBMovementType _mbMovementType;
      Bralavia.Constants.Legacy.CreditLines.CreditLineMovementType _credit_line_movement_code;

      TaxOnBillInUndo_DB _taxesUndoOperation = null;
      // Any later failure that does not set a more specific error reports Unknown.
      Error = UndoError.Unknown;
      _card_data = new CardData ();
      _sub_amount = 0;

      CreditLines.CreditLineActions _credit_actions;
      TerminalDraw.Persistence.TerminalDrawAccountEntity _terminal_draw_recharges = null;
      try
      {
        if (!Input.ForceUndoTPV)
        {
          // For these codes the current balance is not read, so _ac_initial_balance stays Zero and
          // _points stays 0 for the movement chain built further down.
          if (Input.CodeOperation != OperationCode.MB_DEPOSIT
              && Input.CodeOperation != OperationCode.MB_DEPOSIT_CARD_REPLACEMENT
              && Input.CodeOperation != OperationCode.MULTIPLE_BUCKETS_END_SESSION
              && Input.CodeOperation != OperationCode.MULTIPLE_BUCKETS_CASH_OUT_ERROR
              && Input.CodeOperation != OperationCode.MULTIPLE_BUCKETS_FOREIGN_CURRENCY_EXCHANGE
              && Input.CodeOperation != OperationCode.MULTIPLE_BUCKETS_CHIPS_PURCHASE_WITH_CASH_DEPOSIT
              && Input.CodeOperation != OperationCode.OB_CANCEL
              && Input.CodeOperation != OperationCode.OB_CLOSE
              && Input.CodeOperation != OperationCode.OB_UNDO_CLOSE
              && Input.CodeOperation != OperationCode.OB_UNDO_CANCEL
              && Input.CodeOperation != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION_BANK_CARD_PRIVATE
              && Input.CodeOperation != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION)
          {
            // With bank transaction refunds enabled, the balance is read only when the card has a
            // positive account id.
            if (!WELVOLIA.CommonA.Misc.IsBankTransRefundEnabled() || Input.CardData.AccountId > 0)
            {
              // Adding a zero balance and zero points yields the account's current balance and
              // points within Trx; these become the starting values of the reversing movement
              // chain.
              if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance (Input.CardData.AccountId, MultiPromos.AccountBalance.Zero, 0, out _ac_initial_balance, out _points, Trx))
              {
                return false;
              }
            }
          }

          // Get Pending Terminal Draw Recharges and their related Games
          if (Input.CodeOperation == OperationCode.CASH_IN)
          {
            // These pending recharges are kept until the devolution amount is computed, where a
            // single game with a single recharge changes the amount returned.
            if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.GetPendingTerminalDrawRechargesByOperationId(Input.OperationIdForUndo, out _terminal_draw_recharges, Trx))
            {
              Log.Error(String.Format("Error in GetPendingTerminalDrawRechargesByOperationId. AccountId:{0}, Operation:{1}", Input.CardData.AccountId.ToString(), Input.OperationIdForUndo.ToString()));

              return false;
            }
          }

          // The flag passed is the inverse of CashEnoughRequired, so the check is told when
          // insufficient cash may be tolerated. _continue, _sub_amount, _account_operation and
          // _ticketsList are all filled by this call.
          CheckIfOperationIsReversible (Input, ref Error, Trx, ref _currency_iso_type, ref _target_account_id, ref _ticketsList, ref _continue, out _sub_amount, out _account_operation, !CashEnoughRequired, UseTodayOpening);

          // InsuficientCash aborts only when cash is required; any other stop reason arrives
          // through _continue.
          if ((Error == UndoError.InsuficientCash && CashEnoughRequired) || !_continue)
          {
            return false;
          }
        }
        else
        {
          // Force case: Only to cancel an operation in the TPV
          if (!GetOperation (Input.CardData.AccountId, Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId, out _account_operation, Input.CodeOperation, Trx, UseTodayOpening))
          {
            // In force mode, failing to find the operation is the only reason this branch reports.
            Error = UndoError.NoReversibleOperations;

            return false;
          }
        }

        // The error is cleared here because a tolerated InsuficientCash from the check must not be
        // reported by a later, unrelated failure.
        Error = UndoError.Unknown;

        // An OperationId of zero means the caller has not created the undo operation yet, so one
        // is inserted. A non-zero value is reused as the undo id.
        if (Input.OperationId == 0)
        {
          // Insert Undo Operation
          if (!DB_InsertUndoOperation (_account_operation, Input.CashierSessionInfo.CashierSessionId, out _undo_operation_id, Trx, Input.CashierSessionInfo.VenueId))
          {
            return false;
          }
        }
        else
        {
          _undo_operation_id = Input.OperationId;
        }

        // For card operations with pin pad enabled, an undo pin pad row is created for the
        // original control number and then linked to the undo operation id.
        if (WELVOLIA.CommonA.Misc.IsPinPadEnabled () && Input.IsCardOperation)
        {
          String _control_number;
          _control_number = WELVOLIA.Common.PinPad.PinPadTransactions.GetControlNumberByOperationId (_account_operation.OperationId, Trx);

          // Insert Undo PinPad.
          WELVOLIA.Common.PinPad.PinPadTransactions.InsertToUndoPinPad(_control_number, PinPadType.NONE, String.Empty, 0, Trx);

          // Update Undo PinPad
          WELVOLIA.Common.PinPad.PinPadTransactions.UpdateUndoPinpadByControlNumber (_control_number, _undo_operation_id, Trx);
        }

        // The undo id is written back on Input so that the caller and any helper that receives
        // Input can see it.
        Input.OperationIdOfUndo = _undo_operation_id;

        // Read Account Movements && Calculate Initial/Final Balance
        _ac_balance = (Currency)_ac_initial_balance.TotalBalance;
        // The point counters start from the points read earlier; the money counter, assigned just
        // above, starts from the total balance.
        _ac_initial_balance_points = _points;
        _ac_final_balance_points = 0;
        _ac_final_balance = 0;
        _ac_sub_amount = 0;
        _ac_add_amount = 0;
        _card_paid = false;

        // The cancellable operation's Balance can be adjusted while movements are read (for
        // CASH_OUT and CHIPS_SALE), and it later supplies the redeemable amounts used for
        // devolution.
        _cancellable_operation = SetCancellableOperationInformation(_account_operation);
        // Reversing account movements are built unless bank refunds are enabled and the caller
        // asked for no account movements. In that case an empty table is used, and the original
        // account id of zero flows into the rounding chips update.
        if (!WELVOLIA.CommonA.Misc.IsBankTransRefundEnabled() || Input.GenerateAccountMovements)
        {
          ReadAccountMovementWithoutPromo(Input, Trx, _undo_operation_id, _cancellable_operation, ref _ac_balance, ref _ac_final_balance, ref _ac_initial_balance_points, ref _ac_final_balance_points, ref _ac_sub_amount, ref _ac_add_amount, _account_operation,
            ref _card_paid, out _sb, out _cards_price, out ac_MovTable, out _orginal_track_data, out _orginal_account_id);
          // The track data and account id come from the first original movement that had track
          // data.
          ac_MovTable.SetAccountTrackData(_orginal_account_id, _orginal_track_data);
        }
        else
        {
          ac_MovTable = new AccountMovementsTable(Input.CashierSessionInfo);
          _orginal_account_id = 0;
        }

        // Besides inserting the reversing cashier movements, this produces the chips exchange
        // result, the undone card price and the cage movements that later steps consume.
        if (!DB_InsertUndoCashierMovements(Input, _undo_operation_id, Input.CashierSessionInfo, Input.ForceUndoTPV, out _chips_exchange_result, out _undo_cards_price, out _cage_movements, Trx))
        {
          return false;
        }

        // Cage stock is corrected only for non-GUI undos when the cage runs in automatic mode with
        // stock control.
        if (!UndoFromGUI && Cage.IsCageAutoMode () && Cage.IsCageAutoModeCageStock ())
        {
          if (!MexicoRoute.CageStock.UpdateUndoCageStock (_cage_movements, Trx))
          {
            Log.Error ("Error in UpdateUndoCageStock()");

            return false;
          }
        }

        if (!DB_InsertUndoBankTransactionMovement(Input.OperationIdForUndo, _undo_operation_id, Trx))
        {
          return false;
        }

        // Mobile bank movements are reversed for mobile bank cash-ins and deposits. Only a deposit
        // also undoes the mobile bank deposit itself, using the amount and movement type returned
        // here.
        if (Input.CodeOperation == OperationCode.MB_CASH_IN || Input.CodeOperation == OperationCode.MB_DEPOSIT)
        {
          if (!DB_InsertUndoMobileBankMovements(Input.OperationIdForUndo, _undo_operation_id, Input.CashierSessionInfo, out _mobilebankAmount, out _mbMovementType, Trx))
          {
            return false;
          }

          if(Input.CodeOperation == OperationCode.MB_DEPOSIT && !MobileBank.DB_MBUndoDeposit(Input.MBCardData, Input.CashierSessionInfo, _mobilebankAmount, _mbMovementType, Trx))
          {
            return false;
          }
        }

        // For RETENTION, _amount becomes the non-redeemable part, while _amount_original always
        // keeps the operation's full amount.
        UndoCashierBalance(_account_operation, out _amount, out _amount_original, out _isoCode, out _currencyType);        

        _continue = true;
        // The session's total sold figure is reduced by _amount for the sale-type codes listed in
        // the helper.
        UpdateTotalSoldValue (Input, Trx, ref _amount, _account_operation, ref _continue);
        if (!_continue)
        {
          return false;
        }

        CheckIfWasCurrencyExchange (ref _amount, ref _isoCode, ref _currencyType, _account_operation, _chips_exchange_result);

        // This table collects the cashier movements added by promotion cancellation; it is saved
        // only after those rows have been added.
        cm_MovTable = new CashierMovementsTable (Input.CashierSessionInfo);

        // These accumulators are filled by CalculateValuesOperationWithPromo.
        // _missing_promo_redeemable is later subtracted when the maximum devolution is recomputed.
        _ac_pin_pad_addition = new MultiPromos.AccountBalance();
        _table_pin_pad = new DataTable();
        Currency _account_retentions_redeemable = 0;
        Currency _missing_promo_redeemable = 0;
        Currency _account_jackpot_redeemable = 0;
        Currency _pin_pad_principal_amount = 0;
        Currency _pin_pad_extra_amount = 0;

        _continue = true;
        // This call produces _ac_pin_pad_addition, the balance delta that is applied to the
        // account next, and _table_pin_pad, the promotion rows that CancelPromotions reverses.
        CalculateValuesOperationWithPromo (Input, Trx, _ac_initial_balance, _currency_iso_type, _cancellable_operation, ref _ac_pin_pad_addition, ref _table_pin_pad, ref _total_promo_balance_to_cancel,
          _account_operation, _target_account_id, _cage_movements, ref _undo_cards_price, ref _continue, ref _account_retentions_redeemable, ref _missing_promo_redeemable, ref _account_jackpot_redeemable, ref _pin_pad_principal_amount, ref _pin_pad_extra_amount);
              
        if (!_continue)
        {
          return false;
        }

        // Update account balance
        if (!WELVOLIA.Common.TITO.Utils.IsTitoMode() ||  Input.TransferToTerminalOperation || (WELVOLIA.Common.TITO.Utils.IsMico2() && Input.UpdateBalanceMICO))
        {
          // The account balance is not touched for mobile bank deposits, chips sales, OB
          // operations or institution commissions.
          if (_account_operation.Code != OperationCode.MB_DEPOSIT &&
              _account_operation.Code != OperationCode.MB_DEPOSIT_CARD_REPLACEMENT &&
              _account_operation.Code != OperationCode.CHIPS_SALE &&
              _account_operation.Code != OperationCode.OB_CANCEL &&
              _account_operation.Code != OperationCode.OB_CLOSE &&
              _account_operation.Code != OperationCode.OB_UNDO_CLOSE &&
              _account_operation.Code != OperationCode.OB_UNDO_CANCEL &&
              _account_operation.Code != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION_BANK_CARD_PRIVATE &&
              _account_operation.Code != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION)
          {
            String _error_str = "";
            // Failures caused by insufficient promotional redeemable or non-redeemable credit are
            // mapped to specific errors by matching text in the returned message; any other
            // failure keeps Unknown.
            if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance (_account_operation.AccountId, _ac_pin_pad_addition, out _balance, Trx, out _error_str))
            {
              if (_error_str.Contains("NotEnoughPromoRedeemable"))
              {
                Error = UndoError.InsuficientPromoRE;
              }
              else if (_error_str.Contains("NotEnoughPromoNotRedeemable"))
              {
                Error = UndoError.InsuficientPromoNR;
              }
              
              return false;
            }

            // Pending terminal draw recharges for the original operation are deleted once the
            // balance has been updated successfully.
            if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() || CashDeskDraw.RelatedDeviceDraw(Input.CashierSessionInfo) != Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.NONE)
            {
              // Delete Terminal Draw Recharges After AcountBalanceUpdate
              if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByOperationId(_account_operation.OperationId, Trx))
              {
                return false;
              }
            }
          }                                               
        }

        // Promotions are cancelled for every code except the OB and institution commission
        // operations.
        if (Input.CodeOperation != OperationCode.OB_CANCEL
          && Input.CodeOperation != OperationCode.OB_CLOSE
          && Input.CodeOperation != OperationCode.OB_UNDO_CLOSE
          && Input.CodeOperation != OperationCode.OB_UNDO_CANCEL
          && Input.CodeOperation != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION_BANK_CARD_PRIVATE
          && Input.CodeOperation != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION)
        {
          _continue = true;
          // Promotion reversals add their rows to ac_MovTable and cm_MovTable, so this must run
          // before either table is saved.
          CancelPromotions(Trx, _undo_operation_id, ac_MovTable, cm_MovTable, _table_pin_pad, ref _promo_balance, _account_operation, ref _continue, out _balance, out _points_sy);
          if (!_continue)
          {
            return false;
          }
        }

        // This deletion runs whether or not the balance branch above ran, covering operations
        // whose balance was not updated.
        if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() || CashDeskDraw.RelatedDeviceDraw(Input.CashierSessionInfo) != Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.NONE)
        {
          // Delete Terminal Draw Recharges If Promotions to cancel was not needed
          if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByOperationId(_account_operation.OperationId, Trx))
          {
            return false;
          }
        }

        // Update Rounding Sale Chips
        if (!UpdateUndoRoundingSaleChips(_cage_movements, _orginal_account_id, Trx))
        {
          return false;
        }

        if (Input.CodeOperation != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION_BANK_CARD_PRIVATE
            && Input.CodeOperation != OperationCode.INSTITUTIONS_AND_ENTERPRISES_COMMISSION)
        {
          // The tax undo is built before the movement tables are saved but is saved only after
          // them. Institution commission operations skip it and leave it null.
          _taxesUndoOperation = new TaxOnBillInUndo_DB((Int32)_account_operation.OperationId, (Int32)_undo_operation_id);
          if (!_taxesUndoOperation.Retrieved)
          {
            return false;
          }
        }

        // The account and cashier movement tables are written only here, after every step that
        // adds rows to them.
        if (!ac_MovTable.Save (Trx))
        {
          return false;
        }
        if (!cm_MovTable.Save (Trx))
        {
          return false;
        }

        if (_taxesUndoOperation != null)
        {
          if (!_taxesUndoOperation.Save(Trx))
          {
            return false;
          }
        }

        // The original operation is marked as undone only after all reversing records have been
        // saved.
        if (!DB_MarkAsUndone (Input.OperationIdForUndo, _undo_operation_id, Trx))
        {
          return false;
        }

        ISplitController _split_controller = new SplitController(Log.GetLogger());
        // The split parameters decide, through PrizeCoupon, how the devolution amount is derived.
        var _respose = _split_controller.SplitBusinessLogic.ReadSplitParameters();
        if (!_respose.Success)
        {
          return false;
        }

        _splitConfiguration = _respose.DataOut;

        if (!Junkets.JunketsCommissionsMovements.UndoSave(Input.OperationIdForUndo, Trx))
        {
          return false;
        }

        // The devolution amount starts from the cancellable balance's redeemable part, as adjusted
        // during the movement read.
        _redeemable = (Currency)_cancellable_operation.Balance.Redeemable;
        _promo_redeemable = (Currency)_cancellable_operation.Balance.PromoRedeemable;
        _amount = _redeemable;

        // Without prize coupons, and unless the original operation was CASH_IN_SPLIT2, the
        // original operation amount is used instead. With the cashier cash-in tax enabled it
        // becomes redeemable plus promotional redeemable, so 100 plus 20 gives 120.
        if (!_splitConfiguration.PrizeCoupon && _account_operation.Code != OperationCode.CASH_IN_SPLIT2)
        {
          _amount = _amount_original;

          if (Tax.SpecialTaxes.BillIn.IsCashierCashInTaxEnabled())
          {
            _amount = _redeemable + _promo_redeemable;
          }

          if (Input.CodeOperation == OperationCode.CASH_IN)
          {
            // With exactly one game holding one recharge, the amount is the redeemable part plus
            // that recharge's cash-in minus its rebet. For example, 100 + (50 - 10) gives 140.
            if (_terminal_draw_recharges != null && _terminal_draw_recharges.Games.Count == 1 && _terminal_draw_recharges.Games[0].Recharges.Count == 1)
            {
              _amount = _redeemable;
              _amount = _amount + (_terminal_draw_recharges.Games[0].Recharges[0].AmountTotalCashIn - _terminal_draw_recharges.Games[0].Recharges[0].AmountReBet);
            }
            else
            {
              // Otherwise the split B amount already played in terminal draws is added to the
              // amount.
              Currency _split_b_played = 0;
              if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.GetTerminalDrawRechargesSplitBPlayedByOperationId(Input.CardData.AccountId, Input.OperationIdForUndo, out _split_b_played, Trx))
              {
                Log.Error(String.Format("Error in GetTerminalDrawRechargesSplitBPlayedByOperationId. AccountId:{0}, Operation:{1}", Input.CardData.AccountId.ToString(), Input.OperationIdForUndo.ToString()));

                return false;
              }
              _amount = _amount + _split_b_played;
            }
          }
        }

        _continue = true;
        // Recomputes the card's maximum devolution from the final _amount and the missing
        // promotional redeemable.
        CalculateRemainigDevolution(Input, Trx, ref _amount, _account_operation, _card_paid, ref _continue, ref _missing_promo_redeemable);
        if (!_continue)
        {
          return false;
        }

        _continue = true;
        if (Input.CancelMethod == BankCardCancelMethod.STANDARD)
        {
          // The ticket list is reloaded from the original operation, replacing the list filled by
          // the reversibility check, and only the standard cancel method discards tickets.
          WELVOLIA.CommonA.Ticket.DB_GetTicketsFromOperation(Input.OperationIdForUndo, out _ticketsList, Trx, 0);
          CancelTickets(Input, Trx, _account_operation, ref _ticket, _ticketsList, ref _continue);
        }
        
        if (!_continue)
        {
          return false;
        }

        // process CreditLine
        dtAccountMovements = ac_MovTable.getTable();
        //Si la operación trae aplicado Credit_Line_Marker revierte el credit_line_movement
        CardData.DB_CardGetAllData(_account_operation.AccountId, _card_data);

        // The credit line is reverted only when the reversing account movements carry a credit
        // line marker.
        if (_card_data.CreditLineData.HasGetMarker(dtAccountMovements))
        {
          //si la cantidad de spent a revertir es menor a la cantidad aceptada no se revierte
          if (_card_data.CreditLineData.SpentAmount - _account_operation.Amount.Decimal < 0)
          {
            return false;
          }

          if (!_card_data.CreditLineData.UpdateSpent(_card_data.CreditLineData.SpentAmount - _account_operation.Amount.Decimal, Trx))
          {
            return false;
          }
        
          // Chips sales use the voucher variant of the unmark movement type; every other code uses
          // the plain one.
          if (Input.CodeOperation == OperationCode.CHIPS_SALE)
          {
            _credit_line_movement_code = Bralavia.Constants.Legacy.CreditLines.CreditLineMovementType.UnMark_SpentUsed_vouchers;
          }
          else
          {
            _credit_line_movement_code = Bralavia.Constants.Legacy.CreditLines.CreditLineMovementType.UnMark_SpentUsed;
          }
         
          // The credit line actions use the negated operation amount, so the spent amount moves
          // back by the same value subtracted above.
          if (!WELVOLIA.Common.CreditLines.CreditLine.CreateCreditLineActions(_card_data, -_account_operation.Amount.Decimal, Input.CashierSessionInfo, _credit_line_movement_code, null, out _credit_actions))
          {
            return false;
          }

          if (!WELVOLIA.Common.CreditLines.CreditLinesBusinessLogic.CreateCreditLineMovementsByActionType(_credit_actions, _undo_operation_id, Trx))
          {
            return false;
          }
        }

        //Roll back the Thresholds balance
        if (!UndoThresholdOperation(Input.OperationIdForUndo, _undo_operation_id, Trx))
        {
          return false;
        }

        // Vouchers are built last so they reflect every change made within the transaction.
        if (Input.GenerateVoucherForUndo)
        {
          VoucherBuilderUndoOperationDto voucherParmeters = new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherBuilderUndoOperationFactory().Create(_undo_operation_id, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Print, Input.CodeOperation, Input.OperationIdForUndo, _account_operation.Code, Trx);

          // With the local payment system installed, the exploit-data thread reuses the caller's
          // voucher id, and prefix updates use the LKC work mode. Otherwise the factory defaults
          // are kept.
          if (LocalPaymentSystem.Installed)
          {
            if (LocalPaymentSystem.IsExploitDataThread)
            {
              voucherParmeters.WorkMode = VoucherWorkMode.EXPLOIT_DATA_THREAD;
              voucherParmeters.VoucherId = VoucherIdLps;
            }
            else if(Input.CodeOperation.Equals(OperationCode.UPDATE_PREFIX))
            {
              voucherParmeters.WorkMode = VoucherWorkMode.LKC_OPERATION;
            }
          }
          VoucherList = VoucherBuilder.UndoOperation(voucherParmeters, Trx);
        }

        // For chips stock changes the undo id is also written to Input.OperationId for the caller.
        if ( Input.CodeOperation == OperationCode.CHIPS_CHANGE_STOCK )
        {
          Input.OperationId = _undo_operation_id;
        }

        return true;
      }
      catch (Exception ex)
      {
        // After an exception the method falls through to false, and Error keeps whatever value it
        // had when the exception occurred.
        Log.Exception (ex);
      }

      return false;
    } // UndoOperation

    #region Private Methods

    /// <summary>
    /// For the listed sale and exchange codes, when a chips exchange result exists, its incoming
    /// amount, currency code and type replace the given values. In every listed case the amount is
    /// then negated, so 100 becomes -100. Other codes leave all three values unchanged.
    /// </summary>
    private static void CheckIfWasCurrencyExchange(ref Currency Amount, ref String IsoCode, ref CurrencyExchangeType CurrencyType, AccountOperations.Operation AccountOperation, CurrencyExchangeResult ExchangeResult)
    {
      if (AccountOperation.Code == OperationCode.CASH_IN
        || AccountOperation.Code == OperationCode.CHIPS_SALE_WITH_RECHARGE
        || AccountOperation.Code == OperationCode.PROMOTION
        || AccountOperation.Code == OperationCode.CASH_IN_SPLIT2
        || AccountOperation.Code == OperationCode.CHIPS_PURCHASE
        || AccountOperation.Code == OperationCode.CURRENCY_EXCHANGE
        || AccountOperation.Code == OperationCode.CHIPS_SALE)
      {
        if (ExchangeResult != null)
        {
          Amount = ExchangeResult.InAmount;
          IsoCode = ExchangeResult.InCurrencyCode;
          CurrencyType = ExchangeResult.InType;
        }
        Amount = -Amount;
      }
    }

    /// <summary>
    /// For sale-type codes the session's TOTAL sales limit counter receives the negated amount, so
    /// an amount of 300 reduces it by 300. For RETENTION, the amount is the non-redeemable part
    /// chosen by UndoCashierBalance. The flag is only ever cleared, never set.
    /// </summary>
    private static void UpdateTotalSoldValue(InputUndoOperation Input, SqlTransaction Trx, ref Currency Amount, AccountOperations.Operation AccountOperation, ref Boolean ContinueOperations)
    {
      if (AccountOperation.Code == OperationCode.CHIPS_SALE
        || AccountOperation.Code == OperationCode.RETENTION
        || AccountOperation.Code == OperationCode.CASH_IN
        || AccountOperation.Code == OperationCode.CHIPS_SALE_WITH_RECHARGE
        || AccountOperation.Code == OperationCode.PROMOTION
        || AccountOperation.Code == OperationCode.CASH_IN_SPLIT2)
      {
        if (!Cashier.UpdateSessionTotalSold(Input.CashierSessionInfo, Input.CashierSessionInfo.CashierSessionId, Input.CashierSessionInfo.UserId, Bralavia.Constants.Legacy.SalesLimitType.TOTAL, -Amount, Trx))
        {
          ContinueOperations = false;
        }
      }
    }

    /// <summary>
    /// Both amounts start as the operation amount, with an empty ISO code and the plain currency
    /// type. Only RETENTION replaces the first amount with the non-redeemable part.
    /// </summary>
    private static void UndoCashierBalance(AccountOperations.Operation AccountOperation, out Currency Amount, out Currency OperationAmount, out String IsoCode, out CurrencyExchangeType CurrencyType)
    {
      IsoCode = "";
      CurrencyType = CurrencyExchangeType.CURRENCY;
      OperationAmount = AccountOperation.Amount;
      Amount = OperationAmount;

      // In RETENTION operation Non Redeemable must be counted as substracted.
      if (AccountOperation.Code == OperationCode.RETENTION)
      {
        Amount = AccountOperation.NonRedemable;
      }
    }

    /// <summary>
    /// Each ticket is loaded and discarded in turn. A failed discard clears the flag but does not
    /// stop the loop, and Ticket ends holding the last ticket loaded.
    /// </summary>
    private static void CancelTickets(InputUndoOperation Input, SqlTransaction Trx, AccountOperations.Operation AccountOperation, ref WELVOLIA.CommonA.Ticket Ticket, List<Int64> TicketsList, ref Boolean ContinueOperations)
    {
      if (TicketsList.Count > 0)
      {
        foreach (Int64 _ticket_id in TicketsList)
        {
          Ticket = WELVOLIA.CommonA.Ticket.LoadTicket(_ticket_id);

          if (!WELVOLIA.CommonA.Ticket.Cashier_TicketDiscard(Ticket, Input.CashierSessionInfo.TerminalId, AccountOperation.AccountId, Trx))
          {
            ContinueOperations = false;
          }
        }
      }
    }

    /// <summary>
    /// Only the listed codes update the stored maximum devolution; mobile bank cash-ins count only
    /// when terminal draws are enabled. For a CASH_IN undo the result is MaxDevolution minus Amount
    /// minus the missing promotional redeemable, floored at zero: 500 - 200 - 50 gives 250, and an
    /// amount of 600 gives 0. CHIPS_PURCHASE adds the amount instead, and the other listed codes
    /// store 0.
    /// </summary>
    private static void CalculateRemainigDevolution(InputUndoOperation Input, SqlTransaction Trx, ref Currency Amount, AccountOperations.Operation AccountOperation, Boolean CardPaidUndone, ref Boolean ContinueOperations, ref Currency MissingPromoRedeemable)
    {
      Decimal _max_devolution;

      _max_devolution = 0;
      if (AccountOperation.Code == OperationCode.CASH_IN
         || AccountOperation.Code == OperationCode.PROMOTION
         || AccountOperation.Code == OperationCode.CASH_IN_SPLIT2
         || AccountOperation.Code == OperationCode.RETENTION
         || AccountOperation.Code == OperationCode.CURRENCY_EXCHANGE
         || AccountOperation.Code == OperationCode.CHIPS_PURCHASE
         || (AccountOperation.Code == OperationCode.MB_CASH_IN && WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
      )
      {
        if (Input.CodeOperation == OperationCode.CASH_IN
          || (AccountOperation.Code == OperationCode.MB_CASH_IN && WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled()))
        {
          _max_devolution = Math.Max((Decimal)0, (Decimal)Input.CardData.MaxDevolution - (Decimal)Amount - (Decimal)MissingPromoRedeemable);
        }

        if (AccountOperation.Code == OperationCode.CHIPS_PURCHASE)
        {
          _max_devolution = (Decimal)Input.CardData.MaxDevolution + (Decimal)Amount;
        }

        if (!DB_UpdateMaxDevolution(AccountOperation.AccountId, Input.OperationIdForUndo, _max_devolution, CardPaidUndone, Trx))
        {
          ContinueOperations = false;
        }
      }
    }

    /// <summary>
    /// Every promotion row is reversed into the shared movement tables. PromoBalance ends with the
    /// value from the last row, or keeps the caller's value when there are no rows. The account is
    /// then re-read with a zero delta to obtain its final balance and points, except for mobile
    /// bank deposits.
    /// </summary>
    private static void CancelPromotions(SqlTransaction Trx, Int64 UndoOperationId, AccountMovementsTable ac_MovTable, CashierMovementsTable cm_MovTable,
      DataTable dt_AccountPromotions, ref MultiPromos.PromoBalance PromoBalance,
      AccountOperations.Operation AccountOperation, ref Boolean ContinueOperations, out MultiPromos.AccountBalance ac_FinBalance, out Decimal FinPoints)
    {
      ac_FinBalance = new MultiPromos.AccountBalance();
      FinPoints = 0;
      //Undo All Promotions made in this operation. Promotions returns balance.
      foreach (DataRow _row in dt_AccountPromotions.Rows)
      {
        AccountPromotion.Trx_UndoPromotion(_row, ac_MovTable, cm_MovTable, "", UndoOperationId, out PromoBalance, Trx);
      }

      if (AccountOperation.Code != OperationCode.MB_DEPOSIT && AccountOperation.Code != OperationCode.MB_DEPOSIT_CARD_REPLACEMENT)
      {
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountOperation.AccountId, MultiPromos.AccountBalance.Zero, decimal.Zero, out ac_FinBalance, out FinPoints, Trx))
        {
          ContinueOperations = false;
        }
      }
    }

    /// <summary>
    /// Reads the original operation's account movements in id order, leaving out promotion and
    /// promotion-cancel types. It adds a negated movement for each one while chaining the running
    /// money or point balance from one row to the next. It also captures the first track data, a
    /// card price and a card-paid flag, and adjusts the cancellable balance for CASH_OUT and
    /// CHIPS_SALE.
    /// </summary>
    private static void ReadAccountMovementWithoutPromo(InputUndoOperation Input, SqlTransaction Trx, Int64 UndoOperationId, CancellableOperation CancellableOperation, ref Currency InitialBalance, ref Currency FinalBalance, ref Currency InitialBalancePoints, ref Currency FinalBalancePoints, ref Currency SubAmount, ref Currency AddAmount, AccountOperations.Operation AccountOperation, ref Boolean CardPaidUndone, out StringBuilder _sb, out Currency CardPrice, out AccountMovementsTable ac_MovTable, out String OriginalTrackData, out Int64 OriginalAccountId)
    {
      MovementType _mov_type;
      // These terminal draw values are read once, before the query, and are used for the handpay
      // cancellation adjustment and to choose the query's shape.
      Boolean _terminal_draw_played = CheckIfTerminalDrawIsPlayed(Trx, CancellableOperation.OperationId);
      Decimal _terminal_draw_played_bet = GetBetOfTerminalDraw(Trx, CancellableOperation.OperationId);
      Int32 _terminal_draw_prize_type = GetPrizeTypeOfTerminalDraw(Trx, CancellableOperation.OperationId);


      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   AM_MOVEMENT_ID                                                                      ");
      _sb.AppendLine("         , AM_ACCOUNT_ID                                                                       ");
      _sb.AppendLine("         , AM_TYPE                                                                             ");
      _sb.AppendLine("         , AM_SUB_AMOUNT                                                                       ");

      // For the won-price-minus-bet prize type, cash-in rows have the won amount of the account's
      // most recent IN_GAME_UP play session added to their add amount.
      if (_terminal_draw_prize_type == (Int32)TerminalDrawPrizeType.WONPRICE_MINUS_BET)
      {
        _sb.AppendLine("        , CASE WHEN AM_TYPE = @pAMCashIn THEN                                                ");
        _sb.AppendLine("          (SELECT TOP 1 PS_WON_AMOUNT                                                        ");
        _sb.AppendLine("             FROM PLAY_SESSIONS                                                              ");
        _sb.AppendLine("            WHERE PS_ACCOUNT_ID = @pAccountId                                                ");
        _sb.AppendLine("              AND PS_TYPE = @pPSType                                                         ");
        _sb.AppendLine("         ORDER BY PS_STARTED DESC                                                            ");
        _sb.AppendLine("          )   + AM_ADD_AMOUNT                                                                ");
        _sb.AppendLine("          ELSE AM_ADD_AMOUNT                                                                 ");
        _sb.AppendLine("          END AS AM_ADD_AMOUNT                                                               ");
      }
      else
      {
        _sb.AppendLine("         , AM_ADD_AMOUNT                                                                       ");
      }

      _sb.AppendLine("         , AM_TRACK_DATA                                                                       ");
      // The details column is coalesced to an empty string so it can be read as a string without a
      // null check.
      _sb.AppendLine("         , ISNULL(AM_DETAILS, '')                                                              ");
      _sb.AppendLine("    FROM   ACCOUNT_MOVEMENTS WITH(INDEX(IX_am_operation_id))                                   ");
      _sb.AppendLine("   WHERE   AM_OPERATION_ID      = @pOperationId                                                ");

      if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
      {
        _sb.AppendLine("   AND   AM_TYPE NOT IN (@pPromoNotRedeem, @PromotionPoint, @pCancelPromoNotRedeem, @pCancelPromoRedeem, @pCancelPromotionPoint)");
      }
      else
      {
        _sb.AppendLine("   AND   AM_TYPE NOT IN (@pPromoNotRedeem, @PromotionPoint, @pCancelPromoNotRedeem, @pCancelPromoRedeem, @pCancelPromotionPoint)");
      }

      _sb.AppendLine("ORDER BY   AM_MOVEMENT_ID ASC                                                                  ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = AccountOperation.OperationId;
        _cmd.Parameters.Add("@pPromoNotRedeem", SqlDbType.Int).Value = MovementType.PromoNotRedeemable;
        _cmd.Parameters.Add("@PromotionPoint",  SqlDbType.Int).Value = MovementType.Promotion_Points;
        _cmd.Parameters.Add("@pCancelPromoNotRedeem", SqlDbType.Int).Value = MovementType.CancelPromoNotRedeemable;
        _cmd.Parameters.Add("@pCancelPromoRedeem", SqlDbType.Int).Value = MovementType.CancelPromoRedeemable;
        _cmd.Parameters.Add("@pCancelPromotionPoint", SqlDbType.Int).Value = MovementType.Cancel_Promotion_Points;
        if (_terminal_draw_prize_type == (Int32)TerminalDrawPrizeType.WONPRICE_MINUS_BET)
        {
          _cmd.Parameters.Add("@pCashInType", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_IN;
          _cmd.Parameters.Add("@pAMCashIn", SqlDbType.Int).Value = MovementType.CashIn;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Input.CardData.AccountId;
          _cmd.Parameters.Add("@pPSType", SqlDbType.Int).Value = PlaySessionType.IN_GAME_UP;
        }

        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          ac_MovTable = new AccountMovementsTable(Input.CashierSessionInfo);

          CardPrice = 0;
          OriginalAccountId = 0;
          OriginalTrackData = "";

          while (_reader.Read())
          {
            // Gift points operations scale both amounts by m_gtt_amount_percentage and round them
            // to two decimals; for a factor of 0.5, 10.00 would become 5.00.
            if (AccountOperation.Code == OperationCode.GIFT_NRC_POINTS )
            {
              SubAmount = Math.Round(_reader.GetDecimal(3) * m_gtt_amount_percentage, 2);
              AddAmount = Math.Round(_reader.GetDecimal(4) * m_gtt_amount_percentage, 2);
            }
            else
            { 
              SubAmount = _reader.GetDecimal(3);
              AddAmount = _reader.GetDecimal(4);
            }           

            _mov_type = (MovementType)_reader.GetInt32(2);
            //Get first time only the Original data from Account movements table
            if (String.IsNullOrEmpty(OriginalTrackData) && !_reader.IsDBNull(5))
            {
              OriginalTrackData = _reader.GetString(5);
              OriginalAccountId = _reader.GetInt64(1);
            }
            String _detail_message = _reader.GetString(6);

            switch (_mov_type)
            {
              // Cancellation and bingo movements chain points rather than money. With 100 points,
              // a sub of 20 and an add of 5, the chain moves to 115, and the reversing row records
              // -20 and -5.
              case MovementType.Cancellation:
              case MovementType.CallBingo:
                FinalBalancePoints = InitialBalancePoints + SubAmount- AddAmount;

                ac_MovTable.Add(UndoOperationId, _reader.GetInt64(1), _mov_type, InitialBalancePoints, - SubAmount, - AddAmount, FinalBalancePoints, _detail_message);

                InitialBalancePoints = FinalBalancePoints;
                break;

              // The row's final balance is recorded as the negated add amount, and the running
              // balance is set to FinalBalance, which this case does not change.
              case MovementType.TerminalTransferCredit:
                //NO se añade el importe ya que solo se estan cancelando movimientos de promociones
                ac_MovTable.Add(UndoOperationId, _reader.GetInt64(1), _mov_type, InitialBalance, -SubAmount, -AddAmount, -AddAmount, _detail_message);

                InitialBalance = FinalBalance;
                break;
              // A transfer from a terminal leaves the running balance unchanged; only the negated
              // amounts are recorded.
              case MovementType.TransferFromTerminal:
                FinalBalance = InitialBalance;
                ac_MovTable.Add(UndoOperationId, _reader.GetInt64(1), _mov_type, InitialBalance, -SubAmount, -AddAmount, FinalBalance, _detail_message);
                break;

              default:

                if (_mov_type == MovementType.HandpayCancellation && _terminal_draw_played && (Decimal)SubAmount == _terminal_draw_played_bet)
                {
                  //When "Victoria menos apuesta" and Prize is lower than the Bet. Then AddAmount == SubAmount.
                  AddAmount.Decimal = SubAmount.Decimal;
                }

                // Undoing a movement reverses its effect on the balance. With 300 initially, an
                // add of 100 and a sub of 0, the new balance is 200.
                FinalBalance = InitialBalance + SubAmount - AddAmount;

                // May adjust the amounts, balances, card price and card-paid flag for this
                // movement type before the row is recorded.
                InitialCashInForChips(ref CardPrice, ref InitialBalance, ref FinalBalance, ref AddAmount, ref CardPaidUndone, _mov_type);

                ac_MovTable.Add(UndoOperationId, _reader.GetInt64(1), _mov_type, InitialBalance, -SubAmount, -AddAmount, FinalBalance, _detail_message);

                InitialBalance = FinalBalance;

                break;
            }

            // For cash-outs, final balance movements move their sub amount back into the
            // promotional redeemable or redeemable part that will be returned.
            if (AccountOperation.Code == OperationCode.CASH_OUT)
            {
              switch (_mov_type)
              {
                case MovementType.FinalBalanceOut:
                  CancellableOperation.Balance.PromoRedeemable += SubAmount;
                  break;
                case MovementType.FinalBalanceIn:
                  CancellableOperation.Balance.Redeemable += SubAmount;
                  break;
                default:
                  break;
              }
            }

            // For chips sales, TITO previous-balance and credit-add movements reduce the
            // redeemable part, while previous non-redeemable movements raise it by their add
            // amount.
            if (AccountOperation.Code == OperationCode.CHIPS_SALE)
            {
              switch (_mov_type)
              {
                case MovementType.PreviousBalanceOnTito:
                  CancellableOperation.Balance.Redeemable -= SubAmount;
                  break;
                case MovementType.ChipsSaleToCreditAdd:
                  CancellableOperation.Balance.Redeemable -= SubAmount;
                  break;
                case MovementType.PreviousUnRedeemableOnTito:
                  CancellableOperation.Balance.Redeemable += AddAmount;
                  break;
                default:
                  continue;
              }
            }
          }
        }
      }

    }

    /// <summary>
    /// Returns true when a cash desk draw row exists for the given operation id; the caller passes
    /// the id of the operation being undone. When dealer ticket validation is enabled, only rows
    /// with a terminal count. ExecuteScalar yields null when no row matches.
    /// </summary>
    private static Boolean CheckIfTerminalDrawIsPlayed(SqlTransaction Trx, Int64 UndoOperationId)
    {
      StringBuilder _sql_query;
      
      _sql_query = new StringBuilder();
      _sql_query.AppendLine("  SELECT   1                                              ");
      _sql_query.AppendLine("    FROM   CASHDESK_DRAWS                                 ");
      _sql_query.AppendLine("   WHERE   CD_OPERATION_ID      = @pOperationId           ");
      if (GamingTableBusinessLogic.IsEnableCashDeskDealerTicketsValidation())
      {
        _sql_query.AppendLine("   AND   CD_TERMINAL IS NOT NULL           ");
      }

      using (SqlCommand _cmd = new SqlCommand(_sql_query.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = UndoOperationId;
                                        
        if (_cmd.ExecuteScalar() != null)
        {
          return true;
        }
      }

      return false;
    }


    #endregion Private Methods
  }
}
