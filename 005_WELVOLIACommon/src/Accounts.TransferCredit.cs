/*
 * Moves the whole redeemable balance of one account to another inside the caller's SQL
 * transaction, and records the move as operations, account and cashier movements and printable
 * vouchers. DB_TransferAllRedeemableCredit reads both balances, vets the source through
 * CanTransferCredit and the target for an active play session, then applies a negative delta to
 * the source and a positive one to the target. After that it adjusts the initial cash-in columns,
 * writes operations and movements, cancels not-redeemable promotions on the source when it still
 * holds such balance, and builds the vouchers. TransferCreditAmounts carries the before, moved and
 * after figures into the transfer voucher. TranslateTransferCreditResultToMessage turns an outcome
 * code into user text, and the enums define those codes and the PIN request values.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Data.SqlClient;


namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Every statement runs on Trx, and this method neither commits nor rolls it back, so on an
    /// error return the caller decides what happens to updates already made. VouchersToPrint stays
    /// null on every return before both movement tables are saved.
    /// </summary>
    public static TRANSFER_CREDIT_RESULT DB_TransferAllRedeemableCredit(CardData SourceAccount,
                                                                        CardData TargetAccount,
                                                                        CashierSessionInfo InfoCashierSession,
                                                                        out ArrayList VouchersToPrint,
                                                                        SqlTransaction Trx)
    {
      // An out parameter must be assigned on all paths, including the early returns and the catch.
      VouchersToPrint = null;

      try
      {
        // Operattion Handler
        Int64 OperationId;

        // Read balance from DB for SourceAccount
        MultiPromos.AccountBalance SourceBalance;
        Decimal _source_points;
        // Passing AccountBalance.Zero leaves the source balance unchanged while returning it in
        // SourceBalance, and that returned balance fixes every amount moved below.
        if (!MultiPromos.Trx_UpdateAccountBalance(SourceAccount.AccountId, MultiPromos.AccountBalance.Zero, 0,
                                                  out SourceBalance, out _source_points, Trx))
        {
          return TRANSFER_CREDIT_RESULT.ERROR;
        }

        CardData SourceCard = new CardData();
        // The full card data is needed for CanTransferCredit, for MaxDevolution in the cash-in
        // increment and for the not-redeemable check later on.
        if (!CardData.DB_CardGetAllData(SourceAccount.AccountId, SourceCard, Trx))
        {
          return TRANSFER_CREDIT_RESULT.ERROR;
        }

        // Can the source account transfer the credit?
        TRANSFER_CREDIT_RESULT _result;
        _result = CanTransferCredit(SourceCard);
        // ERROR_SOURCE_ACCOUNT_HAVE_PROMO falls through to the same transfer path as TRANSFER_OK,
        // so a source with promotions still transfers. Every other result from CanTransferCredit
        // is returned unchanged by the default branch.
        switch (_result)
        {
          case TRANSFER_CREDIT_RESULT.TRANSFER_OK:
          case TRANSFER_CREDIT_RESULT.ERROR_SOURCE_ACCOUNT_HAVE_PROMO:
            // Read balance from DB for TargetAccount
            Int64 PlayOperationId;
            MultiPromos.AccountBalance TargetBalance;
            // This overload also yields the target's play operation id; a nonzero id stops the
            // transfer with ERROR_TARGET_ACCOUNT_PLAYING before either balance is changed.
            if (!MultiPromos.Trx_UpdateAccountBalance(TargetAccount.AccountId, MultiPromos.AccountBalance.Zero,
                                                          out TargetBalance, out PlayOperationId, Trx))
            {
              return TRANSFER_CREDIT_RESULT.ERROR;
            }

            if (PlayOperationId != 0)
            {
              return TRANSFER_CREDIT_RESULT.ERROR_TARGET_ACCOUNT_PLAYING;
            }

            // Create the movement lines
            MultiPromos.AccountBalance _moved_balance;
            MultiPromos.AccountBalance _source_account_update;
            MultiPromos.AccountBalance _target_account_update;

            // The moved amount copies the source's Redeemable, PromoRedeemable, Reserved and
            // ModeReserved, and passes zero as the third component, so that part of the balance
            // stays on the source.
            _moved_balance = new MultiPromos.AccountBalance(SourceBalance.Redeemable, SourceBalance.PromoRedeemable,
                                                            0, SourceBalance.Reserved, SourceBalance.ModeReserved);

            TransferCreditAmounts _transfer_movements = new TransferCreditAmounts();

            // Initial figures are captured before the two deltas below. The source gets
            // Negate(_moved_balance, true) and the target gets _moved_balance, and either update
            // failing returns ERROR.
            _transfer_movements.SourceInitialRedeemableBalance = SourceBalance.TotalRedeemable;
            _transfer_movements.TargetInitialRedeemableBalance = TargetBalance.TotalRedeemable;

            // Both transferred amounts are the same figure, so the voucher shows the source losing
            // exactly what the target gains.
            _transfer_movements.SourceTransferredAmount = _moved_balance.TotalRedeemable;
            _transfer_movements.TargetTransferredAmount = _moved_balance.TotalRedeemable;

            // Update balance for SourceAccount: decrease balance
            if (!MultiPromos.Trx_UpdateAccountBalance(SourceAccount.AccountId,
                                                      MultiPromos.AccountBalance.Negate(_moved_balance, true),
                                                      out _source_account_update, Trx))
            {
              return TRANSFER_CREDIT_RESULT.ERROR;
            }

            // Update balance for TargetAccount: increase balance
            if (!MultiPromos.Trx_UpdateAccountBalance(TargetAccount.AccountId, _moved_balance,
                                                      out _target_account_update, Trx))
            {
              return TRANSFER_CREDIT_RESULT.ERROR;
            }

            // Final figures are the balances returned by the two updates, not values computed
            // here.
            _transfer_movements.SourceFinalRedeemableBalance = _source_account_update.TotalRedeemable;
            _transfer_movements.TargetFinalRedeemableBalance = _target_account_update.TotalRedeemable;
            
            // Execute Update Query  in account
            StringBuilder _sb;

            _sb = new StringBuilder();
            // On the source, the initial cash-in is reset to zero and the cancellable operation id
            // cleared. The statement must affect exactly one row, or the transfer returns ERROR.
            _sb.AppendLine("UPDATE   ACCOUNTS ");
            _sb.AppendLine("   SET   AC_INITIAL_CASH_IN           = 0 ");
            _sb.AppendLine("       , AC_CANCELLABLE_OPERATION_ID  = NULL ");
            _sb.AppendLine("       , AC_LAST_ACTIVITY             = GETDATE() ");
            _sb.AppendLine(" WHERE   AC_ACCOUNT_ID                = @pAccountId ");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = SourceAccount.AccountId;

              if (_sql_cmd.ExecuteNonQuery() != 1)
              {
                return TRANSFER_CREDIT_RESULT.ERROR;
              }
            }

            // Setting Length to 0 empties the builder so the target statement is built in the same
            // instance.
            _sb.Length = 0;

            //      o  AC_INITIAL_CASH_IN
            _sb.AppendLine("UPDATE   ACCOUNTS ");
            _sb.AppendLine("   SET   AC_INITIAL_CASH_IN           = AC_INITIAL_CASH_IN + @pInitialCashInIncrement ");
            _sb.AppendLine("       , AC_LAST_ACTIVITY             = GETDATE() ");
            _sb.AppendLine(" WHERE   AC_ACCOUNT_ID                = @pAccountId ");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
              Decimal _initial_cash_in_increment;

              // When the Cashier / TransferCredit.KeepSourceCashInHistory parameter is true, the
              // target's initial cash-in grows by the smaller of the source card's MaxDevolution
              // and the source Redeemable read before the transfer. For example, MaxDevolution 50
              // with Redeemable 80 adds 50, while MaxDevolution 120 with Redeemable 80 adds 80.
              // Otherwise the increment is 0, and the statement still runs and refreshes the
              // last-activity time.
              _initial_cash_in_increment = GeneralParam.GetBoolean("Cashier", "TransferCredit.KeepSourceCashInHistory")
                                         ? Math.Min(SourceCard.MaxDevolution, SourceBalance.Redeemable)
                                         : 0;

              _sql_cmd.Parameters.Add("@pInitialCashInIncrement", SqlDbType.Money).Value  = _initial_cash_in_increment;
              _sql_cmd.Parameters.Add("@pAccountId",              SqlDbType.BigInt).Value = TargetAccount.AccountId;

              if (_sql_cmd.ExecuteNonQuery() != 1)
              {
                return TRANSFER_CREDIT_RESULT.ERROR;
              }

            }

            String _error_msg;

            // Generate Operation
            if (!Operations.DB_InsertOperation(OperationCode.TRANSFER_CREDIT_OUT, SourceAccount.AccountId,
                                               InfoCashierSession.CashierSessionId, 0, 0,
                                               _transfer_movements.SourceTransferredAmount, 0, 0, 0, string.Empty, out OperationId, out _error_msg, Trx))
            {
              Log.Error("DB_TransferCredit. Error calling DB_InsertOperation. Source CardId: " + SourceAccount.AccountId.ToString());

              return TRANSFER_CREDIT_RESULT.ERROR;
            }

            // The target's operation id lands in PlayOperationId, which is zero at this point. The
            // IN movements use it, while the OUT movements, cancellations and vouchers use the
            // source OperationId.
            if (!Operations.DB_InsertOperation(OperationCode.TRANSFER_CREDIT_IN, TargetAccount.AccountId,
                                               InfoCashierSession.CashierSessionId, 0, 0,
                                               _transfer_movements.TargetTransferredAmount, 0, 0, 0, string.Empty, out PlayOperationId, out _error_msg, Trx))
            {
              Log.Error("DB_TransferCredit. Error calling DB_InsertOperation. Target CardId: " + TargetAccount.AccountId.ToString());

              return TRANSFER_CREDIT_RESULT.ERROR;
            }

            // Create movements (OUT)
            CashierMovementsTable _cm = new CashierMovementsTable(InfoCashierSession);
            // Rows are added to both tables first and written by the Save calls further down.
            AccountMovementsTable _am = new AccountMovementsTable(InfoCashierSession);

            _cm.Add(OperationId, CASHIER_MOVEMENT.TRANSFER_CREDIT_OUT,
                                 _transfer_movements.SourceTransferredAmount, SourceAccount.AccountId,
                                 SourceAccount.TrackData, SourceAccount.AccountId.ToString());
            // The source account movement records the balance before, the amount subtracted and
            // the balance after the negative delta, with the target account id as detail text.
            _am.Add(OperationId, SourceAccount.AccountId,
                                 MovementType.TransferCreditOut,
                                 SourceBalance.TotalBalance, _moved_balance.TotalBalance, 0, _source_account_update.TotalBalance,
                                 TargetAccount.AccountId.ToString());

            // Cancel NR promotions when source card has NR cash-balance
            DataTable _promo_to_cancel = null;
            // This tests the card data loaded before the transfer, and its not-redeemable part is
            // left on the source by the transfer; that value decides whether promotions are looked
            // up.
            if (SourceCard.AccountBalance.TotalNotRedeemable > 0)
            {
              MultiPromos.PromoBalance _cancel_nr;
              MultiPromos.PromoBalance _applied_promo;

              if (!CardData.GetPromotionsToBeCancelledDueToRedeem(SourceAccount.AccountId, 0, null, true, false,
                                                                  out _cancel_nr, out _promo_to_cancel, Trx, false))
              {
                return TRANSFER_CREDIT_RESULT.ERROR;
              }

              if (_cancel_nr.Balance.TotalNotRedeemable > 0)
              {
                // The cancel action must process every row in _promo_to_cancel and must not remove
                // more not-redeemable balance than was computed; either mismatch returns ERROR.
                if (AccountPromotion.Trx_PromotionApplySystemAction(new AccountPromotion.PromotionAction(AccountPromotion.Trx_CancelByPlayerPromotion), _promo_to_cancel,
                                                                    false, out _applied_promo, Trx) != _promo_to_cancel.Rows.Count
                 || _applied_promo.Balance.TotalNotRedeemable > _cancel_nr.Balance.TotalNotRedeemable)
                {
                  return TRANSFER_CREDIT_RESULT.ERROR;
                }

                // No matter how much PromoNRs has been finally removed, add all cashier movements that represent the action of cancellation.
                // The balance movements have been checked within the Cancel promotion and if something wrong ocurred a rollback
                // would have been done, so if this point is reached then it is assumed all good.
                _cm.Add(OperationId, CASHIER_MOVEMENT.CANCEL_NOT_REDEEMABLE, _cancel_nr.Balance.TotalNotRedeemable,
                        SourceAccount.AccountId, SourceAccount.TrackData);
                // The after-balance is derived here rather than read. A total of 30 after the
                // transfer with 20 cancelled records 30 before and 10 after.
                _am.Add(OperationId, SourceAccount.AccountId, MovementType.CancelNotRedeemable,
                        _source_account_update.TotalBalance, _cancel_nr.Balance.TotalNotRedeemable, 0,
                        _source_account_update.TotalBalance - _cancel_nr.Balance.TotalNotRedeemable);
              }
            }

            // Create movements (IN)
            _cm.Add(PlayOperationId, CASHIER_MOVEMENT.TRANSFER_CREDIT_IN,
                                     _transfer_movements.TargetTransferredAmount, TargetAccount.AccountId,
                                     TargetAccount.TrackData, TargetAccount.AccountId.ToString());
            // For the target, the moved total is the added amount, set against its pre-transfer
            // balance and the balance returned by the increase.
            _am.Add(PlayOperationId, TargetAccount.AccountId,
                                     MovementType.TransferCreditIn,
                                     TargetBalance.TotalBalance, 0, _moved_balance.TotalBalance, _target_account_update.TotalBalance,
                                     SourceAccount.AccountId.ToString());
            // Save account movements
            if (!_am.Save(Trx))
            {
              return TRANSFER_CREDIT_RESULT.ERROR;
            }

            // Save cashier movements
            if (!_cm.Save(Trx))
            {
              return TRANSFER_CREDIT_RESULT.ERROR;
            }
            // Create vouchers
            VouchersToPrint = new ArrayList();

            // Create voucher: TransferCredit
            VoucherCardCreditTransfer _voucher_card_credit_transfer;
            _voucher_card_credit_transfer = new VoucherCardCreditTransfer(SourceAccount.AccountId, TargetAccount.AccountId, _transfer_movements, PrintMode.Print, Trx);
            _voucher_card_credit_transfer.Save(OperationId, Trx);
            VouchersToPrint.Add(_voucher_card_credit_transfer);

            // Create voucher: Cancel of pending promotions
            if (_promo_to_cancel != null
             && _promo_to_cancel.Rows.Count > 0)
            {
              Int32 _voucher;
              ArrayList _cancel_vouchers;
              TYPE_SPLITS _splits;

              // A value of zero or less skips the cancellation vouchers. Exactly 1 passes true as
              // PromoLost's flag, and larger values pass false.
              _voucher = GeneralParam.GetInt32("Cashier.Voucher", "VoucherOnPromotionCancelled");
              if (_voucher > 0)
              {
                // Split parameters must load before PromoLost can run; a failure returns ERROR
                // even though the transfer is already written in Trx.
                if (!Split.ReadSplitParameters(out _splits))
                {
                  return TRANSFER_CREDIT_RESULT.ERROR;
                }

                if (!VoucherBuilder.PromoLost(SourceAccount.VoucherAccountInfo(false, null), SourceAccount.AccountId,
                                              _splits, _voucher == 1, _promo_to_cancel,
                                              false, OperationId, PrintMode.Print, Trx, out _cancel_vouchers))
                {
                  return TRANSFER_CREDIT_RESULT.ERROR;
                }

                // A null list is accepted and leaves only the transfer voucher to print.
                if (_cancel_vouchers != null)
                {
                  foreach (Voucher _v in _cancel_vouchers)
                  {
                    VouchersToPrint.Add(_v);
                  }
                }
              }
            }

            return TRANSFER_CREDIT_RESULT.TRANSFER_OK;

          default:
            return _result;
        }
      }
      catch (Exception _ex)
      {
        // Any exception is logged in full and mapped to ERROR_UNKNOWN, unlike the ERROR returned
        // by failed steps. VouchersToPrint keeps whatever had been assigned before the throw.
        Log.Exception(_ex);

        return TRANSFER_CREDIT_RESULT.ERROR_UNKNOWN;
      }
    } // DB_TransferAllRedeemableCredit

    /// <summary>
    /// Plain holder of the six redeemable figures handed to VoucherCardCreditTransfer, filled step
    /// by step as the transfer runs.
    /// </summary>
    public class TransferCreditAmounts
    {
      public Decimal SourceInitialRedeemableBalance;
      public Decimal SourceTransferredAmount;
      public Decimal SourceFinalRedeemableBalance;
      public Decimal TargetInitialRedeemableBalance;
      public Decimal TargetTransferredAmount;
      public Decimal TargetFinalRedeemableBalance;
    }

    /// <summary>
    /// Translate a TRANSFER_CREDIT_RESULT enum to a message
    /// </summary>
    /// <param name="result">Transfer credit result</param>
    public static String TranslateTransferCreditResultToMessage(TRANSFER_CREDIT_RESULT result)
    {
      string _mens;

      // TRANSFER_OK maps to an empty string. ERROR, ERROR_UNKNOWN and any value not listed share
      // the generic transfer-error text.
      switch (result)
      {
        case TRANSFER_CREDIT_RESULT.TRANSFER_OK:
          _mens = "";
          break;
        case TRANSFER_CREDIT_RESULT.ERROR_NO_CREDIT:
          _mens = Resource.String("STR_INPUT_TARGET_CARD_ERROR_NO_CREDIT");
          break;
        case TRANSFER_CREDIT_RESULT.ERROR_SOURCE_ACCOUNT_HAVE_PROMO:
          _mens = Resource.String("STR_TRANSFER_CREDIT_SOURCE_ACCOUNT_HAVE_PROMO");
          break;
        case TRANSFER_CREDIT_RESULT.ERROR_SOURCE_ACCOUNT_PLAYING:
          _mens = Resource.String("STR_INPUT_TARGET_CARD_ERROR_SOURCE_ACCOUNT_PLAYING");
          break;
        case TRANSFER_CREDIT_RESULT.ERROR_TARGET_ACCOUNT_PLAYING:
          _mens = Resource.String("STR_INPUT_TARGET_CARD_ERROR_TARGET_ACCOUNT_PLAYING");
          break;
        case TRANSFER_CREDIT_RESULT.ERROR_TARGET_ACCOUNT_IS_SOURCE_ACCOUNT:
          _mens = Resource.String("STR_INPUT_TARGET_CARD_ERROR_TARGET_ACCOUNT_IS_SOURCE_ACCOUNT");
          break;
        default:
          _mens = Resource.String("STR_INPUT_TARGET_CARD_TRANSFER_ERROR");
          break;

      }

      // Replace '\r\n' string by a CarriageReturn code: we need to support multiline text in database.
      return _mens.Replace("\\r\\n", "\r\n");
    }


    public enum PinRequestSource
    {
      /// <summary>
      /// Explicit values keep the numbers stable if members are reordered or added.
      /// </summary>
      CASHIER = 0,
      EBOX = 1,
    };

    /// <summary>
    /// Possible operations in which a pin could be requested
    /// </summary>
    [FlagsAttribute]
    public enum PinRequestOperationType
    {
      /// <summary>
      /// Each member is a separate bit so operations can be combined; for example, WITHDRAWAL |
      /// PLAY is 3, and a combined value is tested with a bitwise AND or HasFlag.
      /// </summary>
      WITHDRAWAL = 0x1,
      PLAY = 0x2,
      GIFT_REQUEST = 0x4
    };

    /// <summary>
    /// TransferCredit results
    /// </summary>
    public enum TRANSFER_CREDIT_RESULT
    {
      /// <summary>
      /// Zero is ERROR_UNKNOWN, so a default TRANSFER_CREDIT_RESULT reads as unknown. It is also
      /// the value the catch in DB_TransferAllRedeemableCredit returns.
      /// </summary>
      ERROR_UNKNOWN = 0,
      TRANSFER_OK = 1,                              // No hay error
      ERROR_NO_CREDIT = 2,                          // La tarjeta origen no tiene el crédito mínimo del pais
      ERROR_SOURCE_ACCOUNT_HAVE_PROMO = 3,          // Origen tiene promociones activas
      ERROR_SOURCE_ACCOUNT_PLAYING = 4,             // Origen en juego
      ERROR_TARGET_ACCOUNT_PLAYING = 5,             // Destino en juego
      ERROR_TARGET_ACCOUNT_IS_SOURCE_ACCOUNT = 6,   // Destino = Origen
      ERROR = 100                                   // Error genérico, por ejemplo de acceso a BBDD
    };



  } // Accounts

}
