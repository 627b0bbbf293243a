// Accounts.CommonRecharge: a cashier recharge of a card
// with its error texts, the operation code it books and the DB_CardCreditAdd form it calls (no tokens).
using System;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Casts OperationData to a card cash-in, refuses a recharge whose amount to pay plus reward is
    /// zero, picks the operation code, then adds the credit through DB_CardCreditAdd inside DbTrx's
    /// transaction. On failure it turns OutputParameter into texts for the cashier and logs them.
    /// True only when the credit was added. A different OperationData type makes the cast throw,
    /// since nothing catches it here.
    /// </summary>
    public static Boolean CommonRecharge(Object OperationData, CardData Card,
                                          CurrencyExchangeResult ExchangeResult,
                                          ParticipateInCashDeskDraw ParticipateCashDraw,
                                          CashierSessionInfo CashierSessionInformation,
                                          DB_TRX DbTrx,
                                          Int64 OperationId,
                                          JunketsBusinessLogic JunketInfo,
                                          out RechargeOutputParameters OutputParameter,
                                          out Boolean WarningAmountToPayZero,
                                          out String ErrorSalesLimitReachedText,
                                          out String ErrorText)
    {
      // The out parameters get values first, so even the early zero-amount return leaves them set;
      // DB_CardCreditAdd replaces OutputParameter with its own.
      OutputParameter = new RechargeOutputParameters();

      ErrorSalesLimitReachedText = "";
      ErrorText = "";
      WarningAmountToPayZero = false;

      CashierOperations.TYPE_CARD_CASH_IN _card_cash_in = ((CashierOperations.TYPE_CARD_CASH_IN)OperationData);

      // Amount to pay and reward are summed. For example, 0 paid with a reward of 0 sets the
      // warning and returns false before anything is booked, while 0 paid with a reward of 20 goes
      // on as a promotion-only recharge.
      if ((Decimal)_card_cash_in.amount_to_pay + (Decimal)_card_cash_in.reward == 0)
      {
        WarningAmountToPayZero = true;
        return false;
      }

      // Get additional information about the amounts.
      OperationCode _operation_code = GetOperationCode(_card_cash_in, DbTrx.SqlTransaction);

      // AddCredit to the Customer
      if (!DB_CardCreditAdd(Card,
                            _card_cash_in.amount_to_pay,
                            _card_cash_in.promotion_id,
                            _card_cash_in.reward,
                            _card_cash_in.won_lock,
                            _card_cash_in.spent_used,
                            ExchangeResult,
                            ParticipateCashDraw,
                            _operation_code,
                            OperationId,
                            CashierSessionInformation,
                            DbTrx.SqlTransaction,
                            JunketInfo,
                            out OutputParameter))
      {
        // From here on nothing is written. The texts are cleared so that each failure builds them
        // from scratch.
        Log.Error(String.Format("btn_add_Click: DB_AddCreditToCard. Error adding credit to card. AccountId: {0}. Amount: {1}", Card.AccountId, _card_cash_in.amount_to_pay.ToString()));

        ErrorSalesLimitReachedText = "";
        ErrorText = "";

        // Only when DB_CardCreditAdd reports the sales limit does the remaining limit get appended
        // to the resource text. The text's literal backslash-r backslash-n sequences are then
        // turned into real line breaks.
        if (OutputParameter.SalesLimitReached)
        {
          ErrorSalesLimitReachedText = Resource.String("STR_FRM_CASHIER_LIMIT_SALES_REACHED") + OutputParameter.RemainingSalesLimit;
          ErrorSalesLimitReachedText = ErrorSalesLimitReachedText.Replace("\\r\\n", "\r\n");
        }

        // Level 0 is the anonymous level, so those accounts show the resource's anonymous label
        // instead of a holder name.
        String _holderName;
        if (Card.PlayerTracking.CardLevel != 0)
        {
          _holderName = Card.PlayerTracking.HolderName;
        }
        else
        {
          _holderName = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_ACCOUNT_MODE_ANONYMOUS");
        }

        // The limit codes are those that AccountRechargeAllowed's checks give back. Each one has
        // its own text, filled with the account id, the holder and the amount to pay.
        switch (OutputParameter.ErrorCode)
        {
          case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED:
            ErrorText = Resource.String("STR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED_ERROR",
                                            Card.AccountId,
                                            _holderName,
                                            _card_cash_in.amount_to_pay.ToString());
            break;

          case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED:
            ErrorText = Resource.String("STR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED_ERROR",
                                            Card.AccountId,
                                            _holderName,
                                            _card_cash_in.amount_to_pay.ToString());
            break;

          case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED:
            ErrorText = Resource.String("STR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED_ERROR",
                                            Card.AccountId,
                                            _holderName,
                                            _card_cash_in.amount_to_pay.ToString());
            break;

          case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED:
            ErrorText = Resource.String("STR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED_ERROR",
                                            Card.AccountId,
                                            _holderName,
                                            _card_cash_in.amount_to_pay.ToString());
            break;

          case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_MIN_ALLOWED_CASH_IN_AMOUNT_FALL_SHORT:
            // The minimum is read from the Level00 key as an integer and then held as Currency. It
            // fills the first slot of the message, ahead of the account, holder and amount.
            Currency _min_recharge = GeneralParam.GetInt32("Account", "Level00.MinAllowedCashIn.Amount", 0, 0, Int32.MaxValue);
            ErrorText = Resource.String("STR_ACCOUNT_MIN_ALLOWED_CASH_IN_AMOUNT_FALL_SHORT_ERROR",
                                            _min_recharge.ToString(),
                                            Card.AccountId,
                                            _holderName,
                                            _card_cash_in.amount_to_pay.ToString());
            break;

          case RECHARGE_ERROR_CODE.ERROR_RECHARGE_WITH_WITHOLDING:
            Currency _min_recharge2 = GeneralParam.GetInt32("Account", "Level00.MinAllowedCashIn.Amount", 0, 0, Int32.MaxValue);
            ErrorText = Resource.String("STR_ACCOUNT_RECHARGE_WITH_PROMO_TAX_WITHOLDING_ERROR");
            break;

          default:
            // In EXPED mode the external validation's message is shown alone. Otherwise any
            // message from DB_CardCreditAdd comes first, then a blank line, then the generic
            // recharge error.
            if (ExternalPaymentAndSaleValidationCommon.ExpedMode == EnumExternalPaymentAndSaleValidationMode.MODE_EXPED)
            {
              ErrorText = OutputParameter.ErrorMessage;
            }
            else
            {
              if (!String.IsNullOrEmpty(OutputParameter.ErrorMessage))
              {
                ErrorText = OutputParameter.ErrorMessage + "\\r\\n\\r\\n";
              }
              ErrorText += Resource.String("STR_UC_CARD_RECHARGE_ERROR",
                                               Card.AccountId,
                                               _holderName,
                                               _card_cash_in.amount_to_pay.ToString());
            }
            break;
        }

        // Every branch's text passes through this replacement, so the escaped line breaks, both
        // from resources and from those appended above, become real ones before the text is logged
        // and returned.
        ErrorText = ErrorText.Replace("\\r\\n", "\r\n");
        Log.Error(String.Format("Accounts::CommonRecharge. {0}", ErrorText));

        return false;
      }

      return true;
    } // CommonRecharge

    //------------------------------------------------------------------------------
    // PURPOSE: Decide operation code infomation regarding tax and amounts.
    //
    //  PARAMS:
    //      - INPUT:    CashierOperations.TYPE_CARD_CASH_IN DATA
    //                  SqlTransaction SQLTRX
    //
    //      - OUTPUT:
    //
    // RETURNS: OperationCode
    //   
    //   NOTES:
    //
    public static OperationCode GetOperationCode(CashierOperations.TYPE_CARD_CASH_IN data, SqlTransaction sqlTrx)
    {
      // Internal and external C2GO cash-ins keep the code the caller set, whatever their reward
      // is.
      if (data.operation_code == OperationCode.C2GO_CASH_IN_INTERNAL
          || data.operation_code == OperationCode.C2GO_CASH_IN_EXTERNAL)
      {
        return data.operation_code;
      }

      // Without a positive reward the recharge is a plain cash-in. A reward of 0 or below never
      // reaches the promotion lookup.
      if ((Decimal)data.reward <= 0)
      {
        return OperationCode.CASH_IN;
      }

      // With the tax flag on (true by default), the promotion is read by its id. Only a redeemable
      // promotion that applies tax gives PROMOTION_WITH_TAXES. For example, a reward of 50 from a
      // redeemable taxed promotion gives PROMOTION_WITH_TAXES, while the same reward with the flag
      // off gives PROMOTION.
      if (GeneralParam.GetBoolean("Cashier", "Promotions.RE.Tax.Enabled", true))
      {
        Promotion.TYPE_PROMOTION_DATA _promotion;
        _promotion = new Promotion.TYPE_PROMOTION_DATA();
        Promotion.ReadPromotionData(sqlTrx, data.promotion_id, _promotion);

        if (_promotion.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE && _promotion.apply_tax)
        {
          return OperationCode.PROMOTION_WITH_TAXES;
        }
      }

      return OperationCode.PROMOTION;
    }

    // PURPOSE: For a customer to add a given credit
    //    - RECHARGE
    //
    // INPUT:
    //    - CardData Account
    //    - Currency RedeemableAmountToAdd
    //    - System.Int64 PromotionId
    //    - Currency NotRedeemableAmount
    //    - Currency NotRedeemableWonLock
    //    - Currency SpentUsed
    //    - OperationCode OpCode
    //
    // OUTPUT:
    //    RechargeOutputParameters OutputParams
    //
    // RETURNS:
    //      - True: The insert was sucessful.
    //      - False: The insert failed.
    public static Boolean DB_CardCreditAdd(CardData Account,
                                           Currency RedeemableAmountToAdd,
                                           Int64 PromotionId,
                                           Currency NotRedeemableAmount,
                                           Currency NotRedeemableWonLock,
                                           Currency SpentUsed,
                                           CurrencyExchangeResult ExchangeResult,
                                           ParticipateInCashDeskDraw ParticipateInCashDraw,
                                           OperationCode OpCode,
                                           Int64 OperationId,
                                           CashierSessionInfo CashierSessionInformation,
                                           SqlTransaction SqlTrx,
                                           JunketsBusinessLogic JunketInfo,
                                           out RechargeOutputParameters OutputParams)
    {
      // Forwards to the longer overload, passing false, three nulls and 0 for the parameters this
      // form does not take, and passing its own arguments through in their order.
      return DB_CardCreditAdd(Account,
                              RedeemableAmountToAdd,
                              PromotionId,
                              NotRedeemableAmount,
                              NotRedeemableWonLock,
                              SpentUsed,
                              ExchangeResult,
                              ParticipateInCashDraw,
                              OpCode,
                              false,
                              OperationId,
                              null,
                              CashierSessionInformation,
                              null,
                              null,
                              SqlTrx,
                              JunketInfo,
                              0,
                              out OutputParams);
    }
  } // Accounts
}
