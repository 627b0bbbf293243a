/*
 * Decides whether a cashier operation can be undone without leaving the cashier session short. The
 * HasEnoughCashToUndo overloads read the operation's CASHIER_MOVEMENTS rows. From the movement
 * types they derive an amount, an ISO code and an exchange type, and compare that amount with the
 * balance Cashier.UpdateSessionBalance returns for the session. Before comparing, the operation-id
 * overload lets several categories through: draw adjustments, chip or gaming-table credit, advance
 * movements, and recharges matched by IsApprovedRechargeMadeByCard or
 * IsApprovedRechargeMadeByBankTransfer. HasEnoughChipsToUndo applies the same idea to chips, using
 * chip stock or the session balance, and the remaining helpers answer yes/no questions about an
 * operation or the running process. The SQL built here runs on the caller's SqlTransaction and its
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    /// <summary>
    /// Returns true when the operation may be undone, and passes out the ISO code, exchange type
    /// and amount it derived from the movements. The out values get their defaults (empty ISO code,
    /// CURRENCY, 0) before the first exit, so an early true still leaves them defined.
    /// </summary>
    private static bool HasEnoughCashToUndo(Int64 OperationId, Int64 CashierSessionId, out CurrencyIsoType IsoType, out Decimal IsoAmount, SqlTransaction Trx)
    {
      StringBuilder _sb;
      CASHIER_MOVEMENT _mov_types;
      Currency _session_balance;
      Boolean _finished_search;

      // Set by the reverse and retrieve group; it stops FROM_AMOUNT_CONCEPT mode from choosing the
      // balance overload without ISO code.
      Boolean _has_uncommon_movement;
      // Set by draw rows; once set, the method returns true right after the zero-amount check,
      // without reading any balance.
      Boolean _is_card_adjustment;

      _has_uncommon_movement = false;
      _is_card_adjustment = false;

      _sb = new StringBuilder();
      IsoType = new CurrencyIsoType();
      IsoType.IsoCode = "";
      IsoType.Type = CurrencyExchangeType.CURRENCY;
      IsoAmount = 0;
      _session_balance = 0;
      _finished_search = false;
      // Set only by the check and card-replacement cash-in group; it makes the final result true
      // whatever the session balance.
      Boolean _correction_on_cash_without_negative_balance = false;

      //Allow all operations in EGM Gateway
      if (WGDB.IsExternalApplication() && GeneralParam.GetBoolean("Cashier.Session", "AllowNegativeBalance", false))
      {
        // Both conditions are needed here; in the AccountOperation overload the negative-balance
        // parameter alone is enough.
        return true;
      }

      // _mov_types ends up holding the type of the last row processed. It starts as DEPOSIT, so an
      // operation with no movement rows reaches the zero-amount check and returns false.
      _mov_types = CASHIER_MOVEMENT.DEPOSIT;

      // Read before the movements reader is opened, on the caller's transaction.
      Boolean _has_terminal_draw_session = HasTerminalDeskDrawPlaySession(OperationId, Trx);

      // Column ordinals used below: 0 type, 1 initial balance, 2 add amount, 3 ISO code, 4 sub
      // amount.
      _sb.AppendLine("  SELECT   CM_TYPE                         ");
      _sb.AppendLine("         , CM_INITIAL_BALANCE              ");
      _sb.AppendLine("         , CM_ADD_AMOUNT                   ");
      _sb.AppendLine("         , CM_CURRENCY_ISO_CODE            ");
      _sb.AppendLine("         , CM_SUB_AMOUNT                   ");
      _sb.AppendLine("    FROM   CASHIER_MOVEMENTS               ");
      _sb.AppendLine("   WHERE   CM_OPERATION_ID = @pOperationId ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        // No other command can run on this connection while this reader is open unless multiple
        // active result sets are enabled, which is why the draw-session lookup is done beforehand.
        using (SqlDataReader _dr = _cmd.ExecuteReader())
        {
          // Read() runs before the flag is tested, so after a case ends the search one more row is
          // fetched but not processed, and _mov_types keeps the type that ended it. The query has
          // no ORDER BY, so rows come in whatever order SQL Server returns them.
          while (_dr.Read() && !_finished_search)
          {
            // Types not listed in the switch change only _mov_types, which still decides the
            // zero-amount exemption and the IsAdvanceMovement exit below.
            _mov_types = (CASHIER_MOVEMENT)_dr.GetInt32(0);
            switch (_mov_types)
            {
              // sms recharge and prize, deposit and correction
              case CASHIER_MOVEMENT.DEPOSIT:
                // DEPOSIT rows add their CM_ADD_AMOUNT, so deposits of 50 and 30 give 80, unless a
                // row of a terminating group later overwrites the total.
                IsoAmount += _dr.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.CURRENCY_EXCHANGE:
              case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_COMMISSION:
              case CASHIER_MOVEMENT.TITO_PROMOTION_CHIPS_SALE_DEVOLUTION_FOR_RE:
              case CASHIER_MOVEMENT.TITO_PROMOTION_CHIPS_SALE_DEVOLUTION_FOR_NR:
                // Terminating groups assign CM_INITIAL_BALANCE instead of adding, which discards
                // anything earlier rows accumulated, and they end the search.
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.CHIPS_SALE:
              case CASHIER_MOVEMENT.TITO_CASHIN:
              case CASHIER_MOVEMENT.TITO_HANDPAY:
              case CASHIER_MOVEMENT.TITO_JACKPOT_MANUAL:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_REVERSE:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_COMMISSION:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_COMMISSION_REVERSE:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_MBC:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_MBC_REVERSE:
              case CASHIER_MOVEMENT.EFT_IN:
              case CASHIER_MOVEMENT.EFT_OUT:
                IsoAmount = _dr.GetDecimal(1);
                // These types are checked against the CARD balance of their ISO code, or against
                // the plain overload when FROM_AMOUNT_CONCEPT mode applies.
                IsoType.Type = CurrencyExchangeType.CARD;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.CARD_CREDIT:
              case CASHIER_MOVEMENT.PLAY_SESSION_FROM_GAMING_TABLES:
                IsoAmount = _dr.GetDecimal(1);
                // GAMING_TABLE_CREDIT makes the method return true after the zero-amount check,
                // without reading a balance.
                IsoType.Type = CurrencyExchangeType.GAMING_TABLE_CREDIT;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN_COMMISSION:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CARD:
              case CASHIER_MOVEMENT.CHECK:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_AS_CHECK:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_AS_CARD:
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CHECK;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                // Only this group sets the flag, so undoing a check or card-replacement cash-in
                // passes even when the CHECK balance is below IsoAmount.
                _correction_on_cash_without_negative_balance = true;
                break;

              case CASHIER_MOVEMENT.BANK_TRANSFER:
              case CASHIER_MOVEMENT.BANK_TRANSFER_COMMISSION:
              case CASHIER_MOVEMENT.CURRENCY_BANK_TRANSFER_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_BANK_TRANSFER_SPLIT2:
              case CASHIER_MOVEMENT.RESERVE_REDEEM_TO_HANDPAY:
              case CASHIER_MOVEMENT.BANK_CARD_DEPOSIT:
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.BANK_TRANSFER;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.REDEEM_ONLY_COMISSION:
                // Subtracts CM_SUB_AMOUNT: a deposit of 100 and a commission row of 5 give 95. A
                // commission row alone gives -5, which is not zero and so passes the zero-amount
                // check.
                IsoAmount -= _dr.GetDecimal(4);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN_REVERSE:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN_COMMISSION_REVERSE:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CARD_REVERSE:
              case CASHIER_MOVEMENT.CHECK_REVERSE:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_REVERSE_AS_CHECK:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_REVERSE_AS_CARD:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_REVERSE:
              case CASHIER_MOVEMENT.CARD_DEPOSIT_RETRIEVE_CREDIT:
              case CASHIER_MOVEMENT.CARD_DEPOSIT_RETRIEVE_REVERT:
              case CASHIER_MOVEMENT.CARD_TOTAL_EXCHANGE_REVERT:
                // Together with CARD type, this flag means the balance is always read through the
                // overload with ISO code and type, whatever the undo mode.
                _has_uncommon_movement = true;
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CARD;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.RESERVE_CREDIT:
              case CASHIER_MOVEMENT.TITO_TITO_TICKET_REDEMPTION:
                // RESERVE_CREDIT lies at the start of the IsAdvanceMovement range, so when it ends
                // the search the method returns true before any balance check.
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.RESERVE_MODIFY:
                // Overwrites the total with CM_SUB_AMOUNT but keeps reading, so later rows can
                // still change both the amount and _mov_types.
                IsoAmount = _dr.GetDecimal(4);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_CASHDESK_DRAW:
                IsoAmount += _dr.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                // A cash desk draw ticket marks a card adjustment, which returns true once the
                // total is nonzero.
                _is_card_adjustment = true;
                break;

              case CASHIER_MOVEMENT.TERMINAL_DRAW_BALANCE_DECREASE:
                // Check if operation is part of a cash desk draw
                if (_has_terminal_draw_session)
                {
                  // Without a terminal draw session these rows are ignored, and the amount stays
                  // as other rows set it.
                  IsoAmount += _dr.GetDecimal(2);
                  IsoType.Type = CurrencyExchangeType.CURRENCY;
                  IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                  _is_card_adjustment = true;
                }

                break;

              // ticket generation
              case CASHIER_MOVEMENT.TICKET_OUT:
                IsoAmount += _dr.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.COMMON_EGM_CORRECTION_ON_CASH:
                // The ISO code is forced to the national currency instead of the row's code.
                // CM_ADD_AMOUNT replaces any earlier total without ending the search.
                IsoAmount = _dr.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = CurrencyExchange.GetNationalCurrency();
                break;

              case CASHIER_MOVEMENT.COMMON_EGM_RECHARGE:
                // Replaces the total with CM_INITIAL_BALANCE but, unlike the terminating groups,
                // lets later rows keep changing it.
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.UNDO_COMMON_EGM_RECHARGE:
              case CASHIER_MOVEMENT.UNDO_COMMON_EGM_PRIZE:
              case CASHIER_MOVEMENT.UNDO_COMMON_EGM_CORRECTION_ON_CASH:
                // Move that affect cashier session but negative value not allowed
                IsoType.Type = CurrencyExchangeType.CARD;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                // These undo rows take CM_ADD_AMOUNT and end the search.
                IsoAmount = _dr.GetDecimal(2);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.EDITED_HANDPAY:
                // CASINOCHIP_RE makes the method return true after the zero-amount check, so an
                // edited handpay needs only a nonzero CM_SUB_AMOUNT.
                IsoType.Type = CurrencyExchangeType.CASINOCHIP_RE;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                IsoAmount = _dr.GetDecimal(4);
                _finished_search = true;
                break;

            }
          }
        }
      }

      // Only these two final types may leave a zero amount without failing. For any other type, a
      // total of 0, including no rows at all, returns false, while a negative total continues.
      switch (_mov_types)
      {
        case CASHIER_MOVEMENT.UNDO_MOVEMENT_FOR_SALES_LIMIT:
          break;
        case CASHIER_MOVEMENT.CHANGE_STACKER_CONTENTS:
          break;
        default:
          if (IsoAmount == 0)
          {
            // no cashier movements
            return false;
          }
          break;
      }

      if (_is_card_adjustment)
      {
        return true;
      }

      if (IsoType.Type == CurrencyExchangeType.CASINOCHIP_RE || IsoType.Type == CurrencyExchangeType.GAMING_TABLE_CREDIT)
      {
        // Chips Purchase,
        // Only restore the amount of Cashier.
        return true;
      }

      // IsAdvanceMovement sees only _mov_types, the type of the last row processed, not every
      // reserve row the operation has.
      if (IsAdvanceMovement(_mov_types))
      {
        return true;
      }

      Boolean _is_approved_recharge_made_by_bank_transfer;
      Boolean _is_approved_recharge_made_by_card;
      // Both lookups share one try block: if either query throws, both results count as false and
      // the balance check decides.
      try
      {
        _is_approved_recharge_made_by_bank_transfer = IsApprovedRechargeMadeByBankTransfer(OperationId, CashierSessionId, Trx);
        _is_approved_recharge_made_by_card = IsApprovedRechargeMadeByCard(OperationId, CashierSessionId, Trx);
      }
      catch (Exception _ex)
      {
        Log.Error("Error in Class OperationUndo => IsApprovedRechargeMadeByCardOrBankTransfer. OperationId:" + OperationId.ToString() + "; CashierSessionId:" + CashierSessionId.ToString());
        Log.Exception(_ex);
        _is_approved_recharge_made_by_bank_transfer = false;
        _is_approved_recharge_made_by_card = false;
      }

      // A recharge matched to an approved pinpad transaction, or to a card or bank-transfer split
      // movement of this session, is allowed without a balance check.
      if (_is_approved_recharge_made_by_bank_transfer || _is_approved_recharge_made_by_card)
      {
        return true;
      }

      Boolean _is_native_currency_and_bank_card;
      _session_balance = 0;
      // National-currency cash is read through the overload without ISO code; any other code or
      // type reads the balance for that code and exchange type.
      _is_native_currency_and_bank_card = 
        IsoType.IsoCode == CurrencyExchange.GetNationalCurrency() && IsoType.Type == CurrencyExchangeType.CURRENCY;

      Boolean _is_reduced_by_concept;
      // In FROM_AMOUNT_CONCEPT mode the overload without ISO code is used for every type, unless
      // an uncommon movement was seen.
      _is_reduced_by_concept = 
        WELVOLIA.CommonA.Misc.GetBankCardUndoMode() == WELVOLIA.CommonA.Misc.BankCardUndoMode.FROM_AMOUNT_CONCEPT && !_has_uncommon_movement;

      if (_is_native_currency_and_bank_card || _is_reduced_by_concept)
      {
        _session_balance = Cashier.UpdateSessionBalance(Trx, CashierSessionId, 0, GU_USER_TYPE.USER);
      }
      else
      {
        _session_balance = Cashier.UpdateSessionBalance(Trx, CashierSessionId, 0, IsoType.IsoCode, IsoType.Type, GU_USER_TYPE.USER);
      }
      
      // Any one of three passes: bank transfer refunds enabled, a balance at least IsoAmount, or a
      // check-type movement. Example: IsoAmount 150 with a balance of 100 returns false unless one
      // of the others holds, while a balance of exactly 150 passes.
      return (WELVOLIA.CommonA.Misc.IsBankTransRefundEnabled() || (Decimal)_session_balance >= IsoAmount) || _correction_on_cash_without_negative_balance;

    } // HasEnoughCashToUndo

    /// <summary>
    /// True for any type whose numeric value lies between RESERVE_CREDIT and RESERVE_MODIFY
    /// inclusive, or for RESERVE_REDEEM_TO_HANDPAY. It depends on the enum's numeric order, so
    /// members placed inside that range also count. &amp;&amp; binds tighter than ||, so the third
    /// test stands alone.
    /// </summary>
    private static Boolean IsAdvanceMovement(CASHIER_MOVEMENT type)
    {
      if (type >= CASHIER_MOVEMENT.RESERVE_CREDIT &&    // CASHIER_MOVEMENT.RESERVE_CREDIT
          type <= CASHIER_MOVEMENT.RESERVE_MODIFY ||    // CASHIER_MOVEMENT.RESERVE_MODIFY
          type == CASHIER_MOVEMENT.RESERVE_REDEEM_TO_HANDPAY) // CASHIER_MOVEMENT.RESERVE_REDEEM_TO_HANDPAY
      {
        return true;
      }
      else
      {
        return false;
      }
    }


    /// <summary>
    /// Checks if a recharge operation has made by card and approved as result of a approved pinpad transaction
    /// </summary>
    private static Boolean IsApprovedRechargeMadeByCard(Int64 OperationId, Int64 CashierSessionId, SqlTransaction Trx)
    {
      Boolean _there_is_pinpad_operation;
      System.Text.StringBuilder _sb_make_query;
      _there_is_pinpad_operation = false;


      // Matches movements of this operation in this session that have a pinpad transaction in
      // Approved status. GROUP BY collapses several matching rows into one.
      _sb_make_query = new System.Text.StringBuilder();
      _sb_make_query.AppendLine("  SELECT CM_OPERATION_ID                                                ");
      _sb_make_query.AppendLine("  FROM CASHIER_SESSIONS                                                 ");
      _sb_make_query.AppendLine("    INNER JOIN CASHIER_MOVEMENTS ON CM_SESSION_ID = CS_SESSION_ID       ");
      _sb_make_query.AppendLine("    INNER JOIN PINPAD_TRANSACTIONS ON PT_OPERATION_ID = CM_OPERATION_ID ");
      _sb_make_query.AppendLine("  WHERE                                                                 ");
      _sb_make_query.AppendLine("    CS_SESSION_ID = @pCashierSessionId                                  ");
      _sb_make_query.AppendLine("    AND CM_OPERATION_ID = @pOperationId                                 ");
      _sb_make_query.AppendLine("    AND PT_STATUS = @pApprovedStatus                                    ");
      _sb_make_query.AppendLine("  GROUP BY CM_OPERATION_ID                                              ");

      using (SqlCommand _sql_command = new SqlCommand(_sb_make_query.ToString(), Trx.Connection, Trx))
      {
        _sql_command.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_command.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
        _sql_command.Parameters.Add("@pApprovedStatus", SqlDbType.Int).Value = (Int32)PinPadTransaction.LocalStatus.Approved;

        // ExecuteScalar returns null when the query yields no row, so any returned row counts as a
        // match.
        _there_is_pinpad_operation = (_sql_command.ExecuteScalar() != null);
      }

      if (!_there_is_pinpad_operation)
      {
        //Try to looking for Split1 or Split2 movements , because they do not have associated operation.
        StringBuilder _sb_make_query2;
        // This fallback needs only a card exchange split movement of the operation in the session,
        // with no pinpad status involved.
        _sb_make_query2 = new StringBuilder();
        _sb_make_query2.AppendLine("    SELECT  CM_OPERATION_ID                            ");
        _sb_make_query2.AppendLine("      FROM  CASHIER_SESSIONS                           ");
        _sb_make_query2.AppendLine("INNER JOIN  CASHIER_MOVEMENTS                          ");
        _sb_make_query2.AppendLine("        ON  CM_SESSION_ID     = CS_SESSION_ID          ");
        _sb_make_query2.AppendLine("     WHERE  CS_SESSION_ID     = @pCashierSessionId     ");
        _sb_make_query2.AppendLine("       AND  CM_OPERATION_ID   = @pOperationId          ");
        _sb_make_query2.AppendLine("       AND  CM_TYPE IN  (@pCurrencyCardExchangeSplit1  ");
        _sb_make_query2.AppendLine("                       , @pCurrencyCardExchangeSplit2) ");
        _sb_make_query2.AppendLine("  GROUP BY CM_OPERATION_ID                             ");

        using (SqlCommand _sql_command2 = new SqlCommand(_sb_make_query2.ToString(), Trx.Connection, Trx))
        {
          _sql_command2.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_command2.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _sql_command2.Parameters.Add("@pCurrencyCardExchangeSplit1", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1;
          _sql_command2.Parameters.Add("@pCurrencyCardExchangeSplit2", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT2;

          _there_is_pinpad_operation = (_sql_command2.ExecuteScalar() != null);
        }
      }
      // True when either query matched; the second runs only when the first found nothing.
      return _there_is_pinpad_operation;
    }

    /// <summary>
    /// Checks if a recharge operation has made by bank transfer and approved as result of a approved bank transfer
    /// </summary>
    private static Boolean IsApprovedRechargeMadeByBankTransfer(Int64 OperationId, Int64 CashierSessionId, SqlTransaction Trx)
    {
      Boolean _there_is_pinpad_operation;
      System.Text.StringBuilder _sb_make_query3;
      _there_is_pinpad_operation = false;


      // Looks only for bank transfer split movements of this operation in this session; no
      // transfer status is read.
      _sb_make_query3 = new System.Text.StringBuilder();
      _sb_make_query3.AppendLine("  SELECT  CM_OPERATION_ID                           ");
      _sb_make_query3.AppendLine("  FROM  CASHIER_SESSIONS                            ");
      _sb_make_query3.AppendLine("    INNER JOIN  CASHIER_MOVEMENTS                   ");
      _sb_make_query3.AppendLine("      ON  CM_SESSION_ID   = CS_SESSION_ID           ");
      _sb_make_query3.AppendLine("  WHERE  CS_SESSION_ID    = @pCashierSessionId      ");
      _sb_make_query3.AppendLine("    AND  CM_OPERATION_ID  = @pOperationId           ");
      _sb_make_query3.AppendLine("    AND  CM_TYPE IN (@pCurrencyBankTransferSplit1   ");
      _sb_make_query3.AppendLine("                    , @pCurrencyBankTransferSplit2) ");
      _sb_make_query3.AppendLine("  GROUP BY CM_OPERATION_ID                          ");

      using (SqlCommand _sql_command = new SqlCommand(_sb_make_query3.ToString(), Trx.Connection, Trx))
      {
        _sql_command.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _sql_command.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
        _sql_command.Parameters.Add("@pCurrencyBankTransferSplit1", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.CURRENCY_BANK_TRANSFER_SPLIT1;
        _sql_command.Parameters.Add("@pCurrencyBankTransferSplit2", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.CURRENCY_BANK_TRANSFER_SPLIT2;

        // A non-null scalar means at least one split movement exists.
        _there_is_pinpad_operation = (_sql_command.ExecuteScalar() != null);
      }
      return _there_is_pinpad_operation;
    }

    /// <remarks>If callded from another oprocess (ej. SPLIT) the CommandLineArgs field would be blank, therefore called from NUBBY</remarks>
    private static Boolean IsFromCashier()
    {
      String[] _args;

      // The first element of GetCommandLineArgs is the program name, so the test below is a
      // case-insensitive substring match on it, and an empty array gives false.
      _args = Environment.GetCommandLineArgs();
      if (_args.Length == 0)
      {
        return false;
      }

      // For example, a path ending in welvolia.cashier.exe matches once both sides are
      // upper-cased.
      return (_args[0].ToUpperInvariant().Contains("WELVOLIA.CASHIER".ToUpperInvariant()));
    }

    /// <summary>
    /// Variant keyed by an AccountOperations.Operation that reads only its OperationId. The
    /// negative-balance parameter alone returns true here, with the out values still at their
    /// defaults. Apart from that, it passes only on draw movements or a sufficient balance, with no
    /// pinpad, bank transfer, advance or chip exits.
    /// </summary>
    private static Boolean HasEnoughCashToUndo(AccountOperations.Operation AccountOperation, Int64 CashierSessionId, out CurrencyIsoType IsoType, out Decimal IsoAmount, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Currency _session_balance;
      Boolean _finished_search;
      // Set only by draw rows; here it returns true before any balance is read, rather than
      // changing which balance is read.
      Boolean _has_uncommon_movement;

      _has_uncommon_movement = false;
      _sb = new StringBuilder();
      IsoType = new CurrencyIsoType();
      IsoType.IsoCode = "";
      IsoType.Type = CurrencyExchangeType.CURRENCY;
      IsoAmount = 0;
      _session_balance = 0;
      _finished_search = false;

      //Allow all operations in EGM Gateway
      if (GeneralParam.GetBoolean("Cashier.Session", "AllowNegativeBalance", false))
      {
        return true;
      }

      // Same columns and ordinals as the other overload.
      _sb.AppendLine("  SELECT   CM_TYPE                         ");
      _sb.AppendLine("         , CM_INITIAL_BALANCE              ");
      _sb.AppendLine("         , CM_ADD_AMOUNT                   ");
      _sb.AppendLine("         , CM_CURRENCY_ISO_CODE            ");
      _sb.AppendLine("         , CM_SUB_AMOUNT                   ");
      _sb.AppendLine("    FROM   CASHIER_MOVEMENTS               ");
      _sb.AppendLine("   WHERE   CM_OPERATION_ID = @pOperationId ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = AccountOperation.OperationId;
        using (SqlDataReader _dr = _cmd.ExecuteReader())
        {
          // As above, one extra row may be fetched after the search ends. Unlisted types are
          // skipped, and since no last type is kept, nothing can exempt a zero amount.
          while (_dr.Read() && !_finished_search)
          {
            switch ((CASHIER_MOVEMENT)_dr.GetInt32(0))
            {
              // sms recharge and prize, deposit and correction
              case CASHIER_MOVEMENT.DEPOSIT:
              // ticket generation
              case CASHIER_MOVEMENT.TICKET_OUT:
                // DEPOSIT and TICKET_OUT both accumulate CM_ADD_AMOUNT.
                IsoAmount += _dr.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.CURRENCY_EXCHANGE:
              case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_COMMISSION:
              case CASHIER_MOVEMENT.RESERVE_CREDIT:
              case CASHIER_MOVEMENT.TITO_PROMOTION_CHIPS_SALE_DEVOLUTION_FOR_RE:
              case CASHIER_MOVEMENT.TITO_PROMOTION_CHIPS_SALE_DEVOLUTION_FOR_NR:
              case CASHIER_MOVEMENT.TITO_TITO_TICKET_REDEMPTION:
                // RESERVE_CREDIT and ticket redemption end the search as CURRENCY here and still
                // face the balance check, since this overload has no advance-movement exit.
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT2:
              case CASHIER_MOVEMENT.CHIPS_SALE:
              case CASHIER_MOVEMENT.TITO_CASHIN:
              case CASHIER_MOVEMENT.TITO_HANDPAY:
              case CASHIER_MOVEMENT.TITO_JACKPOT_MANUAL:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN_REVERSE:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN_COMMISSION_REVERSE:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CARD_REVERSE:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_REVERSE:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_COMMISSION:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_COMMISSION_REVERSE:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_MBC:
              case CASHIER_MOVEMENT.FOREIGN_CURRENCY_PURCHASE_MBC_REVERSE:
              case CASHIER_MOVEMENT.CHECK_REVERSE:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_REVERSE_AS_CHECK:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_REVERSE_AS_CARD:
                IsoAmount = _dr.GetDecimal(1);
                // Reverse movements of checks and card replacement are grouped with CARD here,
                // with no extra flag.
                IsoType.Type = CurrencyExchangeType.CARD;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.CARD_CREDIT:
              case CASHIER_MOVEMENT.PLAY_SESSION_FROM_GAMING_TABLES:
                IsoAmount = _dr.GetDecimal(1);
                // GAMING_TABLE_CREDIT has no early exit in this overload; it must be covered by
                // the session balance.
                IsoType.Type = CurrencyExchangeType.GAMING_TABLE_CREDIT;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CASH_IN_COMMISSION:
              case CASHIER_MOVEMENT.BANK_TRANSFER_AND_CARD_REPLACEMENT_CARD:
              case CASHIER_MOVEMENT.CHECK:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_AS_CHECK:
              case CASHIER_MOVEMENT.TITO_CHIPS_PURCHASE_AS_CARD:
                IsoAmount = _dr.GetDecimal(1);
                // CHECK type has no override here, so the session balance must cover the amount.
                IsoType.Type = CurrencyExchangeType.CHECK;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.BANK_TRANSFER:
              case CASHIER_MOVEMENT.BANK_TRANSFER_COMMISSION:
              case CASHIER_MOVEMENT.CURRENCY_BANK_TRANSFER_SPLIT1:
              case CASHIER_MOVEMENT.CURRENCY_BANK_TRANSFER_SPLIT2:
              case CASHIER_MOVEMENT.RESERVE_REDEEM_TO_HANDPAY:
              case CASHIER_MOVEMENT.BANK_CARD_DEPOSIT:
                IsoAmount = _dr.GetDecimal(1);
                IsoType.Type = CurrencyExchangeType.BANK_TRANSFER;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                _finished_search = true;
                break;

              case CASHIER_MOVEMENT.REDEEM_ONLY_COMISSION:
                // Subtracts CM_SUB_AMOUNT; a commission of 5 alone leaves -5, which passes the
                // zero check and is then compared with the balance.
                IsoAmount -= _dr.GetDecimal(4);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.RESERVE_MODIFY:
                // Overwrites the total with CM_SUB_AMOUNT and keeps reading.
                IsoAmount = _dr.GetDecimal(4);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                break;

              case CASHIER_MOVEMENT.TERMINAL_DRAW_BALANCE_DECREASE:
              case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_CASHDESK_DRAW:
                IsoAmount += _dr.GetDecimal(2);
                IsoType.Type = CurrencyExchangeType.CURRENCY;
                IsoType.IsoCode = _dr.IsDBNull(3) ? "" : _dr.GetString(3);
                // Draw rows make the method return true once the total is nonzero.
                _has_uncommon_movement = true;
                break;

            }
          }
        }
      }

      // Unlike the other overload, a zero total fails for every movement type.
      if (IsoAmount == 0)
      {
        // no cashier movements
        return false;
      }

      if (_has_uncommon_movement)
      {
        return true;
      }

      // The choice rests only on the ISO code: a national-currency amount of any exchange type,
      // CARD or CHECK included, is read through the overload without ISO code and type.
      if (IsoType.IsoCode != CurrencyExchange.GetNationalCurrency())
      {
        _session_balance = Cashier.UpdateSessionBalance(Trx, CashierSessionId, 0, IsoType.IsoCode, IsoType.Type, GU_USER_TYPE.USER);
      }
      else
      {
        _session_balance = Cashier.UpdateSessionBalance(Trx, CashierSessionId, 0, GU_USER_TYPE.USER);
      }

      // The balance for the ISO code and type is compared with the amount gathered from the
      // movements in that currency.
      return ((Decimal)_session_balance >= IsoAmount);

    } // HasEnoughCashToUndo

    /// <summary>
    /// Returns whether the session can give back an operation's chips. Outside a gaming table it
    /// first checks chip stock or the session balance, then compares the undo amount with a
    /// denomination total.
    /// </summary>
    private static Boolean HasEnoughChipsToUndo(Currency Amount, Int64 CashierSessionId, Int64 OperationId, SqlTransaction Trx)
    {
      Decimal _total_balance_by_denomination;
      Decimal _total_balance_by_currency;

      // Chips Operation
      FeatureChips.ChipsOperation _chips_operation;

      // Built from the session and operation ids with national currency and NOT_SET type; its
      // ChipsUnits, ChipsAmount, IsoCode and CurrencyExchangeType drive the checks below.
      _chips_operation = new FeatureChips.ChipsOperation(CashierSessionId,
                                                         OperationId,
                                                         0,
                                                         0,
                                                         CurrencyExchange.GetNationalCurrency(),
                                                         CASHIER_MOVEMENT.NOT_SET);

      _total_balance_by_denomination = 0;
      _total_balance_by_currency = 0;

      // Check Operation amounr available at Chips Stock count
      if (!GamingTablesSessions.GamingTableInfo.IsGamingTable)
      {
        // With stock control on, every chip id of the operation must be known to
        // FeatureChips.Chips and have enough units in stock. No balance is read in this branch.
        if (GeneralParam.GetBoolean("GamingTables", "ChipsStockControl", false))
        {
          foreach (KeyValuePair<Int64, Int32> _pair in _chips_operation.ChipsUnits)
          {
            // The condition reduces to: chip id unknown, or more units than its stock. Example: 12
            // units of a chip with 10 in stock returns false.
            if (!FeatureChips.Chips.ContainsKey(_pair.Key) || FeatureChips.Chips.ContainsKey(_pair.Key) && _pair.Value > FeatureChips.Chips.GetChip(_pair.Key).Stock)
            {
              return false;
            }
          }
        }
        else
        {
          // Without stock control, Amount must not exceed the session balance for the chips' ISO
          // code and exchange type, converted to Int64.
          _total_balance_by_currency = (Int64)Cashier.UpdateSessionBalance(Trx,
                                                                           CashierSessionId,
                                                                           0,
                                                                           _chips_operation.IsoCode,
                                                                           _chips_operation.CurrencyExchangeType,
                                                                           GU_USER_TYPE.USER);

          if (Amount.SqlMoney.Value > _total_balance_by_currency)
          {
            return false;
          }
        }
      }

      // Check amount available on session
      _total_balance_by_denomination = 0;

      //Check if session have enough amount for undo all the denominations, filtering to only the chips on session,

      if (WELVOLIA.CommonA.Misc.CageDenominationsShowMode() == Bralavia.Constants.Legacy.Cages.ShowDenominationsMode.ShowAll)
      {
        // In ShowAll mode the denomination total is that same session balance, converted to Int64.
        _total_balance_by_denomination = (Int64)Cashier.UpdateSessionBalance(Trx,
                                                                             CashierSessionId,
                                                                             0,
                                                                             _chips_operation.IsoCode,
                                                                             _chips_operation.CurrencyExchangeType,
                                                                             GU_USER_TYPE.USER);
      }
      else
      {
        // In any other mode the total is the operation's own chip amount, added to the zero set
        // just before.
        _total_balance_by_denomination += _chips_operation.ChipsAmount;
      }

      // For a foreign chip currency the chip amount is compared; for national currency the Amount
      // argument is. Both comparisons are inclusive, so equal values pass.
      if (_chips_operation.IsoCode != CurrencyExchange.GetNationalCurrency())
      {
        return _chips_operation.ChipsAmount.SqlMoney.Value <= _total_balance_by_denomination;
      }
      else
      {
        return Amount.SqlMoney.Value <= _total_balance_by_denomination;
      }

    } // HasEnoughChipsToUndo

    private static Boolean HasTickets(Int64 OperationId, out List<Int64> TicketsList, SqlTransaction Trx)
    {
      // Returns false when the lookup reports failure or finds no tickets; TicketsList holds
      // whatever the lookup set.
      if (!WELVOLIA.CommonA.Ticket.DB_GetTicketsFromOperation(OperationId, out TicketsList))
      {
        return false;
      }

      if (TicketsList.Count == 0)
      {
        return false;
      }

      return true;
    } // HasTickets

    private static Boolean HasPromoUNR(Int64 OperationId, SqlTransaction Trx)
    {
      int _count;
      System.Text.StringBuilder _sb;

      _sb = new System.Text.StringBuilder();

      // Counts the operation's promotions whose prize type is not None. ISNULL turns a NULL prize
      // type into None, so those rows are excluded too, and the index hint forces
      // IX_acp_operation_id.
      _sb.AppendLine("  SELECT   COUNT(*)                         ");
      _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS WITH(INDEX(IX_acp_operation_id)) ");
      _sb.AppendLine("   WHERE   ACP_OPERATION_ID = @pOperationId ");
      _sb.AppendLine("     AND   ISNULL(ACP_PRIZE_TYPE, @pTypeNone) != @pTypeNone  ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _cmd.Parameters.Add("@pTypeNone", SqlDbType.Int).Value = Bralavia.Constants.Legacy.Promotions.PrizeType.None;

        // COUNT(*) always yields one row, so the cast never meets a null.
        _count = (Int32)_cmd.ExecuteScalar();
      }

      return _count > 0;
    } // HasPromoUNR

    private static Boolean HasCashDeskDrawPlaySession(Int64 OperationId, SqlTransaction Trx)
    {
      int _count;
      System.Text.StringBuilder _sb;

      _sb = new System.Text.StringBuilder();

      // Counts the operation's account movements that are cash desk draw cash-ins, plus terminal
      // draw adds when terminal draw is enabled.
      _sb.AppendLine("  SELECT   COUNT(*)                                            ");
      _sb.AppendLine("    FROM   ACCOUNT_MOVEMENTS WITH(INDEX(IX_am_operation_id))   ");

      if (GamingTableBusinessLogic.IsEnableCashDeskDealerTicketsValidation())
      {
        // Added only when dealer ticket validation is enabled. No account_operations column is
        // used, and any duplicate rows the join creates raise the count without changing the > 0
        // result.
        _sb.AppendLine(" left join account_operations on am_operation_id = ao_operation_id ");
      }

      _sb.AppendLine("   WHERE   AM_OPERATION_ID = @pOperationId                     ");
      _sb.AppendLine("     AND   AM_TYPE       in (@pType                            ");

      // The IN list gains @pType2 under the same condition that adds the parameter below; both
      // tests must agree, or the command names a parameter it lacks.
      if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
      {
        _sb.AppendLine("                            , @pType2                          ");
      }

      _sb.AppendLine("                            )                                  ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = MovementType.CashdeskDrawCashIn;

        if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
        {
          _cmd.Parameters.Add("@pType2", SqlDbType.Int).Value = MovementType.TerminalDrawAdd;
        }

        _count = (Int32)_cmd.ExecuteScalar();
      }

      return _count > 0;
    } // HasCashDeskDrawPlaySession


  } // class
} // namespace WELVOLIA.Common
