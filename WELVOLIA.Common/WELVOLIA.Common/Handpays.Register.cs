/*
 * Turns one register-or-cancel request into movement kinds and the text of a HANDPAYS statement. A
 * handpay counts as manual or automatic from its HANDPAY_TYPE code. That split, the cancel flag,
 * the ticket flag and whether an id is already known decide the account movement, the cashier
 * movement and the query kind. The query kind and the past-payment flag set by GetTypes must then
 * be passed to GetHandpaySql, so GetTypes runs first. The status column is written as bit groups
 * through masks. The caller binds every parameter the chosen statement names.
 */
using System;
using System.Text;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  // Handpays (register part): what paying or cancelling a handpay writes. GetTypes picks the account and
  // cashier movements and the query; GetHandpaySql gives the HANDPAYS statement that RegisterOrCancel runs
  // with its parameters (@pTerminalId, @pDateTime, @pAmount0, @pStatusPaid, ...).
  public partial class Handpays
  {
    // A manual handpay is typed by the cashier: MANUAL, or a code of 1000 and above (manual variants)
    private static Boolean IsManualHandpay(HANDPAY_TYPE HandpayType)
    {
      // Codes compare by value, so aliases follow their base. HANDPAY (= MANUAL, 10),
      // MANUAL_PROMOTION (= 1000) and MANUAL_OTHERS (1010) are manual. JACKPOT (1), SITE_JACKPOT
      // (20) and SAS_PROGRESSIVE (60) are automatic.
      return HandpayType == HANDPAY_TYPE.MANUAL || (Int32)HandpayType >= 1000;
    } // IsManualHandpay

    // Movements and query of the register or cancel of InputHandpay. A handpay already stored (HandpayId)
    // is updated, a new one is inserted; a cancel always updates.
    private static Boolean GetTypes(HandpayRegisterOrCancelParameters InputHandpay,
                                    ref MovementType LogType,
                                    ref CASHIER_MOVEMENT CashierMovement,
                                    ref HANDPAY_QUERY_TYPE QueryType,
                                    Boolean IsPaymentByTicket,
                                    ref Boolean IsOldPayment)
    {
      Boolean _is_manual;

      // With no input, false is returned and every ref argument, IsOldPayment included, keeps the
      // value the caller passed in.
      if (InputHandpay == null)
      {
        return false;
      }

      _is_manual = IsManualHandpay(InputHandpay.HandpayType);
      // PastPayment is copied before the cancel branch, so both the cancel and the pay paths hand
      // it back for GetHandpaySql's status-changed date.
      IsOldPayment = InputHandpay.PastPayment;

      // Cancel is tested first, so it wins over HandpayId and IsPaymentByTicket. A cancel of a
      // stored handpay still gets CANCEL_PAY, never UPDATE_TO_PAY.
      if (InputHandpay.CancelHandpay)
      {
        LogType = _is_manual ? MovementType.MANUAL_HANDPAY_CANCELLATION : MovementType.HandpayCancellation;
        CashierMovement = _is_manual ? CASHIER_MOVEMENT.HANDPAY_MANUAL_CANCEL : CASHIER_MOVEMENT.HANDPAY_CANCELLATION;
        QueryType = HANDPAY_QUERY_TYPE.CANCEL_PAY;

        return true;
      }

      LogType = _is_manual ? MovementType.ManualHandpay : MovementType.Handpay;

      // A payment has four cashier movement outcomes, one for each pair of ticket and manual. For
      // example, a manual handpay paid by ticket gives HANDPAY_MANUAL_PAYMENT_TICKET, and an
      // automatic one paid in cash gives HANDPAY.
      if (IsPaymentByTicket)
      {
        CashierMovement = _is_manual ? CASHIER_MOVEMENT.HANDPAY_MANUAL_PAYMENT_TICKET : CASHIER_MOVEMENT.HANDPAY_PAYMENT_TICKET;
      }
      else
      {
        CashierMovement = _is_manual ? CASHIER_MOVEMENT.MANUAL_HANDPAY : CASHIER_MOVEMENT.HANDPAY;
      }

      // A positive HandpayId means the row already exists and is moved to paid. An id of 0 or
      // below inserts a new, already paid row. For example, HandpayId 57 gives UPDATE_TO_PAY and
      // HandpayId 0 gives INSERT_PAY.
      QueryType = (InputHandpay.HandpayId > 0) ? HANDPAY_QUERY_TYPE.UPDATE_TO_PAY : HANDPAY_QUERY_TYPE.INSERT_PAY;

      return true;
    } // GetTypes

    // The HANDPAYS statement of the query type. An update finds the handpay by terminal, date and amount
    // in the status it must leave (pending to pay it, paid to cancel it); a past payment keeps its
    // effective date as the status change date.
    private static StringBuilder GetHandpaySql(HANDPAY_QUERY_TYPE QueryType, HandpayRegisterOrCancelParameters InputHandpay, Boolean IsOldPayment)
    {
      StringBuilder _sb;
      String _status_changed;

      _sb = new StringBuilder();
      // A past payment writes the @pEffectiveDate parameter into HP_STATUS_CHANGED, so the caller
      // must bind it then. Otherwise the server time at execution is used.
      _status_changed = IsOldPayment ? "@pEffectiveDate" : "GETDATE()";

      // No case handles other query kinds, so they return an empty builder.
      switch (QueryType)
      {
        case HANDPAY_QUERY_TYPE.INSERT_PAY:
          _sb.AppendLine("INSERT INTO   HANDPAYS                          ");
          _sb.AppendLine("            ( HP_TERMINAL_ID                    ");
          _sb.AppendLine("            , HP_TE_NAME                        ");
          _sb.AppendLine("            , HP_TE_PROVIDER_ID                 ");
          _sb.AppendLine("            , HP_DATETIME                       ");
          _sb.AppendLine("            , HP_AMOUNT                         ");
          _sb.AppendLine("            , HP_TYPE                           ");
          _sb.AppendLine("            , HP_MOVEMENT_ID                    ");
          _sb.AppendLine("            , HP_PLAY_SESSION_ID                ");
          _sb.AppendLine("            , HP_PROGRESSIVE_ID                 ");
          _sb.AppendLine("            , HP_LEVEL                          ");
          _sb.AppendLine("            , HP_STATUS                         ");
          _sb.AppendLine("            , HP_STATUS_CHANGED                 ");
          _sb.AppendLine("            , HP_TAX_BASE_AMOUNT                ");
          _sb.AppendLine("            , HP_TAX_AMOUNT                     ");
          _sb.AppendLine("            , HP_TAX_PCT                        ");
          _sb.AppendLine("            , HP_TAX_APPLY_TYPE                 ");
          _sb.AppendLine("            , HP_AMT0                           ");
          _sb.AppendLine("            , HP_CUR0                           ");
          _sb.AppendLine("            , HP_AMT1                           ");
          _sb.AppendLine("            , HP_CUR1                           ");
          _sb.AppendLine("            , HP_OPERATION_ID                   ");
          _sb.AppendLine("            , HP_TRANSACTION_ID                 ");
          _sb.AppendLine("            , HP_ROUNDING_MODE                  ");
          _sb.AppendLine("            , HP_ROUNDING_TAX_APPLIED           ");
          _sb.AppendLine("            , HP_ROUNDING_TAX_AMOUNT            ");
          _sb.AppendLine("            , HP_ROUNDING_AMOUNT                ");
          _sb.AppendLine("            , HP_ACCOUNT_ID )                   ");
          _sb.AppendLine("     VALUES ( @pTerminalId                      ");
          _sb.AppendLine("            , @pTerminalName                    ");
          _sb.AppendLine("            , @pTerminalProvider                ");
          _sb.AppendLine("            , @pDateTime                        ");
          _sb.AppendLine("            , @pInsertHandpayAmount             ");
          _sb.AppendLine("            , @pType                            ");
          _sb.AppendLine("            , @pMovementId                      ");
          _sb.AppendLine("            , @pPlaySessionId                   ");
          _sb.AppendLine("            , @pProgressiveId                   ");
          _sb.AppendLine("            , @pLevel                           ");
          // The new row starts with the paid bit and the tax bits OR-ed together in one value.
          _sb.AppendLine("            , @pStatusPaid | @pStatusTax        ");
          _sb.AppendLine("            , " + _status_changed);
          _sb.AppendLine("            , @pTaxBaseAmount                   ");
          _sb.AppendLine("            , @pTaxAmount                       ");
          _sb.AppendLine("            , @pTaxPercentage                   ");
          _sb.AppendLine("            , @pTaxType                         ");
          _sb.AppendLine("            , @pAmount0                         ");
          _sb.AppendLine("            , @pCurren0                         ");
          _sb.AppendLine("            , @pAmount1                         ");
          _sb.AppendLine("            , @pCurren1                         ");
          _sb.AppendLine("            , @pOperationId                     ");
          _sb.AppendLine("            , @pTransactionId                   ");
          _sb.AppendLine("            , @pRoundingMode                    ");
          _sb.AppendLine("            , @pRoundingTaxApplied              ");
          _sb.AppendLine("            , @pRoundingTaxAmount               ");
          _sb.AppendLine("            , @pRoundingAmount                  ");
          _sb.AppendLine("            , @pAccountId )                     ");
          // SCOPE_IDENTITY returns the identity made by this INSERT in this scope. @pNewHpId has
          // to be an output parameter for the caller to read the new HP_ID.
          _sb.AppendLine("SET @pNewHpId = SCOPE_IDENTITY()                ");
          break;

        case HANDPAY_QUERY_TYPE.UPDATE_TO_PAY:
          _sb.AppendLine("UPDATE   HANDPAYS                                                           ");
          // First the status group and the tax group are cleared, then paid and the new tax bits
          // are set. Bits outside both masks, such as authorization bits, keep their stored value.
          _sb.AppendLine("   SET   HP_STATUS          = (HP_STATUS & ~(@pMaskStatus | @pMaskTax)) | @pStatusPaid | @pStatusTax ");
          _sb.AppendLine("       , HP_STATUS_CHANGED  = " + _status_changed);
          _sb.AppendLine("       , HP_MOVEMENT_ID     = @pMovementId                                    ");
          _sb.AppendLine("       , HP_PLAY_SESSION_ID = @pPlaySessionId                                 ");
          _sb.AppendLine("       , HP_TAX_BASE_AMOUNT = @pTaxBaseAmount                                 ");
          _sb.AppendLine("       , HP_TAX_AMOUNT      = @pTaxAmount                                     ");
          _sb.AppendLine("       , HP_TAX_PCT         = @pTaxPercentage                                 ");
          _sb.AppendLine("       , HP_TAX_APPLY_TYPE  = @pTaxType                                       ");
          _sb.AppendLine("       , HP_AMT1            = @pAmount1                                       ");
          _sb.AppendLine("       , HP_CUR1            = @pCurren1                                       ");
          _sb.AppendLine("       , HP_OPERATION_ID    = @pOperationId                                   ");
          _sb.AppendLine("       , HP_TRANSACTION_ID  = @pTransactionId                                 ");
          _sb.AppendLine("       , HP_ROUNDING_MODE   = @pRoundingMode                                  ");
          _sb.AppendLine("       , HP_ROUNDING_TAX_APPLIED = @pRoundingTaxApplied                       ");
          _sb.AppendLine("       , HP_ROUNDING_TAX_AMOUNT  = @pRoundingTaxAmount                        ");
          _sb.AppendLine("       , HP_ROUNDING_AMOUNT      = @pRoundingAmount                           ");
          // A DBNull @pAccountId leaves the stored account in place instead of blanking it.
          _sb.AppendLine("       , HP_ACCOUNT_ID      = ISNULL(@pAccountId, HP_ACCOUNT_ID)              ");
          _sb.AppendLine(" WHERE   HP_TERMINAL_ID     = @pTerminalId                                    ");
          _sb.AppendLine("   AND   HP_DATETIME        = @pDateTime                                      ");
          // The row's original amount, HP_AMT0 or else HP_AMOUNT, may equal either parameter. This
          // lets the caller match a handpay stored in its own currency or in the converted amount.
          _sb.AppendLine("   AND   ISNULL(HP_AMT0, HP_AMOUNT) IN (@pAmount0, @pUpdateHandpayAmount)     ");
          // Only a pending row matches. An already paid handpay updates no row, so it is not paid
          // twice.
          _sb.AppendLine("   AND   (HP_STATUS & @pMaskStatus) = @pStatusPending                         ");
          break;

        case HANDPAY_QUERY_TYPE.CANCEL_PAY:
          _sb.AppendLine("UPDATE   HANDPAYS                                                           ");
          // Only the status group goes back to pending. The tax and authorization bits written
          // when it was paid stay in the row.
          _sb.AppendLine("   SET   HP_STATUS          = (HP_STATUS & ~@pMaskStatus) | @pStatusPending   ");
          _sb.AppendLine("       , HP_STATUS_CHANGED  = " + _status_changed);
          // The cancel points the row at the cancel's own movement and play session, replacing
          // those of the payment.
          _sb.AppendLine("       , HP_MOVEMENT_ID     = @pCancelMovementId                              ");
          _sb.AppendLine("       , HP_PLAY_SESSION_ID = @pCancelPlaySessionId                           ");
          _sb.AppendLine("       , HP_OPERATION_ID    = @pOperationId                                   ");
          _sb.AppendLine(" WHERE   HP_TERMINAL_ID     = @pTerminalId                                    ");
          _sb.AppendLine("   AND   HP_DATETIME        = @pDateTime                                      ");
          _sb.AppendLine("   AND   ISNULL(HP_AMT0, HP_AMOUNT) IN (@pAmount0, @pUpdateHandpayAmount)     ");
          // Only a paid row matches, so a pending handpay cannot be cancelled.
          _sb.AppendLine("   AND   (HP_STATUS & @pMaskStatus) = @pStatusPaid                            ");
          break;
      }

      // The builder, not a string, is returned, so the caller gets the text still open to change
      // before it runs.
      return _sb;
    } // GetHandpaySql
  } // Handpays
}
