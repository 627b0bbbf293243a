// Accounts: DB_AddPromotion, the DB_CardCreditAdd of the recharge input parameters that the other
// DB_CardCreditAdd and the OCL recharge call, and the DB_Recharge overloads the gifts and promotions call;
// the form with tokens carries the promotion tokens on to DB_Recharge.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using WELVOLIA.Common.Junkets;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Adds promotion and recharge credit to an account inside the caller's SQL transaction.
    /// DB_AddPromotion picks an operation code from the promotion and calls the tokenless
    /// DB_CardCreditAdd, which passes zero tokens on to the full form. The full form records the
    /// promotion in a promotions table and runs DB_Recharge. For PromoBOX in TITO mode it may build
    /// a promotional ticket instead. For prize operation codes it redeems the promotion amount and
    /// recharges the payable part. It then saves the account and cashier movements and creates any
    /// ticket last. The value of this constant is put on the promotion's PromoGameId when a cash
    /// desk draw runs on a related device.
    /// </summary>
    public const Int32 DB_PROMOTION_GAME_ID = 1;

    // PURPOSE: To add a card credit and save associated operation, movement
    //           and plays (WIN or LOSS).
    //
    //  PARAMS:
    //     - INPUT:
    //           - InputParameters
    //           - Promotions
    //           - AmountToAdd
    //           - AccountMovements
    //           - CashierMovements
    //
    //     - OUTPUT: OutputParameters
    //
    // RETURNS:
    //      - TRUE: success. FALSE: otherwise.
    //
    //   NOTES:
    // 
    //ADDITIONAL NOTES:
    //  (*) For RetentionPrize its necessary to add the Withhold date info with the same operation Id for group the withheld and the prize 

    static public Boolean DB_AddPromotion(RechargeInputParameters InputParameters,
                                          Int64 OperationId,
                                          AccountMovementsTable AccountMovements,
                                          CashierMovementsTable CashierMovements,
                                          Int64 PromotionId,
                                          Currency PromotionReward,
                                          Currency SpentUsed,
                                          SqlTransaction Trx,
                                          out RechargeOutputParameters OutputParameters)
    {
      OperationCode _claim_code;
      // EvalOperationCode reads the code for this promotion within the same transaction; only
      // PROMOTION_WITH_TAXES is passed on, and every other result becomes NOT_SET, so the prize
      // and withholding branch of DB_CardCreditAdd can only run from here for taxed promotions.
      _claim_code = EvalOperationCode(PromotionId, Trx);
      if (_claim_code == OperationCode.PROMOTION_WITH_TAXES)
      {
        // The reward travels as the not-redeemable amount, with redeemable amount and won lock at
        // zero, no currency exchange, no cash desk draw and no junket information.
        return DB_CardCreditAdd(InputParameters, OperationId, AccountMovements, CashierMovements,
                                0, PromotionId, PromotionReward, 0, SpentUsed, null, ParticipateInCashDeskDraw.No, _claim_code,
                                Trx, null, out OutputParameters);
      }
      else
      {
        // Same call as above but with OperationCode.NOT_SET, which keeps the retention prize block
        // in DB_CardCreditAdd from running.
        return DB_CardCreditAdd(InputParameters, OperationId, AccountMovements, CashierMovements,
                                0, PromotionId, PromotionReward, 0, SpentUsed, null, ParticipateInCashDeskDraw.No, OperationCode.NOT_SET,
                                Trx, null, out OutputParameters);
      }
    }
    /// <summary>
    /// Form without promotion tokens; it forwards every argument unchanged and adds NumTokens = 0.
    /// </summary>
    static public Boolean DB_CardCreditAdd(RechargeInputParameters inputParameters
                                          , Int64 operationId
                                          , AccountMovementsTable accountMovements
                                          , CashierMovementsTable cashierMovements
                                          , Currency redeemableAmountToAdd
                                          , Int64 promotionId
                                          , Currency notRedeemableAmount
                                          , Currency notRedeemableWonLock
                                          , Currency spentUsed
                                          , CurrencyExchangeResult exchangeResult
                                          , ParticipateInCashDeskDraw participateInCashDraw
                                          , OperationCode operationCode
                                          , SqlTransaction transaction
                                          , JunketsBusinessLogic junketInfo
                                          , out RechargeOutputParameters OutputParameters)
    {
      // Without promotion tokens.
      return DB_CardCreditAdd(inputParameters, operationId, accountMovements, cashierMovements, redeemableAmountToAdd,
                              promotionId, notRedeemableAmount, notRedeemableWonLock, spentUsed, exchangeResult,
                              participateInCashDraw, operationCode, transaction, junketInfo, 0, out OutputParameters);
    }

    /// <summary>
    /// Returns false on any failed step or caught exception. No commit or rollback happens here, so
    /// the caller decides what to do with the transaction after a false result. Exactly one of the
    /// two DB_Recharge calls before the withholding block runs, and a second recharge may follow
    /// for prize operation codes.
    /// </summary>
    static public Boolean DB_CardCreditAdd(RechargeInputParameters inputParameters
                                          , Int64 operationId
                                          , AccountMovementsTable accountMovements
                                          , CashierMovementsTable cashierMovements
                                          , Currency redeemableAmountToAdd
                                          , Int64 promotionId
                                          , Currency notRedeemableAmount
                                          , Currency notRedeemableWonLock
                                          , Currency spentUsed
                                          , CurrencyExchangeResult exchangeResult
                                          , ParticipateInCashDeskDraw participateInCashDraw
                                          , OperationCode operationCode
                                          , SqlTransaction transaction
                                          , JunketsBusinessLogic junketInfo
                                          , Int32 NumTokens
                                          , out RechargeOutputParameters OutputParameters)
    {
      // Assigned first so that early false returns still hand back an output object carrying the
      // operation id; later DB_Recharge calls replace it through their out parameter.
      OutputParameters = new RechargeOutputParameters(operationId);

      try
      {
        // Stays empty unless a promotion with a positive amount is attached below; it is passed to
        // DB_Recharge either way and disposed when the block ends.
        using (DataTable _promotions = AccountPromotion.CreateAccountPromotionTable())
        {
          AccountPromotion _promotion = new AccountPromotion();
          // Example: in TITO mode, on a PROMOBOX terminal, with promotion 5 and an amount of 10,
          // this is true; a Cashier terminal or a zero amount makes it false. It is stored on
          // inputParameters so that DB_Recharge receives it too.
          Boolean _onlyTitoTicketAfterPromoRedeemable = TITO.Utils.IsTitoMode() && inputParameters.TerminalType == TerminalTypes.PROMOBOX
                                                && promotionId > 0 && notRedeemableAmount > 0;
          inputParameters.OnlyPromotion = _onlyTitoTicketAfterPromoRedeemable;

          // PromoBOX.
          // When promotion active ExternalValidation = "0" in WYW, Promotion.NR are done without using other screen than PromoBOX Application and go directly to the printer in format ticket TITO
          if (promotionId > 0 && notRedeemableAmount > 0)
          {
            // Loads the promotion into _promotion; an unknown id is logged and fails before this
            // method writes anything.
            if (!Promotion.ReadPromotionData(transaction, promotionId, _promotion))
            {
              Log.Error("DB_CardAddCredit. Promotion not found: " + promotionId + ".");

              return false;
            }

            // Records the promotion against the account in _promotions with both amounts; a
            // failure returns false without a log entry at this level.
            if (!AccountPromotion.AddPromotionToAccount(operationId,
                                                       inputParameters.AccountId,
                                                       inputParameters.AccountLevel,
                                                       redeemableAmountToAdd,
                                                       0, true, notRedeemableAmount,
                                                       _promotion, _promotions))
            {
              return false;
            }

            String _error_str;
            // Spent-used is consumed from the promotion only when it is positive; zero or a
            // negative value skips the update.
            if (spentUsed > 0)
            {
              if (!Promotion.UpdateSpentUsedInPromotion(spentUsed, inputParameters.AccountId, _promotion, transaction, out _error_str))
              {
                Log.Error("DB_CardAddCredit. " + _error_str);
                return false;
              }
            }
          }

          // This test does not depend on a promotion having been read, so a fresh, empty
          // _promotion can also receive the game id when the draw runs on a related device.
          if (CashDeskDraw.IsDrawTabletEnabled()
              && CashDeskDrawBusinessLogic.DrawInRelatedDevice(cashierMovements.CashierSessionInfo, inputParameters.CashDeskDraw)
                                          != Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.None)
          {
            _promotion.PromoGameId = DB_PROMOTION_GAME_ID; // Flag to indicate that we have to create md reedem ticket 
          }

          // Promotion.RE print TITO ticket.
          Boolean _printTITOTicketRPromo = _promotion.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false);
          // Example: with a PROMOBOX promotion of type NR2 and the NR print parameter on, this is
          // true, and together with the flag above it skips the next recharge.
          Boolean _printTITOTicketNRPromo = (_promotion.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.NR1 || _promotion.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.NR2)
                                            && GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.NR.PrintTITOTicket", false);

          //If promotion RE or NR impression ticket, no call to the recharge as no recharge is done, the recharge is to the acceptance of the ticket
          if (!_onlyTitoTicketAfterPromoRedeemable || (!_printTITOTicketRPromo && !_printTITOTicketNRPromo))
          {
            // Skipped only when the PromoBOX flag is set and the print parameter for the
            // promotion's credit type is on; in that case the ticket block below runs the recharge
            // instead, so each path recharges once. Any other terminal always recharges here, with
            // the junket information.
            if (!DB_Recharge(operationId, inputParameters, redeemableAmountToAdd,
                             _promotions, accountMovements, cashierMovements, MultiPromos.AccountBalance.Zero, operationCode, transaction,
                             exchangeResult, null, _promotion, junketInfo, out OutputParameters, WELVOLIA.CommonA.Misc.RechargeTerminalType.Cashier, NumTokens))
            {
              return false;
            }
          }

          //Check Sales Limit. 
          if (OutputParameters.SalesLimitReached)
          {
            // A reached sales limit counts as failure even when DB_Recharge returned true; no
            // movements have been saved by this method yet.
            return false;
          }

          #region PromoBOX TITO Promotion reedemable will be created by travellers application.
          // Promotion.RE print TITO ticket.
          Boolean _printTITOTicket = false;
          // Defaults used only when no ticket is printed; the switch below overwrites them.
          Currency _amount_to_print_ticket = 0;
          TITO_TICKET_TYPE _ticketType = TITO_TICKET_TYPE.PROMO_NONREDEEM; // Default
          CASHIER_MOVEMENT _cashierMovement = CASHIER_MOVEMENT.TITO_TICKET_PROMOBOX_PRINTED_PROMO_NOT_REDEEMABLE;

          // Ticket settings are chosen only on the PromoBOX path, where the promotion has already
          // been read.
          if (_onlyTitoTicketAfterPromoRedeemable)
          {
            // Promobox PromoBOX will create TITO when it receives internal comman linked to printer.
            // Promobox can not create TITO comands, so when recharge is called check type and params needed to create TITO in the same time.
            switch (_promotion.credit_type)
            {
              // For NR1 and NR2 with the parameter off, no ticket is made, and the recharge above
              // has already run because neither print flag was true for this type.
              case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
              case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
                if (GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.NR.PrintTITOTicket", false))
                {
                  _printTITOTicket = true;
                  _amount_to_print_ticket = notRedeemableAmount;
                  _ticketType = TITO_TICKET_TYPE.PROMO_NONREDEEM;
                  _cashierMovement = CASHIER_MOVEMENT.TITO_TICKET_PROMOBOX_PRINTED_PROMO_NOT_REDEEMABLE;
                }

                break;

              // For a redeemable promotion the parameter is required: without it the call fails.
              // With it, the recharge above was skipped, and the ticket below performs it.
              case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
                // If general param is not enable, log error and return false. Promotion no will be saved
                if (!GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false))
                {
                  Log.Error("AccountAddCredit. Promotion RE selected in PromoBOX but not configuration General Param BralaviaKiosk - Promotions.RE.PrintTITOTicket.");

                  return false;
                }

                _printTITOTicket = true;
                // The printed amount is the promotion amount passed in as notRedeemableAmount,
                // even for the redeemable ticket type.
                _amount_to_print_ticket = notRedeemableAmount;
                _ticketType = TITO_TICKET_TYPE.PROMO_REDEEM;
                _cashierMovement = CASHIER_MOVEMENT.TITO_TICKET_PROMOBOX_PRINTED_PROMO_REDEEMABLE;

                break;
              // Other credit types print nothing; the recharge above already ran for them.
              default:
                break;
            }
          }

          CardData _card;
          // Always created but only filled and used when a ticket is printed.
          ParamsTicketOperation _voucher_params = new ParamsTicketOperation();
          if (_printTITOTicket)
          {
            // The card used for the ticket carries the external track data and the account id; the
            // movement below uses the same values.
            _card = new CardData()
            {
              TrackData = inputParameters.ExternalTrackData,
              AccountId = inputParameters.AccountId,
            };

            _voucher_params.out_promotion_id = promotionId;
            _voucher_params.out_cash_amount = _amount_to_print_ticket;
            _voucher_params.ticket_type = _ticketType;
            _voucher_params.in_account = _card;
            _voucher_params.session_info = cashierMovements.CashierSessionInfo;
            _voucher_params.out_operation_id = operationId;
            _voucher_params.cashier_terminal_id = cashierMovements.CashierSessionInfo.TerminalId;
            _voucher_params.terminal_types = inputParameters.TerminalType;
            _voucher_params.terminal_id = inputParameters.TerminalId;
            _voucher_params.in_cash_amt_0 = _amount_to_print_ticket;
            // The ticket currency comes from the RegionalOptions CurrencyISOCode parameter, not
            // from any exchange result.
            _voucher_params.in_cash_cur_0 = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");


            // The recharge that was skipped earlier. Unlike that call it passes no junket
            // information.
            if (!DB_Recharge(operationId, inputParameters, redeemableAmountToAdd,
                             _promotions, accountMovements, cashierMovements, MultiPromos.AccountBalance.Zero, operationCode, transaction,
                             exchangeResult, null, _promotion, null, out OutputParameters, WELVOLIA.CommonA.Misc.RechargeTerminalType.Cashier, NumTokens))
            {
              return false;
            }

            // Links the ticket to the account promotion row created by the recharge just above.
            _voucher_params.out_account_promo_id = OutputParameters.AccountPromotionId;
            // Adds the cashier movement picked in the switch, for the printed amount. It is only
            // added to the table here; the table is saved further down.
            if (!cashierMovements.Add(operationId, _cashierMovement, _amount_to_print_ticket, _card.AccountId, _card.TrackData))
            {
              Log.Error("AccountAddCredit. Error Add cashier movement for TITO ticket printed from PromoBOX.");

              return false;
            }
          }

          #endregion

          // Retention prize
          // If exits redeemable amount to withheld, then DevolutionPrizeParts
          if (operationCode == OperationCode.PROMOTION_WITH_TAXES
            || operationCode == OperationCode.PRIZE_PAYOUT
            || operationCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
          {
            // Withholding applies only to redeemable promotions under PROMOTION_WITH_TAXES,
            // PRIZE_PAYOUT or PRIZE_PAYOUT_AND_RECHARGE. Non-redeemable promotions skip it even
            // with those codes.
            if (_promotion.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE)
            {
              // Instance of payments methods to used in the main function
              PaymentOrder _payment = new PaymentOrder();
              // Instance of devolutionprizeparts and compute the necesary values
              DevolutionPrizeParts _prize_parts = new DevolutionPrizeParts(false, operationCode);
              // Splits the promotion amount into prize parts; TotalPayable is used below as the
              // amount to recharge.
              _prize_parts.Compute(notRedeemableAmount, 0, true, false);

              // When payment methods not used and the value needed to used in the main function it's zero call the main funcion with value 0
              Currency _redeem_amount;
              ArrayList _voucher_list_complete;
              Boolean _is_withholding;
              Boolean _is_major_prize;
              String _error_str;

              // Redeems the promotion amount as a partial redeem in the same transaction and with
              // the same movement tables. operationId is passed by ref, so the redeem may change
              // the id used by the later recharge.
              if (!AccountsRedeem.DB_CardCreditRedeem(inputParameters.AccountId, inputParameters.WithholdData, _payment,
                                                      notRedeemableAmount, CASH_MODE.PARTIAL_REDEEM, null, CreditRedeemSourceOperationType.DEFAULT, null,
                                                      operationCode,
                                                      transaction, true, accountMovements, cashierMovements,
                                                      out _redeem_amount,
                                                      out _voucher_list_complete, out _is_withholding, out _is_major_prize, out _error_str, ref operationId))
              {
                OutputParameters.ErrorMessage = _error_str;
                // The withholding flag turns a failed redeem into the specific
                // recharge-with-withholding error code; otherwise only the message is set.
                if (_is_withholding)
                {
                  OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_RECHARGE_WITH_WITHOLDING;
                }

                return false;
              }
              // Keeps vouchers from the earlier recharge and appends the redeem vouchers after
              // them.
              if (OutputParameters.VoucherList == null)
              {
                OutputParameters.VoucherList = _voucher_list_complete;
              }
              else
              {
                OutputParameters.VoucherList.AddRange(_voucher_list_complete);
              }

              // Revert the redeemable
              MultiPromos.AccountBalance _temp_balance = OutputParameters.FinalBalance - OutputParameters.InitialBalance;
              // The balance change from the first recharge, minus the redeemed promotion amount.
              // Example: a change of 100 in PromoRedeemable and an amount of 100 leave 0.
              _temp_balance.PromoRedeemable -= notRedeemableAmount;

              #region Recharge

              // In the states PRIZE_PAYOUT Don't NEED RECHARGE
              if (operationCode != OperationCode.PRIZE_PAYOUT)
              {
                // Recharge with WithHold
                RechargeOutputParameters _recharge_out;
                DataTable _recharge_promotions = AccountPromotion.CreateAccountPromotionTable();

                // Example: TotalPayable 80 and CardPrice 5 under PRIZE_PAYOUT_AND_RECHARGE give
                // 75; under PROMOTION_WITH_TAXES the full 80 is recharged.
                Currency _amount_to_recharge = _prize_parts.TotalPayable;

                if (operationCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
                {
                  _amount_to_recharge = _amount_to_recharge - inputParameters.CardPrice;
                }

                // The card was already charged
                inputParameters.CardPaid = true;

                // Second recharge with an empty promotions table and the adjusted balance as its
                // starting balance; no exchange result is passed.
                if (!DB_Recharge(operationId, inputParameters, _amount_to_recharge
                                 , _recharge_promotions, accountMovements, cashierMovements, _temp_balance, operationCode, transaction
                                 , null, null, _promotion, junketInfo, out _recharge_out, WELVOLIA.CommonA.Misc.RechargeTerminalType.Cashier, NumTokens))
                {
                  // On failure the whole output is replaced by the recharge output, so redeem
                  // vouchers gathered above are not returned.
                  OutputParameters = _recharge_out;

                  return false;
                }
                // Only these fields are taken from the second recharge; the error fields and the
                // account promotion id stay from the earlier steps.
                OutputParameters.CashDeskDrawResult = _recharge_out.CashDeskDrawResult;
                OutputParameters.FinalBalance = _recharge_out.FinalBalance;
                OutputParameters.InitialBalance = _recharge_out.InitialBalance;
                OutputParameters.RemainingSalesLimit = _recharge_out.RemainingSalesLimit;
                OutputParameters.SalesLimitReached = _recharge_out.SalesLimitReached;
                OutputParameters.VoucherList.AddRange(_recharge_out.VoucherList);
              }

              #endregion
            }
          }

          // Movements reach the database only after every recharge and redeem step has succeeded;
          // an earlier false return leaves them unsaved by this method.
          if (!accountMovements.Save(transaction))
          {
            return false;
          }

          // Runs only if the account movements saved successfully.
          if (!cashierMovements.Save(transaction))
          {
            return false;
          }

          #region PromoBOX TITO Promotion reedemable will be created by travellers application.

          // Promotion.RE print TITO ticket.
          if (_printTITOTicket)
          {
            WELVOLIA.CommonA.Ticket _tmp_ticket;

            // Tax breakdown
            // All taxes for Promo nodes are applied from the redeem, not from the recharge
            // So, we don't need the recharge output parameters fot TITO Promo tickets

            if (!Cashier.Common_CreateTicket(_voucher_params, true, out _tmp_ticket, transaction))
            {
              Log.Error("AccountAddCredit: Common_createTicket. Error creating promotional ticket.");
              return false;
            }

            // Returned to the caller so it can print the ticket.
            OutputParameters.TicketCreated = _tmp_ticket;
          }

          #endregion

          return true;
        }
      }
      catch (Exception ex)
      {
        // Any exception is logged and reported as a plain false, with no error code set.
        Log.Exception(ex);
        return false;
      }
    } // DB_CardAddCredit


    //------------------------------------------------------------------------------
    // PURPOSE: To recharge a card and save associated operation, movement
    //           and plays (WIN or LOSS).
    //
    //  PARAMS:
    //     - INPUT:
    //           - InputParameters
    //           - OperationId
    //           - Promotions AS DataTable.
    //           - AccountMovements
    //           - CashierMovements
    //
    //     - OUTPUT: OutputParameters
    //
    // RETURNS:
    //      - TRUE: success. FALSE: otherwise.
    //
    //   NOTES:
    //
    public static Boolean DB_Recharge(Int64 OperationId,
                                      RechargeInputParameters InputParameters,
                                      Currency RedeemableAmountToAdd,
                                      DataTable Promotions,
                                      AccountMovementsTable AccountMovements,
                                      CashierMovementsTable CashierMovements,
                                      WELVOLIA.CommonA.Misc.RechargeTerminalType TerminalType,
                                      SqlTransaction SqlTrx,
                                      out RechargeOutputParameters OutputParameters)
    {
      // Fills defaults for the longer form: zero starting balance, NOT_SET operation code, no
      // exchange result, no promotion, no junket and zero tokens. The terminal type comes from the
      // caller.
      return DB_Recharge(OperationId, InputParameters, RedeemableAmountToAdd, Promotions,
                         AccountMovements, CashierMovements, MultiPromos.AccountBalance.Zero, OperationCode.NOT_SET, SqlTrx, null, null, null, null, out OutputParameters, TerminalType, 0);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: To recharge a card and save associated operation, movement
    //           and plays (WIN or LOSS).
    //
    //  PARAMS:
    //     - INPUT:
    //           - InputParameters
    //           - OperationId
    //           - Promotions AS DataTable.
    //           - AccountMovements
    //           - CashierMovements
    //
    //     - OUTPUT: OutputParameters
    //
    // RETURNS:
    //      - TRUE: success. FALSE: otherwise.
    //
    //   NOTES:
    //
    public static Boolean DB_Recharge(Int64 OperationId,
                                      RechargeInputParameters InputParameters,
                                      Currency RedeemableAmountToAdd,
                                      DataTable Promotions,
                                      AccountPromotion AccountPromotion,
                                      AccountMovementsTable AccountMovements,
                                      CashierMovementsTable CashierMovements,
                                      SqlTransaction SqlTrx,
                                      out RechargeOutputParameters OutputParameters)
    {
      // Passes the given AccountPromotion on, and fixes the terminal type to Cashier; the other
      // defaults match the overload above.
      return DB_Recharge(OperationId, InputParameters, RedeemableAmountToAdd, Promotions,
                         AccountMovements, CashierMovements, MultiPromos.AccountBalance.Zero, OperationCode.NOT_SET, SqlTrx, null, null, AccountPromotion, null, out OutputParameters, WELVOLIA.CommonA.Misc.RechargeTerminalType.Cashier, 0);
    }
  } // Accounts
}
