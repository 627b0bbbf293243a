/*
 * Credits a customer account for a cashier recharge and handles the checks that surround it.
 * CommonRecharge unpacks the cash-in data and picks an operation code through GetOperationCode. It
 * then calls the DB_CardCreditAdd family and turns any failure code into localized error text. The
 * DB_CardCreditAdd overloads fill in default values and end in the full overload. That overload
 * validates the promotion amounts, works out win/loss and commission cents, inserts the operation
 * when needed and builds the recharge input. It then delegates the credit, saves any major draw
 * prize and may raise a card-investment alarm, all on the caller's SqlTransaction without
 * committing it. Further helpers assign automatic or percentage promotions, test PIN requirements
 * against bit masks in general parameters, and block or unblock accounts based on e-mail
 * validation.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;
using WELVOLIA.Common.Entrances.BlackList.Model;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Runs one recharge for a card inside the caller's DB_TRX and returns true only when the
    /// credit was added. False comes back in two cases: a zero total, which sets
    /// WarningAmountToPayZero, or a failed credit, which fills ErrorText and, when a sales limit
    /// was hit, ErrorSalesLimitReachedText. The transaction is neither committed nor rolled back
    /// here, so the caller decides what happens to it after either result.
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
      // All out parameters must be assigned before any return, including the early zero-amount
      // exit. OutputParameter is replaced later by the object the credit call returns.
      OutputParameter = new RechargeOutputParameters();

      ErrorSalesLimitReachedText = "";
      ErrorText = "";
      WarningAmountToPayZero = false;

      // A direct cast, so OperationData of any other type throws an InvalidCastException here
      // instead of returning false.
      CashierOperations.TYPE_CARD_CASH_IN _card_cash_in = ((CashierOperations.TYPE_CARD_CASH_IN)OperationData);

      // The paid amount and the reward are added as decimals. For example, 0 paid plus 0 reward
      // stops here with the warning, while 0 paid plus a reward of 10 goes on to credit the
      // account.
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
        Log.Error(String.Format("btn_add_Click: DB_AddCreditToCard. Error adding credit to card. AccountId: {0}. Amount: {1}", Card.AccountId, _card_cash_in.amount_to_pay.ToString()));

        ErrorSalesLimitReachedText = "";
        ErrorText = "";

        // The sales-limit text is built apart from ErrorText, with the remaining limit appended.
        // The Replace turns literal backslash-r-backslash-n sequences stored in the resource into
        // real line breaks.
        if (OutputParameter.SalesLimitReached)
        {
          ErrorSalesLimitReachedText = Resource.String("STR_FRM_CASHIER_LIMIT_SALES_REACHED") + OutputParameter.RemainingSalesLimit;
          ErrorSalesLimitReachedText = ErrorSalesLimitReachedText.Replace("\\r\\n", "\r\n");
        }

        String _holderName;
        // Card level 0 is treated as anonymous, so the error messages show a generic anonymous
        // label instead of a holder name that may be empty.
        if (Card.PlayerTracking.CardLevel != 0)
        {
          _holderName = Card.PlayerTracking.HolderName;
        }
        else
        {
          _holderName = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_ACCOUNT_MODE_ANONYMOUS");
        }

        // Each known limit code maps to its own resource string, filled with the account id,
        // holder name and requested amount. Codes not listed fall to the default branch, which
        // also covers failures that arrive with ErrorCode unset.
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
            // The minimum comes from the Account general parameter, with a default of 0 and
            // clamped to 0..Int32.MaxValue. Unlike the other limit messages, it is passed as the
            // first argument, ahead of the account details.
            Currency _min_recharge = GeneralParam.GetInt32("Account", "Level00.MinAllowedCashIn.Amount", 0, 0, Int32.MaxValue);
            ErrorText = Resource.String("STR_ACCOUNT_MIN_ALLOWED_CASH_IN_AMOUNT_FALL_SHORT_ERROR",
                                            _min_recharge.ToString(),
                                            Card.AccountId,
                                            _holderName,
                                            _card_cash_in.amount_to_pay.ToString());
            break;

          case RECHARGE_ERROR_CODE.ERROR_RECHARGE_WITH_WITHOLDING:
            Currency _min_recharge2 = GeneralParam.GetInt32("Account", "Level00.MinAllowedCashIn.Amount", 0, 0, Int32.MaxValue);
            // This message is used without arguments, so it shows no account, holder or amount.
            ErrorText = Resource.String("STR_ACCOUNT_RECHARGE_WITH_PROMO_TAX_WITHOLDING_ERROR");
            break;

          default:
            // In EXPED mode the external validation's message is shown on its own, without the
            // generic recharge error text.
            if (ExternalPaymentAndSaleValidationCommon.ExpedMode == EnumExternalPaymentAndSaleValidationMode.MODE_EXPED)
            {
              ErrorText = OutputParameter.ErrorMessage;
            }
            else
            {
              // Otherwise any returned message goes first, followed by two escaped line breaks,
              // and the generic text is appended after it. For example, "Limit hit" becomes "Limit
              // hit", a blank line and then the generic text once the Replace below runs.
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

        // Every branch builds its text with escaped "\\r\\n" pairs. This single Replace converts
        // them to CRLF before the text is logged and handed back to the caller.
        ErrorText = ErrorText.Replace("\\r\\n", "\r\n");
        Log.Error(String.Format("Accounts::CommonRecharge. {0}", ErrorText));

        // Both this path and the zero-amount exit return false. A caller tells them apart with
        // WarningAmountToPayZero and by whether ErrorText is empty.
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
      // C2GO cash-in codes pass through exactly as the caller set them, and the reward and tax
      // checks below are skipped for them.
      if (data.operation_code == OperationCode.C2GO_CASH_IN_INTERNAL
          || data.operation_code == OperationCode.C2GO_CASH_IN_EXTERNAL)
      {
        return data.operation_code;
      }

      // With no positive reward the operation is a plain cash-in. For example, a reward of 0 gives
      // CASH_IN without reading any promotion.
      if ((Decimal)data.reward <= 0)
      {
        return OperationCode.CASH_IN;
      }

      // The tax setting defaults to true when it is absent. Only a redeemable promotion flagged
      // apply_tax yields PROMOTION_WITH_TAXES. A non-redeemable promotion, or any promotion while
      // the setting is off, falls through to PROMOTION.
      if (GeneralParam.GetBoolean("Cashier", "Promotions.RE.Tax.Enabled", true))
      {
        Promotion.TYPE_PROMOTION_DATA _promotion;
        _promotion = new Promotion.TYPE_PROMOTION_DATA();
        // The promotion is read by data.promotion_id within the caller's sqlTrx, so it sees rows
        // written earlier in the same transaction.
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
    //
    // NOTES:
    public static Boolean DB_CardCreditAdd(CardData Account,
                                           Currency RedeemableAmountToAdd,
                                           Int64 PromotionId,
                                           Currency NotRedeemableAmount,
                                           Currency NotRedeemableWonLock,
                                           Currency SpentUsed,
                                           CurrencyExchangeResult ExchangeResult,
                                           ParticipateInCashDeskDraw ParticipateInCashDraw,
                                           OperationCode OpCode,
                                           WithholdData WithholdData,
                                           CashierSessionInfo CashierSessionInformation,
                                           SqlTransaction SqlTrx,
                                           out RechargeOutputParameters OutputParams,
                                           ExternalValidationInputParameters ExpedInputParams = null,
                                           ExternalValidationOutputParameters ExpedOutputParams = null)
    {
      // Forwards to the full overload with no chip-table sale, an OperationId of 0 and no junket
      // info. The 0 makes the full overload insert a new operation. The withholding data and
      // external validation parameters are passed through unchanged.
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
                              0,
                              WithholdData,
                              CashierSessionInformation,
                              ExpedInputParams,
                              ExpedOutputParams,
                              SqlTrx,
                              null,
                              out OutputParams);
    }

    /// <summary>
    /// The overloads from here to the next header differ only in which optional values they accept.
    /// Each one fills the rest with defaults: no chip-table sale, OperationId 0, and null
    /// withholding, external validation and junket info. Each reaches the full overload below,
    /// either directly or through the withholding overload.
    /// </summary>
    public static Boolean DB_CardCreditAdd(CardData Account,
                                           Currency RedeemableAmountToAdd,
                                           Int64 PromotionId,
                                           Currency NotRedeemableAmount,
                                           Currency NotRedeemableWonLock,
                                           Currency SpentUsed,
                                           CurrencyExchangeResult ExchangeResult,
                                           ParticipateInCashDeskDraw ParticipateInCashDraw,
                                           OperationCode OpCode,
                                           CashierSessionInfo CashierSessionInformation,
                                           SqlTransaction SqlTrx,
                                           out RechargeOutputParameters OutputParams)
    {
      // Reaches the full overload through the withholding overload, with no chip-table sale,
      // OperationId 0 and no withholding data.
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
                              0,
                              null,
                              CashierSessionInformation,
                              SqlTrx,
                              out OutputParams);
    }

    /// <summary>
    /// Same as the overload above, except that the chip-table sale flag is passed through instead
    /// of fixed to false.
    /// </summary>
    public static Boolean DB_CardCreditAdd(CardData Account,
                                           Currency RedeemableAmountToAdd,
                                           Int64 PromotionId,
                                           Currency NotRedeemableAmount,
                                           Currency NotRedeemableWonLock,
                                           Currency SpentUsed,
                                           CurrencyExchangeResult ExchangeResult,
                                           ParticipateInCashDeskDraw ParticipateInCashDraw,
                                           OperationCode OpCode,
                                           Boolean IsChipsSaleAtTableRegister,
                                           CashierSessionInfo CashierSessionInformation,
                                           SqlTransaction SqlTrx,
                                           out RechargeOutputParameters OutputParams)
    {
      return DB_CardCreditAdd(Account,
                              RedeemableAmountToAdd,
                              PromotionId,
                              NotRedeemableAmount,
                              NotRedeemableWonLock,
                              SpentUsed,
                              ExchangeResult,
                              ParticipateInCashDraw,
                              OpCode,
                              IsChipsSaleAtTableRegister,
                              0,
                              null,
                              CashierSessionInformation,
                              SqlTrx,
                              out OutputParams);
    }

    /// <summary>
    /// Passes a caller-supplied OperationId. A non-zero id makes the full overload reuse that
    /// operation instead of inserting a new one.
    /// </summary>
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
                                           out RechargeOutputParameters OutputParams)
    {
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
                              SqlTrx,
                              out OutputParams);
    }

    /// <summary>
    /// Adds withholding data and passes null external validation parameters and junket info to the
    /// full overload.
    /// </summary>
    public static Boolean DB_CardCreditAdd(CardData Account,
                                           Currency RedeemableAmountToAdd,
                                           Int64 PromotionId,
                                           Currency NotRedeemableAmount,
                                           Currency NotRedeemableWonLock,
                                           Currency SpentUsed,
                                           CurrencyExchangeResult ExchangeResult,
                                           ParticipateInCashDeskDraw ParticipateInCashDraw,
                                           OperationCode OpCode,
                                           Boolean IsChipsSaleAtTableRegister,
                                           Int64 OperationId,
                                           WithholdData WithholdData,
                                           CashierSessionInfo CashierSessionInformation,
                                           SqlTransaction SqlTrx,
                                           out RechargeOutputParameters OutputParams)
    {
      return DB_CardCreditAdd(Account,
                              RedeemableAmountToAdd,
                              PromotionId,
                              NotRedeemableAmount,
                              NotRedeemableWonLock,
                              SpentUsed,
                              ExchangeResult,
                              ParticipateInCashDraw,
                              OpCode,
                              IsChipsSaleAtTableRegister,
                              OperationId,
                              WithholdData,
                              CashierSessionInformation,
                              null,
                              null,
                              SqlTrx,
                              null,
                              out OutputParams);
    }

    /// <summary>
    /// The overload CommonRecharge uses. It carries junket info and the given OperationId, with no
    /// chip-table sale and no withholding data.
    /// </summary>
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
                              out OutputParams);
    }

    /// <summary>
    /// The widest forwarding overload. Only the external validation input and output parameters are
    /// left null here.
    /// </summary>
    public static Boolean DB_CardCreditAdd(CardData Account,
                                           Currency RedeemableAmountToAdd,
                                           Int64 PromotionId,
                                           Currency NotRedeemableAmount,
                                           Currency NotRedeemableWonLock,
                                           Currency SpentUsed,
                                           CurrencyExchangeResult ExchangeResult,
                                           ParticipateInCashDeskDraw ParticipateInCashDraw,
                                           OperationCode OpCode,
                                           Boolean IsChipsSaleAtTableRegister,
                                           Int64 OperationId,
                                           WithholdData WithholdData,
                                           CashierSessionInfo CashierSessionInformation,
                                           SqlTransaction SqlTrx,
                                           JunketsBusinessLogic JunketInfo,
                                           out RechargeOutputParameters OutputParams)
    {
      return DB_CardCreditAdd(Account,
                              RedeemableAmountToAdd,
                              PromotionId,
                              NotRedeemableAmount,
                              NotRedeemableWonLock,
                              SpentUsed,
                              ExchangeResult,
                              ParticipateInCashDraw,
                              OpCode,
                              IsChipsSaleAtTableRegister,
                              OperationId,
                              WithholdData,
                              CashierSessionInformation,
                              null,
                              null,
                              SqlTrx,
                              JunketInfo,
                              out OutputParams);
    }
    // DB_CardCreditAdd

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
    //    - ExpedInputParams
    //
    // OUTPUT:
    //    RechargeOutputParameters OutputParams
    //
    // RETURNS:
    //      - True: The insert was sucessful.
    //      - False: The insert failed.
    //
    // NOTES:
    public static Boolean DB_CardCreditAdd(CardData Account,
                                           Currency redeemableAmountToAdd,
                                           Int64 promotionId,
                                           Currency notRedeemableAmount,
                                           Currency notRedeemableWonLock,
                                           Currency spentUsed,
                                           CurrencyExchangeResult ExchangeResult,
                                           ParticipateInCashDeskDraw participateInCashDraw,
                                           OperationCode OpCode,
                                           Boolean isChipsSaleAtTableRegister,
                                           Int64 OperationId,
                                           WithholdData WithholdData,
                                           CashierSessionInfo cashierSessionInformation,
                                           ExternalValidationInputParameters expedInputParams,
                                           ExternalValidationOutputParameters expedOutputParams,
                                           SqlTransaction SqlTrx,
                                           JunketsBusinessLogic junketInfo,
                                           out RechargeOutputParameters OutputParams)
    {
      // Created first so that every early return still hands back a non-null object: the promotion
      // checks, a GetNR2 failure, an insert failure or a caught exception. The delegate call
      // further down replaces it through its own out parameter.
      OutputParams = new RechargeOutputParameters();

      try
      {
        Decimal _new_redeemable;
        Decimal _old_redeemable;
        Currency _win_loss_amount;
        Int64 _rounding_cents_to_company_b;
        Int64 _cashier_session_id;
        CashierSessionInfo _cashier_session_info;
        AccountMovementsTable _account_movements;
        CashierMovementsTable _cashier_movements;
        RechargeInputParameters _recharge_input_params;
        Boolean _credit_added;

        // A non-redeemable amount or won lock without a promotion is rejected before any database
        // work. For example, promotion 0 with a non-redeemable amount of 10 returns false with no
        // error message set.
        if (promotionId == 0)
        {
          if (notRedeemableAmount > 0 || notRedeemableWonLock > 0)
          {
            return false;
          }
        }

        // The opposite case: a promotion that brings no non-redeemable amount is dropped. For
        // example, promotion 7 with a non-redeemable amount of 0 is recorded as promotion 0 on the
        // operation and in the credit call.
        if (notRedeemableAmount <= 0)
        {
          promotionId = 0;
        }

        _win_loss_amount = 0;

        // Chip sales with recharge and chip swaps keep a win/loss of 0 and skip GetNR2. Every
        // other code needs GetNR2 to succeed, and its new redeemable value becomes the win/loss
        // stored on the inserted operation.
        switch (OpCode)
        {
          case OperationCode.CHIPS_SALE_WITH_RECHARGE:
          case OperationCode.CHIPS_SWAP:
            // Nothing to do
            break;

          default:
            // Calculate New Redeemable and New Not Redeemable
            if (!Cashier.GetNR2(Account.AccountId, (Decimal)redeemableAmountToAdd,
                                           out _new_redeemable, out _old_redeemable))
            {
              Log.Error("DB_CardCreditAdd: GetNR2 failed. AccountId: " + Account.AccountId + "AmountToAdd: " + redeemableAmountToAdd.ToString());

              return false;
            }
            _win_loss_amount = (Currency)_new_redeemable;
            break;
        }

        _rounding_cents_to_company_b = -1;
        // Commission cents go to company B only when the feature is on and the exchange was a
        // plain card payment. A null ExchangeResult or any other exchange type, CARD2GO included,
        // keeps -1.
        if (Misc.IsCommissionToCompanyBEnabled()
            && ExchangeResult != null
            && ExchangeResult.InType == CurrencyExchangeType.CARD)
        {
          // The commission is scaled to cents before the cast to Int64, so its fractional part is
          // kept: a commission of 2.75 gives 275. The value -1 set above means no
          // commission goes to company B.
          _rounding_cents_to_company_b = (Int64)((Decimal)ExchangeResult.Comission * 100L);
        }

        // The session id and session info are both taken from the caller's session. A null session
        // throws here, and the catch block turns that into a false result.
        _cashier_session_id = cashierSessionInformation.CashierSessionId;

        _cashier_session_info = cashierSessionInformation;

        // Insert Operation to get new Operation Id
        if (OperationId == 0)
        {
          String _error_str2;
          // When no operation id is supplied, a new operation row is inserted carrying the
          // amounts, promotion, win/loss, commission cents and holder name. OperationId is then
          // replaced by the new id, and the movement tables, the credit call and the prize save
          // all use it. On failure the insert's error string goes back through
          // OutputParams.ErrorMessage, which CommonRecharge shows in its default branch.
          if (!Operations.DB_InsertOperation(OpCode, Account.AccountId,
                                            _cashier_session_id, 0,
                                            redeemableAmountToAdd, promotionId,
                                            notRedeemableAmount, notRedeemableWonLock,
                                            _win_loss_amount,
                                            _rounding_cents_to_company_b,
                                            isChipsSaleAtTableRegister,
                                            0,
                                            String.Empty,
                                            String.Empty,
                                            out OperationId,
                                            out _error_str2,
                                            SqlTrx,
                                            expedInputParams,
                                            expedOutputParams,
                                            Account.PlayerTracking.HolderName,
                                            0))
          {
            OutputParams.ErrorMessage = _error_str2;

            return false;
          }
        }

        // Both movement tables are built on the same session info and are handed to the credit
        // call together with the operation id.
        _account_movements = new AccountMovementsTable(_cashier_session_info);
        _cashier_movements = new CashierMovementsTable(_cashier_session_info);

        // Fill Recharge Input Params
        _recharge_input_params = new RechargeInputParameters
        {
          AccountId = Account.AccountId,
          AccountLevel = Account.PlayerTracking.CardLevel,
          CardPaid = Account.CardPaid,
          CardPrice = CardDepositToPay(Account),
          ExternalTrackData = Account.TrackData,
          VoucherAccountInfo = Account.VoucherAccountInfo(),
          ParticipateInCashDeskDraw = participateInCashDraw,
          IsChipsOperation = (OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE || OpCode == OperationCode.CHIPS_SWAP),
          ChipSaleRegister = isChipsSaleAtTableRegister,
          WithholdData = WithholdData,
        };

        // A chip sale with recharge always uses the DRAW_01 configuration, and every other code
        // uses the configured draw. IsChipsOperation above covers both chip sales with recharge
        // and chip swaps.
        _recharge_input_params.CashDeskDraw = (OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE) 
                                              ? CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_01 
                                              : CashDeskDraw.GetDrawConfiguration();

        // When a bank transaction is attached to the exchange, it is stamped with the account
        // holder name before the credit is recorded.
        if (ExchangeResult != null && ExchangeResult.BankTransactionData != null)
        {
          ExchangeResult.BankTransactionData.AccountHolderName = Account.PlayerTracking.HolderName;
        }

        _recharge_input_params.CreditLineData = Account.CreditLineData;

        // The actual credit is done by the overload that takes the filled input parameters, the
        // movement tables and the raw amounts. It reassigns OutputParams through its out
        // parameter.
        _credit_added = DB_CardCreditAdd(_recharge_input_params,
                                         OperationId,
                                         _account_movements,
                                         _cashier_movements,
                                         redeemableAmountToAdd,
                                         promotionId,
                                         notRedeemableAmount,
                                         notRedeemableWonLock,
                                         spentUsed,
                                         ExchangeResult,
                                         participateInCashDraw,
                                         OpCode,
                                         SqlTrx,
                                         junketInfo,
                                         out OutputParams);

        // The draw configuration is copied after the call because the delegate replaced
        // OutputParams. It is copied before the success check, so a failed result also reports
        // which draw was chosen.
        OutputParams.CashDeskDraw = _recharge_input_params.CashDeskDraw;

        if (!_credit_added)
        {
          return false;
        }

       // A major prize is saved only when a draw produced both bet numbers and a winning
       // combination and the draw is not DRAW_02. A failed save returns false, and the transaction
       // is left to the caller.
       if ( OutputParams.CashDeskDrawResult != null
          && OutputParams.CashDeskDrawResult.m_bet_numbers != null
          && OutputParams.CashDeskDrawResult.m_winning_combination != null
          && OutputParams.CashDeskDraw != CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_02)
        {
          if (!DB_SaveMajorPrize(OperationId, Account, WithholdData, OutputParams.CashDeskDrawResult, SqlTrx))
          {
            return false;
          }
        }

        if (ExchangeResult != null)
        {
          // The alarm applies to card or CARD2GO payments used for chip sales, with or without
          // recharge. A threshold of 0 from the gaming-table alarm settings disables the check.
          if (ExchangeResult.InType == CurrencyExchangeType.CARD || ExchangeResult.InType == CurrencyExchangeType.CARD2GO)
          {
            if (OpCode == OperationCode.CHIPS_SALE || OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE)
            {
              Currency _value;
              _value = GamingTableAlarms.GetInvestmentsMadeWithCardEqualOrOver();

              if (_value != 0)
              {
                Currency _currency_is;
                _currency_is = (Currency)ExchangeResult.GrossAmount;

                // The gross exchange amount is compared with the threshold. For example, a
                // threshold of 1000 and a gross amount of 1200 registers a warning, while a gross
                // amount of 999.99 does not.
                if (_currency_is >= _value)
                {
                  String _description;
                  _description = Resource.String("STR_ALARM_GAMBLING_TABLES_INVESTMENTS_MADE_WITH_CARD_EQUAL_OR_OVER", _value, _currency_is, Account.AccountId);
                  // The alarm is written inside SqlTrx, with the cashier user id and
                  // "user@terminal" as its source. It therefore shares the fate of the caller's
                  // transaction.
                  Alarm.Register(AlarmSourceCode.Cashier,
                                 cashierSessionInformation.UserId,
                                 cashierSessionInformation.UserName + "@" + cashierSessionInformation.TerminalName,
                                 (UInt32)AlarmCode.Cashier_GamblingTablesInvestmentsInCurrencyExchangeMadeWithCardEqualOrOver,
                                 _description,
                                 AlarmSeverity.Warning,
                                 WGDB.Now,
                                 SqlTrx);
                }
              }
            }
          }
        }

        return true;
      }
      catch (Exception exception)
      {
        // Any exception is logged and becomes false. Nothing here commits or rolls back SqlTrx, so
        // the caller decides what happens to work already done in it, such as the inserted
        // operation.
        Log.Exception(exception);
      }

      return false;
    } // DB_CardCreditAdd

    /// <summary>
    /// Assigns the best automatic promotion for a recharge amount. It runs when either the global
    /// PromotionMode feature or the per-terminal setting is on; that setting is read from a section
    /// named after TerminalType's ToString. It returns true with nothing added when both settings
    /// are off or no promotion qualifies. It returns false for an unmapped terminal type, a
    /// promotion that cannot be read or added, or an exception.
    /// </summary>
    private static Boolean AddAutomaticallyAssignPromotion(Int64 AccountId
                                                           , Int32 AccountLevel
                                                           , Int64 OperationId
                                                           , Currency RedeemableAmountToAdd
                                                           , DataTable Promotions
                                                           , Misc.RechargeTerminalType TerminalType
                                                           , SqlTransaction SqlTrx)
    {
      try
      {
        Boolean _automatic_promotions_enabled;
        Boolean _automatic_promotion_enabled;
        Misc.PromotionKind _promotion_kind;

        _automatic_promotions_enabled = GeneralParam.GetBoolean("Features", "PromotionMode", false);

        _automatic_promotion_enabled = GeneralParam.GetBoolean(TerminalType.ToString(), "AutomaticallyAssignPromotion", false);

        if (!_automatic_promotions_enabled && !_automatic_promotion_enabled)
        {
          return true;
        }

        // With the global mode on, the terminal type picks the automatic promotion kind. With only
        // the terminal setting on, the kind stays Recharge.
        if (!GetPromotionKindIn(TerminalType, _automatic_promotions_enabled, out _promotion_kind))
        {
          Log.Error(String.Format("AddAutomaticallyAssignPromotion: RechargeTerminalType not Defined {0}", TerminalType));
          return false;
        }

        Int64 _best_promotion_id;
        Currency _tax_amount;
        Currency _balance_before_promotion;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The best promotion and its tax are looked up on the transaction of the DB_TRX opened
          // here. The promotion read and the add below use SqlTrx and the Promotions table.
          Promotion.GetBestApplicablePromotionPerRecharge(AccountId, RedeemableAmountToAdd, _promotion_kind, true, out _best_promotion_id, out _tax_amount,
                                                            out _balance_before_promotion, _db_trx.SqlTransaction);

          // A best promotion id of 0 means nothing applies, which counts as success.
          if (_best_promotion_id == 0)
          {
            return true;
          }

          AccountPromotion _account_promotion = new AccountPromotion();

          if (!Promotion.ReadPromotionData(SqlTrx, _best_promotion_id, _account_promotion))
          {
            Log.Message(String.Format("Error on AddAutomaticallyAssignPromotion(): Promotion.ReadPromotionData -> Promotion not found. PromotionId {0}, AccountId {1}", _best_promotion_id, AccountId));
            return false;
          }

          // The tax amount from the lookup is passed along with the recharge amount, and the
          // promotion is added through the Promotions table.
          if (!AccountPromotion.AddPromotionToAccount(OperationId, AccountId, AccountLevel, RedeemableAmountToAdd, 0, true,
                                                      _tax_amount, _account_promotion, Promotions))
          {
            Log.Message(String.Format("Error on AddAutomaticallyAssignPromotion(): AccountPromotion.AddPromotionToAccount -> Promotion not added. PromotionId {0}, AccountId {1}", _best_promotion_id
                                      , AccountId));
            return false;
          }
        }
                                         
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Maps a terminal type to the promotion kind used for the lookup. With automatic promotions
    /// off, the kind is always Recharge and the result true. Cashier, ELP and WSP share the cashier
    /// kind. Any unlisted type returns false, leaving the kind at Recharge, and the caller logs it.
    /// </summary>
    private static Boolean GetPromotionKindIn(Misc.RechargeTerminalType TerminalType, Boolean AutomaticalPromotions, out Misc.PromotionKind PromotionKind)
    {
      PromotionKind = Misc.PromotionKind.Recharge;

      if (!AutomaticalPromotions)
      {
        return true;
      }

      switch (TerminalType)
      {
        case Misc.RechargeTerminalType.Cashier:
        case Misc.RechargeTerminalType.ELP:
        case Misc.RechargeTerminalType.WSP:
          PromotionKind = Misc.PromotionKind.AutoPromotionCashierIn;
          break;

        case Misc.RechargeTerminalType.MobileBank:
          PromotionKind = Misc.PromotionKind.AutoPromotionMobiBankIn;
          break;

        case Misc.RechargeTerminalType.Promobox:
          PromotionKind = Misc.PromotionKind.AutoPromotionPromoBoxIn;
          break;

        default:
          return false;
      }

      return true;
    }

    /// <summary>
    /// Adds the percentage-per-recharge promotion to the account. It returns true with nothing
    /// added when the feature is off or the amount is not positive, for example 0. It returns false
    /// when the promotion cannot be read or added, or when an exception occurs.
    /// </summary>
    private static Boolean AddPctRechargePromotion(Int64 AccountId
                                                   , Int32 AccountLevel
                                                   , Int64 OperationId
                                                   , Currency RedeemableAmountToAdd
                                                   , DataTable Promotions
                                                   , SqlTransaction SqlTrx)
    {
      try
      {
        Int64 _best_promotion_id;
        Currency _pct_price;
        AccountPromotion _automatic_promotion;

        _pct_price = 0;

        if (!Promotion.IsEnabledPromotionPctRecharge()
              || RedeemableAmountToAdd <= 0)
        {
          return true;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The promotion id comes from Get_PromotionPctRecharge on SqlTrx. The read and the add
          // below use the same transaction.
          _best_promotion_id = Promotion.Get_PromotionPctRecharge(SqlTrx);

          _automatic_promotion = new AccountPromotion();

          if (!Promotion.ReadPromotionData(SqlTrx, _best_promotion_id, _automatic_promotion))
          {
            Log.Message(String.Format("Error on AddPctRechargePromotion(): Promotion.ReadPromotionData -> Promotion not found. PromotionId {0}, AccountId {1}", _best_promotion_id, AccountId));
            return false;
          }

          // Calculate Amount & Price
          CalculatePromotionPctChargeAmounts(RedeemableAmountToAdd, ref _automatic_promotion, ref _pct_price);

          // The percentage price computed above goes into the same argument position where the
          // automatic promotion flow passes its tax amount.
          if (!AccountPromotion.AddPromotionToAccount(OperationId, AccountId, AccountLevel, RedeemableAmountToAdd, 0, true,
                                                      _pct_price, _automatic_promotion, Promotions))
          {
            Log.Message(String.Format("Error on AddPctRechargePromotion(): AccountPromotion.AddPromotionToAccount -> Promotion not added. PromotionId {0}, AccountId {1}", _best_promotion_id, AccountId));
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Sets the promotion's cash_in to the recharge amount and computes the price as amount ×
    /// PromoGamePctByCharge / 100, rounded to two decimals away from zero. For example, 125.50 at
    /// 15 gives 18.825, which rounds to 18.83. Both results reach the caller through the ref
    /// parameters.
    /// </summary>
    private static void CalculatePromotionPctChargeAmounts(Currency Amount, ref AccountPromotion _aux_automatic_promotion, ref Currency AmountPrice)
    {
      _aux_automatic_promotion.cash_in = Amount;
      AmountPrice = Math.Round((Amount * _aux_automatic_promotion.PromoGamePctByCharge) / 100, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Return true if the promotion is PlayPoints
    /// </summary>
    /// <param name="PromotionType"></param>
    /// <returns></returns>
    private static Boolean IsPlayPointDraw(Promotion.PROMOTION_TYPE PromotionType)
    {
      // True for both per-points promotion types, redeemable or not. Every other type returns
      // false.
      return PromotionType == Promotion.PROMOTION_TYPE.PER_POINTS_NOT_REDEEMABLE
             || PromotionType == Promotion.PROMOTION_TYPE.PER_POINTS_REDEEMABLE;
    }

    /// <summary>
    /// Tells whether any PIN request is configured at all. An anonymous account with the anonymous
    /// exemption set always gets false. Otherwise the cashier and eBox masks are OR-ed together:
    /// masks of 0 and 4 give 4, so true, while two masks of 0 give false.
    /// </summary>
    public static Boolean DoPinRequestFlagsExist(Boolean IsAnonymous)
    {
      if (IsAnonymous && GeneralParam.GetBoolean("Account", "RequestPin.DisabledForAnonymous"))
      {
        return false;
      }

      return (GeneralParam.GetInt32("Account", "RequestPin.Cashier")
              | GeneralParam.GetInt32("Account", "RequestPin.eBox")) > 0;
    }

    /// <summary>
    /// Tells whether one operation needs the player's PIN from a given source. The checks run in
    /// order: the anonymous exemption, then the TITO restriction, which Mico2 mode lifts, then the
    /// mask for the requesting source.
    /// </summary>
    public static Boolean DoesActionRequirePlayerPinRequest(PinRequestSource RequestSource, PinRequestOperationType RequestedOperation, Boolean IsAnonymous)
    {

      String _general_param;
      int _config = 0;

      // Check if is anonymous.
      if (IsAnonymous && GeneralParam.GetBoolean("Account", "RequestPin.DisabledForAnonymous"))
      {
        return false;
      }

      // In TITO mode only the gift request may need the pin
      if (WELVOLIA.Common.TITO.Utils.IsTitoMode() && !Misc.IsMico2Mode() && RequestedOperation != PinRequestOperationType.GIFT_REQUEST)
      {
        return false;
      }

      switch (RequestSource)
      {
        case PinRequestSource.CASHIER:
          _general_param = "RequestPin.Cashier";
          break;

        case PinRequestSource.EBOX:
          _general_param = "RequestPin.eBox";
          break;

        default:
          // An unknown source is logged and treated as requiring the PIN, so the method returns
          // true instead of failing open.
          Log.Message("DoesActionRequirePlayerPinRequest: Unexpected Source: " + RequestSource.ToString());
          return true;
      }

      _config = GeneralParam.GetInt32("Account", _general_param);

      // True only when every bit of RequestedOperation is already set in the mask. For example,
      // with mask 5, operation 4 gives 5|4 = 5, so true, while operation 2 gives 7, so false. An
      // operation value of 0 always matches.
      return ((_config | (int)RequestedOperation) == _config);

    } // DoesActionRequirePlayerPinRequest

    // PURPOSE: Block/unblock account for email validation
    //
    //  PARAMS:
    //      - INPUT: Int64 AccountId
    //               Boolean HolderEmailValidated (false: Block, true: Unblock)
    // RETURNS:
    //      - True: Block/Unblock OK
    //      - False: Error in Block/Unblock
    public static Boolean BlockUnblockAccountEmailValidation(Int64 AccountId
                                                             , Boolean HolderEmailValidated)
    {
      // Opens its own DB_TRX and commits only when the block or unblock succeeds. On false,
      // nothing is committed here.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        SqlTransaction _sql_trx = _db_trx.SqlTransaction;
        if (BlockUnblockAccountEmailValidation(AccountId, HolderEmailValidated, _sql_trx))
        {
          _sql_trx.Commit();
          return true;
        }

        return false;
      }
    }

    public static Boolean BlockUnblockAccountEmailValidation(Int64 AccountId
                                                             , Boolean HolderEmailValidated
                                                             , SqlTransaction SqlTrx)
    {
      Boolean _enable_email_validation_block_users;
      CashierSessionInfo _cs;
      CardData _card_data;

      try
      {
        // With the feature off, the method returns true without loading the account or changing
        // its state.
        _enable_email_validation_block_users = Misc.IsEmailValidationBlockUsersEnabled();

        if (!_enable_email_validation_block_users)
        {
          return true;
        }

        _card_data = new CardData();
        // The account's full card data is loaded by id and becomes the subject of the block or
        // unblock. The out parameter of the call below then overwrites it.
        CardData.DB_CardGetAllData(AccountId, _card_data);

        _cs = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
        // When no system cashier session exists, a placeholder with zero ids and empty names is
        // used, so the block or unblock call always receives a session.
        if (_cs == null)
        {
          _cs = new CashierSessionInfo();
          _cs.AuthorizedByUserName = "";
          _cs.TerminalId = 0;
          _cs.TerminalName = "";
          _cs.CashierSessionId = 0;
        }

        // The change is tagged with the EMAIL_VALIDATION source and the STR_EMAIL_NOT_VALIDATED
        // text as its reason.
        AccountBlockUnblock _block_unblock_obj = new AccountBlockUnblock(_card_data,
                                                                         AccountBlockUnblockSource.EMAIL_VALIDATION,
                                                                         Resource.String("STR_EMAIL_NOT_VALIDATED"),
                                                                         false);

        // A validated e-mail unblocks the account and an unvalidated one blocks it. If this step
        // fails, it is logged and the method returns false.
        if (!_block_unblock_obj.ProceedToBlockUnblockAccount(_cs, !HolderEmailValidated, SqlTrx, out _card_data))
        {
          Log.Error(String.Format("BlockUnblockAccountEmailValidation: Error blocking account AccountID: {0}", AccountId));

          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception, including one from loading the card data, is logged and turns into false.
        // In the wrapper above, a false result means no commit.
        Log.Exception(_ex);
      }

      return false;
    }

  }
}
