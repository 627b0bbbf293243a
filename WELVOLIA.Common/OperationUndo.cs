/*
 * Builds the reversing cashier movements for an undo operation and saves them. It reads the
 * original operation's movements in movement-id order and rewrites each row: it negates or
 * recomputes balances and amounts, sets a currency type, and in swap mode turns card-related rows
 * into gap movement types. Along the way it gathers bank-card exchange data and a chip total for
 * the caller. Each row is then stamped with the new operation id and the current time and marked
 * Added. Finally, a CashierMovementsTable saves the rows, and recharges made by bank transfer or
 * by card can switch off cash gaps.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.CommonA;
using Bralavia.Constants;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    /// <summary>
    /// Outputs: CashierMovements holds the rewritten rows, all in the Added state. ExchangeResult
    /// is null when no row gave it a non-zero InAmount. TotalChips is the value from the last chip
    /// row, or 0 if there is none. The return value is whatever CashierMovementsTable.Save returns,
    /// within the caller's transaction.
    /// </summary>
    private static Boolean DB_InsertUndoCashierMovements(InputUndoOperation Input, Int64 UndoOperationId, CashierSessionInfo CashierSessionInfo, Boolean ForceUndoTPV,
                                                          out CurrencyExchangeResult ExchangeResult, out Currency TotalChips, out DataTable CashierMovements,
                                                          SqlTransaction Trx)
    {
      StringBuilder _sql_sb;
      Boolean _approved_recharge_by_bank_transfer;
      Boolean _approved_recharge_by_card;
      Boolean _apply_gap_cash;
      Boolean _swap_mode;

      // Swap mode is on only when the bank card undo mode is FROM_AMOUNT_CONCEPT and ForceUndoTPV
      // is false. In that mode, card-related rows are retyped to gap movement types below instead
      // of being plainly reversed.
      _swap_mode = WELVOLIA.CommonA.Misc.GetBankCardUndoMode() == WELVOLIA.CommonA.Misc.BankCardUndoMode.FROM_AMOUNT_CONCEPT && !ForceUndoTPV;
      CashierMovements = new DataTable();
      ExchangeResult = new CurrencyExchangeResult();
      // InType starts as CURRENCY and lives across all loop iterations. A row in the
      // session/filler group can change it, and every later row then sees the new value.
      ExchangeResult.InType = CurrencyExchangeType.CURRENCY;
      TotalChips = 0;

      _sql_sb = new StringBuilder();
      _sql_sb.Length = 0;
      // Selects every column of the original operation's movements, forcing the operation-id
      // index.
      _sql_sb.AppendLine("  SELECT   *                                                                                        ");
      _sql_sb.AppendLine("    FROM   CASHIER_MOVEMENTS WITH(INDEX(IX_cm_operation_id))                                        ");
      _sql_sb.AppendLine("   WHERE   CM_OPERATION_ID     = @pOperationId                                                      ");

      //Not the print ticket movements need to be undone
      if(Input.CancelMethod != BankCardCancelMethod.NONE)
      {
        // Only when a cancel method is given are printed-ticket movements left out of the undo.
        _sql_sb.AppendLine("        AND CM_TYPE NOT IN (@pPrintedTicket)                                                        ");
      }

      // Both branches open the same NOT IN list, and the lines after them close it. TITO mode also
      // leaves out handpay withholding movements, so the two branches must stay identical apart
      // from that entry.
      if (TITO.Utils.IsTitoMode())
      {
        _sql_sb.AppendLine("     AND   CM_TYPE  NOT IN (@pPromoNotRedeem, @pPromotionPoint, @pHandpayWithholding, ");
      }
      else
      {
        _sql_sb.AppendLine("     AND   CM_TYPE  NOT IN (@pPromoNotRedeem, @pPromotionPoint, ");
      }
     
      _sql_sb.AppendLine("                            @pHandpay, @pManualHandpay, @pHandpayPaymentTicket, @pManualHandpayPaymentTicket, ");
      _sql_sb.AppendLine("                            @pCancelPromoNotRedeem, @pCancelPromoRedeem, @pCancelPromotionPoint,              ");
      _sql_sb.AppendLine("                            @pPrizeInKind1Gross, @pPrizeInKind2Gross,                                         ");
      _sql_sb.AppendLine("                            @pPrizeReInKind1Gross, @pPrizeReInKind2Gross)                                     ");
      // Ascending movement-id order matters. InType set by an earlier row decides whether later
      // cash-in rows are retyped, and the ExchangeResult fields and TotalChips keep the values
      // from the last matching row.
      _sql_sb.AppendLine("ORDER BY   CM_MOVEMENT_ID ASC                                                                                 ");

      
      // The command runs on the transaction's own connection, so it reads rows already written
      // earlier in the same transaction.
      using (SqlCommand _cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = Input.OperationIdForUndo;
        _cmd.Parameters.Add("@pPrintedTicket", SqlDbType.Int).Value = CASHIER_MOVEMENT.PRINT_TICKET;
        _cmd.Parameters.Add("@pPromoNotRedeem", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMO_NOT_REDEEM;
        _cmd.Parameters.Add("@pPromotionPoint", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMOTION_POINT;
        _cmd.Parameters.Add("@pPrizeInKind1Gross", SqlDbType.Int).Value = CASHIER_MOVEMENT.PRIZE_IN_KIND_1;
        _cmd.Parameters.Add("@pPrizeInKind2Gross", SqlDbType.Int).Value = CASHIER_MOVEMENT.PRIZE_IN_KIND_2;
        _cmd.Parameters.Add("@pCancelPromoNotRedeem", SqlDbType.Int).Value = CASHIER_MOVEMENT.CANCEL_PROMO_NOT_REDEEM;
        _cmd.Parameters.Add("@pPrizeReInKind1Gross", SqlDbType.Int).Value = CASHIER_MOVEMENT.RE_PRIZE_IN_KIND_1;
        _cmd.Parameters.Add("@pPrizeReInKind2Gross", SqlDbType.Int).Value = CASHIER_MOVEMENT.RE_PRIZE_IN_KIND_2;
        _cmd.Parameters.Add("@pCancelPromoRedeem", SqlDbType.Int).Value = CASHIER_MOVEMENT.CANCEL_PROMO_REDEEM;
        _cmd.Parameters.Add("@pCancelPromotionPoint", SqlDbType.Int).Value = CASHIER_MOVEMENT.CANCEL_PROMOTION_POINT;
        _cmd.Parameters.Add("@pHandpayWithholding", SqlDbType.Int).Value = CASHIER_MOVEMENT.HANDPAY_WITHHOLDING;
        _cmd.Parameters.Add("@pHandpay", SqlDbType.Int).Value = CASHIER_MOVEMENT.HANDPAY;
        _cmd.Parameters.Add("@pManualHandpay", SqlDbType.Int).Value = CASHIER_MOVEMENT.MANUAL_HANDPAY;
        _cmd.Parameters.Add("@pHandpayPaymentTicket", SqlDbType.Int).Value = CASHIER_MOVEMENT.HANDPAY_PAYMENT_TICKET;
        _cmd.Parameters.Add("@pManualHandpayPaymentTicket", SqlDbType.Int).Value = CASHIER_MOVEMENT.MANUAL_HANDPAY_PAYMENT_TICKET;
        using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
        {
          _adapter.Fill(CashierMovements);
        }
      }

      // The movement id column is dropped so that it is not carried into the re-inserted rows.
      // CM_BALANCE_INCREMENT is added with no type, so DataTable makes it a String column.
      // CURRENCY_TYPE is added as Int32 and filled in by every branch of the switch below.
      CashierMovements.Columns.Remove("CM_MOVEMENT_ID");
      CashierMovements.Columns.Add("CM_BALANCE_INCREMENT");
      CashierMovements.Columns.Add("CURRENCY_TYPE", typeof(Int32));

      foreach (DataRow _sql_row in CashierMovements.Rows)
      {
        CASHIER_MOVEMENT _cashier_movement;

        // The original movement type is captured here, before any branch overwrites CM_TYPE. The
        // later switches on increment and aux amount therefore still act on the original type.
        _cashier_movement = (CASHIER_MOVEMENT)_sql_row["CM_TYPE"];

        switch (_cashier_movement)
        {
          case CASHIER_MOVEMENT.CLOSE_SESSION_CURRENCY:
          case CASHIER_MOVEMENT.OPEN_SESSION_CURRENCY:
          case CASHIER_MOVEMENT.REOPEN_CASHIER:
          case CASHIER_MOVEMENT.CAGE_FILLER_OUT:
          case CASHIER_MOVEMENT.FILLER_OUT:
          case CASHIER_MOVEMENT.FILLER_IN:
          case CASHIER_MOVEMENT.CAGE_FILLER_IN:
          case CASHIER_MOVEMENT.CAGE_FILLER_IN_COINS:
          case CASHIER_MOVEMENT.UNDO_OPERATION_COINS:
          case CASHIER_MOVEMENT.UNDO_OPERATION_COINS_FILLER:


            // These movements mark the exchange as CARD. CLOSE_SESSION_CURRENCY and
            // UNDO_OPERATION_COINS leave InType as an earlier row set it.
            if (_cashier_movement == CASHIER_MOVEMENT.OPEN_SESSION_CURRENCY ||
              _cashier_movement == CASHIER_MOVEMENT.CAGE_FILLER_OUT ||
              _cashier_movement == CASHIER_MOVEMENT.FILLER_OUT ||
              _cashier_movement == CASHIER_MOVEMENT.FILLER_IN ||
              _cashier_movement == CASHIER_MOVEMENT.CAGE_FILLER_IN ||
              _cashier_movement == CASHIER_MOVEMENT.CAGE_FILLER_IN_COINS)
            {
              ExchangeResult.InType = CurrencyExchangeType.CARD;
            }

            // Reopen and coin-filler undo mark the exchange as CHECK, overriding any earlier CARD.
            if (_cashier_movement == CASHIER_MOVEMENT.REOPEN_CASHIER
              || _cashier_movement == CASHIER_MOVEMENT.UNDO_OPERATION_COINS_FILLER)
            {
              ExchangeResult.InType = CurrencyExchangeType.CHECK;
            }

            // Because InType persists, a CLOSE_SESSION_CURRENCY row that follows an
            // OPEN_SESSION_CURRENCY row is also retyped here. When the DifferentiateType parameter
            // is off, every retyped row becomes UNDO_GAP__OPEN_SESSION_AMOUNT.
            if (_swap_mode && ExchangeResult.InType == CurrencyExchangeType.CARD)
            {
              if (GeneralParam.GetBoolean("Cashier.PaymentMethod", "BankCard.DifferentiateType", false))
              {
                switch (_cashier_movement)
                {
                  case CASHIER_MOVEMENT.CAGE_FILLER_OUT:
                    _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.GAP__CAGE_FILLERS_COLLECT_AMOUNT__CANCEL_DELIVERY;
                    break;
                  case CASHIER_MOVEMENT.FILLER_OUT:
                    _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.GAP__FILLERS__CANCEL_DELIVERY;
                    break;
                  default:
                    _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.UNDO_GAP__OPEN_SESSION_AMOUNT;
                    break;
                }
              }
              else
              {
                _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.UNDO_GAP__OPEN_SESSION_AMOUNT;
              }
            }

            // These reads happen before the balances are negated just below, so ExchangeResult
            // holds the original positive values. Each row in this group overwrites them, so the
            // last one wins.
            ExchangeResult.Comission = (Decimal)_sql_row["CM_SUB_AMOUNT"];
            ExchangeResult.InCurrencyCode = (String)_sql_row["CM_CURRENCY_ISO_CODE"];
            ExchangeResult.GrossAmount = (Decimal)_sql_row["CM_ADD_AMOUNT"];
            ExchangeResult.InAmount = (Decimal)_sql_row["CM_INITIAL_BALANCE"];
            ExchangeResult.NetAmountSplit1 = (Decimal)_sql_row["CM_FINAL_BALANCE"];
            ExchangeResult.NR2Amount = (Decimal)_sql_row["CM_AUX_AMOUNT"];

            DateTime _operationDateTime;
            Decimal _changeRate;
            // The original movement date is read before CM_DATE is overwritten with the current
            // time after the switch. The historic rate must be looked up for the date of the
            // operation being undone.
            _operationDateTime = (DateTime)_sql_row["CM_DATE"];
            _sql_row["CURRENCY_TYPE"] = ExchangeResult.InType;

            // ChangeRate is updated only when a historic rate is found; otherwise it keeps any
            // value set by an earlier row.
            if(WELVOLIA.CommonA.CurrencyExchange.GetHistoricChangeRate(ExchangeResult.InCurrencyCode, ExchangeResult.InType, _operationDateTime, out _changeRate, Trx))
            {
              ExchangeResult.ChangeRate = _changeRate;
            }
            //Convert to negative
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];

            break;
          // Split 2 input is reversed by plain negation and always counts as currency.
          case CASHIER_MOVEMENT.IN_SPLIT2:
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CURRENCY;
            break;
          case CASHIER_MOVEMENT.CASH_IN:
          case CASHIER_MOVEMENT.CASH_ADVANCE:
          case CASHIER_MOVEMENT.CASH_IN_CASH_DESK_DRAW:
          case CASHIER_MOVEMENT.CASH_IN_SPLIT2:
          case CASHIER_MOVEMENT.CASH_ADVANCE_SPLIT2:
          case CASHIER_MOVEMENT.CASH_IN_CASH_DESK_DRAW_SPLIT2:
          case CASHIER_MOVEMENT.CASH_ADVANCE_CASH_DESK_DRAW:
          case CASHIER_MOVEMENT.CASH_ADVANCE_CASH_DESK_DRAW_SPLIT2:
          case CASHIER_MOVEMENT.CASH_OVER:
          case CASHIER_MOVEMENT.CASH_OVER_SPLIT2:
          case CASHIER_MOVEMENT.CASH_IN_COINS:
          case CASHIER_MOVEMENT.CASH_IN_COINS_SPLIT2:
            // Retyping depends on InType left by earlier rows. For example, if an
            // OPEN_SESSION_CURRENCY row precedes a CASH_IN row, InType is CARD, and in swap mode
            // the CASH_IN row becomes UNDO_GAP__CASH_IN.
            if (_swap_mode && ExchangeResult.InType == CurrencyExchangeType.CARD)
            {
               if (GeneralParam.GetBoolean("Cashier.PaymentMethod", "BankCard.DifferentiateType", false))
               {
                 switch (_cashier_movement)
                 {
                   case CASHIER_MOVEMENT.CASH_IN_SPLIT2:
                     _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.UNDO_GAP__CASH_IN_SPLIT2;
                     break;
                   case CASHIER_MOVEMENT.CASH_ADVANCE_SPLIT2:
                     _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.UNDO_GAP__CASH_ADVANCE_SPLIT2;
                     break;
                   default:
                     _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.UNDO_GAP__CASH_IN;
                     break;
                 }
               }
               else
               {
                  _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.UNDO_GAP__CASH_IN;
               }
            }
            // NetAmountSplit2 takes the final balance before negation, and the row's currency type
            // follows whatever InType is at this point.
            ExchangeResult.NetAmountSplit2 = (Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CURRENCY_TYPE"] = ExchangeResult.InType;
            break;

          // The balances are rebuilt rather than negated. With final 500 and add 100, initial
          // becomes 600 and final becomes 600 - 100 = 500 again. The add amount itself is negated
          // after the switch.
          case CASHIER_MOVEMENT.CHIPS_SALE:
            TotalChips = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            _sql_row["CM_INITIAL_BALANCE"] = (Decimal)_sql_row["CM_FINAL_BALANCE"] + (Decimal)_sql_row["CM_ADD_AMOUNT"];
            _sql_row["CM_FINAL_BALANCE"] = (Decimal)_sql_row["CM_INITIAL_BALANCE"] - (Decimal)_sql_row["CM_ADD_AMOUNT"];
            _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            break;
          // Here the final balance becomes the negated add amount. With initial 50 and add 100,
          // the row ends with initial -50 and final -100.
          case CASHIER_MOVEMENT.CHIPS_SALE_REVERT:
            TotalChips = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            break;
          // With final 300 and sub 80, initial becomes 220 and final returns to 220 + 80 = 300.
          // The sub amount is negated after the switch.
          case CASHIER_MOVEMENT.CHIPS_PURCHASE:
            TotalChips = -(Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CM_INITIAL_BALANCE"] = (Decimal)_sql_row["CM_FINAL_BALANCE"] - (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CM_FINAL_BALANCE"] = (Decimal)_sql_row["CM_INITIAL_BALANCE"] + (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            break;
          // The final balance is set to the positive sub amount, while the initial balance is
          // negated.
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_REVERT:
            TotalChips = -(Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            break;
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL:
            TotalChips = -(Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CM_INITIAL_BALANCE"] = (Decimal)_sql_row["CM_FINAL_BALANCE"] - (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CM_FINAL_BALANCE"] = (Decimal)_sql_row["CM_INITIAL_BALANCE"] + (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            break;
          // TotalChips comes from the add amount, but the balances are rebuilt from the sub
          // amount, the same way as for CHIPS_PURCHASE_TOTAL.
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL_REVERT:
            TotalChips = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            _sql_row["CM_INITIAL_BALANCE"] = (Decimal)_sql_row["CM_FINAL_BALANCE"] - (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CM_FINAL_BALANCE"] = (Decimal)_sql_row["CM_INITIAL_BALANCE"] + (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            break;

          // Chip swaps are reversed by negation and tagged as CHECK.
          case CASHIER_MOVEMENT.PLAY_CHIPS_SWAP:
          case CASHIER_MOVEMENT.CHIPS_SWAP:
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CHECK;
            break;
          case CASHIER_MOVEMENT.CHIPS_EXCHANGE_PRORATED_AMOUNT:
          case CASHIER_MOVEMENT.CHIPS_EXCHANGE_DEALER_COPY:
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CASINO_CHIP;
            break;
          // Bank card withholds are negated and always tagged CARD, whatever InType is.
          case CASHIER_MOVEMENT.BANK_CARD_WITHHOLD:
          case CASHIER_MOVEMENT.BANK_CARD_WITHHOLD_VOID:
          case CASHIER_MOVEMENT.HANDPAY_BANK_CARD_WITHHOLD:
          case CASHIER_MOVEMENT.PLAY_BANK_CARD_WITHHOLD:
          case CASHIER_MOVEMENT.PLAY_BANK_CARD_WITHHOLD_VOID:
          case CASHIER_MOVEMENT.HANDPAY_BANK_CARD_WITHHOLD_VOID:
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CARD;
            break;
          // In swap mode, the commission is retyped even when InType is not CARD. Unlike the
          // session group, its balances are not negated, and its fields overwrite any exchange
          // data taken from earlier rows.
          case CASHIER_MOVEMENT.CASH_IN_BANK_CARD_COMMISSION:
          case CASHIER_MOVEMENT.PLAY_BANK_CARD_COMMISSION:
            if (_swap_mode)
            {
              _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.PLAY_GAP_BANK_CARD_COMMISSION; // SWAP MODE: Create a negative gap as replacement
            }
            ExchangeResult.Comission = (Decimal)_sql_row["CM_SUB_AMOUNT"];
            ExchangeResult.InCurrencyCode = (String)_sql_row["CM_CURRENCY_ISO_CODE"];
            ExchangeResult.GrossAmount = (Decimal)_sql_row["CM_ADD_AMOUNT"];
            ExchangeResult.InAmount = (Decimal)_sql_row["CM_INITIAL_BALANCE"];
            ExchangeResult.NetAmountSplit1 = (Decimal)_sql_row["CM_FINAL_BALANCE"];
            ExchangeResult.NR2Amount = (Decimal)_sql_row["CM_AUX_AMOUNT"];

            _operationDateTime = (DateTime)_sql_row["CM_DATE"];
            _sql_row["CURRENCY_TYPE"] = ExchangeResult.InType;
            if (WELVOLIA.CommonA.CurrencyExchange.GetHistoricChangeRate(ExchangeResult.InCurrencyCode, ExchangeResult.InType, _operationDateTime, out _changeRate, Trx))
            {
              ExchangeResult.ChangeRate = _changeRate;
            }
            break;
          case CASHIER_MOVEMENT.CASH_DESK_OPEN:
          case CASHIER_MOVEMENT.CASH_IN_SPLIT1:
          case CASHIER_MOVEMENT.DEVOLUTION:
          case CASHIER_MOVEMENT.CAGE_FILLER_OUT_COINS:
          case CASHIER_MOVEMENT.CHIPS_SALE_DEVOLUTION_FOR_TITO_TICKET_PAYMENT:
          case CASHIER_MOVEMENT.UNDO_OPERATION:
          case CASHIER_MOVEMENT.UNDO_OPERATION_FILLER:
          case CASHIER_MOVEMENT.CUSTODY_WITHDRAW_HANDPAY_PAYMENT:
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            // For chip cage currencies the exchange type is derived from the cage type; anything
            // else counts as currency.
            if (FeatureChips.IsCageCurrencyTypeChips((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]))
            {
              _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            }
            else
            {
              _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CURRENCY;
            }
            break;
          case CASHIER_MOVEMENT.UNDO_CHANGE_PRIZE_CHIPS:
          case CASHIER_MOVEMENT.UNDO_CHANGE_PRIZE_CHIPS_DEALER_COPY:
          case CASHIER_MOVEMENT.UNDO_CHANGE_PAYMENT_CHIPS:
          case CASHIER_MOVEMENT.UNDO_CHANGE_PAYMENT_CHIPS_DEALER_COPY:
          case CASHIER_MOVEMENT.UNDO_CHANGE_TIP_CHIPS:
          case CASHIER_MOVEMENT.UNDO_CHANGE_TIP_CHIPS_DEALER_COPY:
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CASINO_CHIP_COLOR;
            break;
          // The add amount is set to the original final balance before negation, and it is negated
          // later with all the others. With final 40, the row ends with add -40 and final -40.
          case CASHIER_MOVEMENT.DUPLICATE_LOST_TITO_TICKET_AMOUNT:
            _sql_row["CM_ADD_AMOUNT"] = (Decimal)_sql_row["CM_FINAL_BALANCE"];
            _sql_row["CM_INITIAL_BALANCE"] = -(Decimal)_sql_row["CM_INITIAL_BALANCE"];
            _sql_row["CM_FINAL_BALANCE"] = -(Decimal)_sql_row["CM_FINAL_BALANCE"];
            if (FeatureChips.IsCageCurrencyTypeChips((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]))
            {
              _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            }
            else
            {
              _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CURRENCY;
            }
            break;
          case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_MONEY_SPLIT1:
            // The balances are recomputed instead of negated. With initial 1000, sub 200 and final
            // 800, the row ends with initial 800 and final 1000.
            _sql_row["CM_INITIAL_BALANCE"] = (Decimal)_sql_row["CM_INITIAL_BALANCE"] - (Decimal)_sql_row["CM_SUB_AMOUNT"];
            _sql_row["CM_FINAL_BALANCE"] = (Decimal)_sql_row["CM_SUB_AMOUNT"] + (Decimal)_sql_row["CM_FINAL_BALANCE"];
            if (FeatureChips.IsCageCurrencyTypeChips((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]))
            {
              _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            }
            else
            {
              _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CURRENCY;
            }
            break;
          case CASHIER_MOVEMENT.TYPE_INCOME_TITO_TICKET_COUNT:
            // The ticket count is re-recorded as a custom delivery with its balances untouched.
            _sql_row["CM_TYPE"] = CASHIER_MOVEMENT.TYPE_CUSTOM_DELIVERY_TITO_TICKET_COUNT;
            _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CURRENCY;
            break;
          default:
            // Any other movement type has both balances zeroed rather than reversed.
            _sql_row["CM_INITIAL_BALANCE"] = 0;
            _sql_row["CM_FINAL_BALANCE"] = 0;

            if (FeatureChips.IsCageCurrencyTypeChips((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]))
            {
              _sql_row["CURRENCY_TYPE"] = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_sql_row["CM_CAGE_CURRENCY_TYPE"]);
            }
            else
            {
              _sql_row["CURRENCY_TYPE"] = CurrencyExchangeType.CURRENCY;
            }
            break;
        }

        // This overwrite has to come after the CM_DATE reads that feed the historic rate lookups
        // above.
        _sql_row["CM_DATE"] = WGDB.Now;

        // The balance increment is the negated original add amount for the listed types. For
        // example, CASH_IN_SPLIT1 with add 100 gets -100. The chip and exchange types take the
        // original sub amount, and every other type gets 0.
        switch (_cashier_movement)
        {
          case CASHIER_MOVEMENT.GP_PURCHASE_SPLIT3:
          case CASHIER_MOVEMENT.HANDPAY_CASHPAYMENT_SPLIT3:
          case CASHIER_MOVEMENT.HANDPAY_CASHPAYMENT_SPLIT3_MANUAL:
            if (_swap_mode)
            {
              // In swap mode, split 3 handpay and purchase rows are replaced by a handpay gap
              // movement.
              _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.GAP__HANDPAY__XXXX;
            }

            _sql_row["CM_BALANCE_INCREMENT"] = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            break;
          case CASHIER_MOVEMENT.CUSTODY_DEPOSIT:
          case CASHIER_MOVEMENT.CUSTODY_WITHDRAW:
          case CASHIER_MOVEMENT.CUSTODY_DEPOSIT_HANDPAY_PAYMENT:
            if (_swap_mode)
            {
              _sql_row["CM_TYPE"] = (Int32)CASHIER_MOVEMENT.GAP__XXXX__CUSTODY; // SWAP MODE: insert a gap with the amount added, subtracted
            }

            _sql_row["CM_BALANCE_INCREMENT"] = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            break;

          case CASHIER_MOVEMENT.DEPOSIT_CASH_ONLY_CHECK:
          case CASHIER_MOVEMENT.CASH_ADVANCE_PENDING_CLOSING:
          case CASHIER_MOVEMENT.CASH_ADVANCE_COVERED_BY_DEALER:
          case CASHIER_MOVEMENT.ADD_TO_TIP_POOL:
          case CASHIER_MOVEMENT.CASH_IN_TAX:
          case CASHIER_MOVEMENT.PLAY_TAX:
          case CASHIER_MOVEMENT.PROMO_IN:
          case CASHIER_MOVEMENT.PROMOTION_REDEEM:
          case CASHIER_MOVEMENT.CASH_IN_SPLIT1:
          case CASHIER_MOVEMENT.UNDO_OPERATION:
          case CASHIER_MOVEMENT.DOUBLE_WONDERS_BET_CANCELLATION:
            _sql_row["CM_BALANCE_INCREMENT"] = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            break;
          case CASHIER_MOVEMENT.CASH_DIFFERENCE:
          case CASHIER_MOVEMENT.CASH_DIFFERENCE_SHORTFALL:
            // When IsFromCashier() is false, no value is set, so the increment stays null for
            // these rows.
            if (IsFromCashier())
            {
              _sql_row["CM_BALANCE_INCREMENT"] = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
            }
            break;
          case CASHIER_MOVEMENT.CHIPS_SELL_REMAINING_AMOUNT:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_SPLIT2:
          case CASHIER_MOVEMENT.CHIPS_SALE_DEVOLUTION_FOR_TITO_TICKET_PAYMENT:
            _sql_row["CM_BALANCE_INCREMENT"] = _sql_row["CM_SUB_AMOUNT"];
            break;
          case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_MONEY_SPLIT1:
            _sql_row["CM_BALANCE_INCREMENT"] = _sql_row["CM_SUB_AMOUNT"];
            break;
          case CASHIER_MOVEMENT.TYPE_INCOME_TITO_TICKET_COUNT:
            _sql_row["CM_BALANCE_INCREMENT"] = 0;
            break;
          default:
            _sql_row["CM_BALANCE_INCREMENT"] = 0;
            break;
        }


        // The aux amount is negated only for these original types and only when it is present.
        switch (_cashier_movement)
        {
          case CASHIER_MOVEMENT.CASH_IN_TAX:
          case CASHIER_MOVEMENT.HANDPAY_CANCELLATION:
          case CASHIER_MOVEMENT.HANDPAY_VALIDATION:
          case CASHIER_MOVEMENT.CASH_DIFFERENCE:
          case CASHIER_MOVEMENT.GAMING_TABLE_CLOSE_CASH:
          case CASHIER_MOVEMENT.HANDPAY_WITHHOLDING:
          case CASHIER_MOVEMENT.PLAY_TAX:
          case CASHIER_MOVEMENT.DEPOSIT_CASH_ONLY_CHECK:
          case CASHIER_MOVEMENT.GP_PURCHASE_SPLIT3:
          case CASHIER_MOVEMENT.HANDPAY_CASHPAYMENT_SPLIT3:
          case CASHIER_MOVEMENT.HANDPAY_CASHPAYMENT_SPLIT3_MANUAL:
          case CASHIER_MOVEMENT.CASH_ADVANCE_PENDING_CLOSING:
          case CASHIER_MOVEMENT.CASH_ADVANCE_COVERED_BY_DEALER:
          case CASHIER_MOVEMENT.ADD_TO_TIP_POOL:
          case CASHIER_MOVEMENT.CUSTODY_DEPOSIT:
          case CASHIER_MOVEMENT.CUSTODY_WITHDRAW:
          case CASHIER_MOVEMENT.CUSTODY_DEPOSIT_HANDPAY_PAYMENT:
          case CASHIER_MOVEMENT.TABLE_DROPBOX_GAME_METERS:
          case CASHIER_MOVEMENT.DOUBLE_WONDERS_BET_CANCELLATION:
            if (!_sql_row.IsNull("CM_AUX_AMOUNT"))
            {
              _sql_row["CM_AUX_AMOUNT"] = -(Decimal)_sql_row["CM_AUX_AMOUNT"];
            }
            break;
        }

        // Every row's sub and add amounts are negated here, after all the branches above have read
        // their original values. Moving this earlier would flip the results of the chip and
        // exchange formulas.
        _sql_row["CM_SUB_AMOUNT"] = -(Decimal)_sql_row["CM_SUB_AMOUNT"];
        _sql_row["CM_ADD_AMOUNT"] = -(Decimal)_sql_row["CM_ADD_AMOUNT"];
        if (_sql_row.IsNull("CM_CURRENCY_DENOMINATION"))
        {
          // Null denomination and gaming table session ids become 0 in the rows to be inserted.
          _sql_row["CM_CURRENCY_DENOMINATION"] = 0;
        }

        if (_sql_row.IsNull("CM_GAMING_TABLE_SESSION_ID"))
        {
          _sql_row["CM_GAMING_TABLE_SESSION_ID"] = 0;
        }

        // Sets a new operation for the movements
        _sql_row["CM_OPERATION_ID"] = UndoOperationId;


        // Set the DataRow to Added (must be to re-insert later)
        _sql_row.AcceptChanges();
        // AcceptChanges first makes the modified row Unchanged, because SetAdded throws for rows
        // in any other state. Marking the row Added makes Save treat it as a new insert.
        _sql_row.SetAdded();
      }


      // InAmount is set only by the session/filler and commission groups. If none of those rows
      // was present, or the last one had a zero initial balance, no exchange result is returned.
      if (ExchangeResult.InAmount == 0)
      {
        ExchangeResult = null;
      }

      //"Allow refund with cash for a bank card deposit that you withdrawn from an account with bank transfer" feature code
      _approved_recharge_by_bank_transfer = IsApprovedRechargeMadeByBankTransfer(Input.OperationIdForUndo, Input.CashierSessionInfo.CashierSessionId, Trx);

      //Don't apply gaps if operation is recharge made by bank transfer
      _apply_gap_cash = true;
      // For a bank-transfer recharge, gaps are turned off only for the residue and withdrawal
      // cancel methods. NONE, and any other method, leaves them on.
      if(_approved_recharge_by_bank_transfer)
      {
        switch (Input.CancelMethod)
        {
          case BankCardCancelMethod.NONE:
            _apply_gap_cash = true;
            break;

          case BankCardCancelMethod.BANK_RESIDUE_AMOUNT:
          case BankCardCancelMethod.WITHDRAWAL_RECORD:
            _apply_gap_cash = false;
            break;
        }
      }
 
      _approved_recharge_by_card = IsApprovedRechargeMadeByCard (
        Input.OperationIdForUndo, 
        Input.CashierSessionInfo.CashierSessionId, 
        Trx);

      // A card recharge turns gaps off whatever the bank-transfer result and cancel method were.
      if (_approved_recharge_by_card)
      {
        _apply_gap_cash = false;
      }
        
      // The rows are saved inside the caller's transaction, and _apply_gap_cash as decided above
      // is passed to Save.
      return new CashierMovementsTable(CashierSessionInfo) { DataTableToSave = CashierMovements }.Save(
        Trx, 
        true, 
        _apply_gap_cash);
    } // DB_InsertUndoCashierMovements
  }
}
