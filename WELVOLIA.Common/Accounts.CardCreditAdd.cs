/*
 * Credits a recharge to a player account inside a transaction the caller owns, then exposes
 * helpers for promotions, PIN requests, email-validation blocking and recent cash-in totals.
 * DB_CardCreditAdd runs in this order: it validates the promotion and non-redeemable amounts, gets
 * the new NR value through Cashier.GetNR2, and inserts an operation row when none was supplied. It
 * then builds RechargeInputParameters and hands them to its overload, and may afterwards save a
 * major prize and raise a gaming-table alarm. Most behaviour is switched by GeneralParam groups
 * and keys, and the SqlTransaction passed in is threaded through every database step.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger.PerformanceLog;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Taxes.Application.ExternalService.SplitService;
using Bralavia.Constants;
using Bralavia.Enums;
using Bralavia.Extensions;
using Bralavia.Database;
using Bralavia.Domain.Extensions;
using Bralavia.Accounts.HolderLevels.Application.Presentation.Dtos;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Customers.Application.Dtos;
using Bralavia.Customers.Application.Extensions;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Alarms.Application.Controllers;
using Bralavia.Alarms.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;
using WELVOLIA.Common.Junkets;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{

  #region Account

  /// <summary>
  /// Account Manipulations 
  /// </summary>
  public partial class Accounts
  {

    #region  " Public "

    /// <summary>
    /// Credit amount into account
    /// </summary>
    public static Boolean DB_CardCreditAdd(CardData Account, Currency redeemableAmountToAdd, Int64 promotionId,
                                           Currency notRedeemableAmount, Currency notRedeemableWonLock, Currency spentUsed,
                                           CurrencyExchangeResult ExchangeResult, ParticipateInCashDeskDraw participateInCashDraw, OperationCode OpCode,
                                           Boolean isChipsSaleAtTableRegister, Int64 OperationId, WithholdData WithholdData, CashierSessionInfo cashierSessionInformation,
                                           ExternalValidationInputParameters expedInputParams, ExternalValidationOutputParameters expedOutputParams, SqlTransaction SqlTrx,
                                           JunketsBusinessLogic junketInfo, Int32 NumTokens, out RechargeOutputParameters OutputParams)
    {
      // Holds only the message of a failed operation insert, which is also copied into
      // OutputParams.ErrorMessage.
      String _error_message;
      Boolean _enable_message_trace;

      // Read once per call, it gates the extra "EnableMessageTrace" error lines on the validation
      // and insert failure paths. The GetNR2 failure is logged regardless of this flag.
      _enable_message_trace = WELVOLIA.CommonA.Misc.IsEnableMessageTraceForBankCardUndo();

      // The caller always gets a non-null OutputParams, even on an early false return. On the main
      // path this object is replaced by the one the overload returns through its out parameter.
      OutputParams = new RechargeOutputParameters();

      // The meter wraps the whole body, including the catch, so failed calls are timed as well.
      using (PerformanceMeter _performanceMeter = new PerformanceMeter("AccountAddCredit.DB_CardCreditAdd. AccountId:" + Account.AccountId.ToString())) {
        try {

          Int64 _comission;
          Currency _new_NR;

          // -1 marks "no commission". It only changes when the commission feature is on and the
          // money came in by CARD exchange.
          _comission = -1;

          // Non-redeemable credit must belong to a promotion. With promotionId 0, any positive
          // notRedeemableAmount or notRedeemableWonLock rejects the call before anything is
          // written.
          if (promotionId == 0) {
            if (notRedeemableAmount > 0 || notRedeemableWonLock > 0) {
              if (_enable_message_trace) {
                Log.Error("ERROR (UndoBankTransactions.EnableMessageTrace). " + "DB_CardCreditAdd -> " + "Condition: promotionId == 0 && (notRedeemableAmount > 0 || notRedeemableWonLock > 0)");
              }

              return false;
            }
          }
          // The reverse case is silently corrected rather than rejected. For example, promotionId
          // 15 with notRedeemableAmount 0 becomes promotionId 0, and that 0 is what the operation
          // row and the overload receive.
          if (notRedeemableAmount <= 0) {
            promotionId = 0;
          }
          _new_NR = 0;
          // The two chips-sale recharge codes skip the NR2 lookup, so _new_NR is stored as 0 for
          // them.
          switch (OpCode)
          {
            case OperationCode.CHIPS_SALE_WITH_RECHARGE:
            case OperationCode.CHIPS_SALE_REGISTER_TOTAL:
              break;

            default:
              {
                decimal _new_value;
                decimal _new_nr2;

                // A GetNR2 failure stops the method before any operation row is inserted, so
                // nothing has been written yet.
                if (!Cashier.GetNR2(Account.AccountId, redeemableAmountToAdd, out _new_value, out _new_nr2))
                {
                  Log.Error("DB_CardCreditAdd: GetNR2 failed. AccountId: " + Account.AccountId + "AmountToAdd: " + redeemableAmountToAdd.ToString());

                  return false;
                }

                _new_NR = _new_value;
              }
              break;
          }

          if (WELVOLIA.CommonA.Misc.IsCommissionToCompanyBEnabled())
          {
            if (ExchangeResult != null && ExchangeResult.InType == CurrencyExchangeType.CARD)
            {
              // The commission is stored as an integer number of hundredths, and the cast
              // truncates. For example, 2.35 becomes 235, and 2.357 also becomes 235.
              _comission = (Int64)(ExchangeResult.Comission * 100);
            }
          }

          // The session id feeds both the operations factory and the operation request. The
          // session object itself is later used to bind the movement tables.
          Int64 sessionId = cashierSessionInformation.CashierSessionId;

          CashierSessionInfo _cashier_session_info;

          _cashier_session_info = cashierSessionInformation;

          // An OperationId of 0 means the caller has not created the operation yet. Any other
          // value is reused as-is and no insert happens.
          if (OperationId == 0L)
          {
            // With an exchange result, the request also carries the exchange type, the subtype and
            // the bank transfer reference. The reference is null when there is no bank transaction
            // data.
            if (ExchangeResult != null)
            {
              InsertOperationRequestDto insertOperationRequestDto = CommonOperationsFactory.Create(sessionId)
                .Create(
                  OpCode,
                  Account.AccountId,
                  sessionId,
                  0,
                  redeemableAmountToAdd,
                  promotionId,
                  notRedeemableAmount,
                  notRedeemableWonLock,
                  _new_NR,
                  _comission,
                  isChipsSaleAtTableRegister,
                  0,
                  string.Empty,
                  string.Empty,
                  expedInputParams,
                  expedOutputParams,
                  Account.PlayerTracking.HolderName,
                  0,
                  ExchangeResult.InType,
                  ExchangeResult.BankTransactionData != null ? ExchangeResult.BankTransactionData.BankTransferReference : null,
                  ExchangeResult.SubType
                );

              ResponseDto<Int64> responseInsertOperation = InsertOperationFactory
                .GetOperationsController(Log.GetLogger())
                .OperationsBusinessLogic
                .InsertOperation(insertOperationRequestDto, SqlTrx);

              // OperationId is taken from the response before Success is checked. On failure the
              // method returns false immediately, leaving rollback to the transaction's owner.
              OperationId = responseInsertOperation.DataOut;

              // The response message is exposed to the caller through OutputParams.ErrorMessage as
              // well as being logged under the trace flag.
              if (!responseInsertOperation.Success) {
                OutputParams.ErrorMessage = _error_message = responseInsertOperation.Message;

                if (_enable_message_trace) {
                  Log.Error("ERROR (UndoBankTransactions.EnableMessageTrace). " + "DB_CardCreditAdd -> " + "Operations.DB_InsertOperation. " + _error_message);
                }

                return false;
              }
            }
            else
            {
              // This request has the same content as the branch above, minus the three
              // exchange-related arguments.
              InsertOperationRequestDto insertOperationRequestDto = CommonOperationsFactory.Create(sessionId)
                .Create(
                  OpCode,
                  Account.AccountId,
                  sessionId,
                  0,
                  redeemableAmountToAdd,
                  promotionId,
                  notRedeemableAmount,
                  notRedeemableWonLock,
                  _new_NR,
                  _comission,
                  isChipsSaleAtTableRegister,
                  0,
                  string.Empty,
                  string.Empty,
                  expedInputParams,
                  expedOutputParams,
                  Account.PlayerTracking.HolderName,
                  0
                );

              ResponseDto<Int64> responseInsertOperation = InsertOperationFactory
                .GetOperationsController(Log.GetLogger())
                .OperationsBusinessLogic
                .InsertOperation(insertOperationRequestDto, SqlTrx);

              OperationId = responseInsertOperation.DataOut;

              if (!responseInsertOperation.Success)
              {
                OutputParams.ErrorMessage = _error_message = responseInsertOperation.Message;
                if (_enable_message_trace)
                {
                  Log.Error("ERROR (UndoBankTransactions.EnableMessageTrace). " + "DB_CardCreditAdd -> " + "Operations.DB_InsertOperation. " + _error_message);
                }

                return false;
              }
            }
          }

          // Both movement tables are bound to the cashier session and handed to the overload,
          // which records the account and cashier movements of the recharge.
          AccountMovementsTable accountMovementsTable = new AccountMovementsTable(_cashier_session_info);
          CashierMovementsTable cashierMovementsTable = new CashierMovementsTable(_cashier_session_info);
          Boolean connect_chips_and_card_recharging = false;
          // -1 and false are kept when there is no exchange result or the type is not CHECK,
          // BANK_TRANSFER or CARD.
          Int32 checkRechargeTypeDocument = -1;

          if(ExchangeResult != null)
          {
            // Each payment type reads its own "Cashier.Voucher" pair: whether the default document
            // applies and which document type to use. These values go into the voucher account
            // info below.
            switch (ExchangeResult.InType)
            {
              case CurrencyExchangeType.CHECK:
          connect_chips_and_card_recharging = GeneralParam.GetBoolean("Cashier.Voucher", "CheckRechargeDefaultDoc", false);
                checkRechargeTypeDocument = GeneralParam.GetInt32("Cashier.Voucher", "CheckRechargeTypeDocument", -1);
                break;
              case CurrencyExchangeType.BANK_TRANSFER:
                connect_chips_and_card_recharging = GeneralParam.GetBoolean("Cashier.Voucher", "BankTransferRechargeDefaultDoc", false);
                checkRechargeTypeDocument = GeneralParam.GetInt32("Cashier.Voucher", "BankTransferRechargeTypeDocument", -1);
                break;
              case CurrencyExchangeType.CARD:
                connect_chips_and_card_recharging = GeneralParam.GetBoolean("Cashier.Voucher", "BankcardRechargeDefaultDoc", false);
                checkRechargeTypeDocument = GeneralParam.GetInt32("Cashier.Voucher", "BankcardRechargeTypeDocument", -1);
                break;
            }
          }

          RechargeInputParameters _input_params;
          _input_params = new RechargeInputParameters();
          _input_params.AccountId = Account.AccountId;
          _input_params.AccountLevel = Account.PlayerTracking.CardLevel;
          _input_params.CardPaid = Account.CardPaid;
          // The card deposit still owed is computed from the account, next to the CardPaid flag,
          // so the overload can charge it with the recharge.
          _input_params.CardPrice = CardDepositToPay(Account);
          _input_params.ExternalTrackData = Account.TrackData;
          _input_params.VoucherAccountInfo = Account.VoucherAccountInfo(false, null, connect_chips_and_card_recharging, checkRechargeTypeDocument);
          _input_params.ParticipateInCashDeskDraw = participateInCashDraw;
          // Operation codes that mark a chips operation are exactly the two codes that skipped the
          // NR2 lookup above.
          _input_params.IsChipsOperation = OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE || OpCode == OperationCode.CHIPS_SALE_REGISTER_TOTAL;
          _input_params.ChipSaleRegister = isChipsSaleAtTableRegister;
          _input_params.WithholdData = WithholdData;

          // A session opened by a GUI user is treated as a PROMOBOX terminal. For every other user
          // type the default TerminalType is left in place.
          if (_cashier_session_info.UserType == GU_USER_TYPE.GUI)
          {
            _input_params.TerminalType = TerminalTypes.PROMOBOX;
          }

          // A chips sale with recharge always uses the WINPOT draw configuration. Every other
          // operation uses whatever CashDeskDraw currently reports.
          if (OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE)
          {
            _input_params.CashDeskDraw = Legacy.ENUM_DRAW_CONFIGURATION.WINPOT;
          }
          else
          {
            _input_params.CashDeskDraw = CashDeskDraw.GetDrawConfiguration();
          }

          if (ExchangeResult != null)
          {
            if (ExchangeResult.BankTransactionData != null)
            {
              // This writes into the caller's ExchangeResult object, so the holder name is visible
              // to the caller after return.
              ExchangeResult.BankTransactionData.AccountHolderName = Account.PlayerTracking.HolderName;
            }
          }

          // Copy CreditLineData from CardData 
          _input_params.CreditLineData = Account.CreditLineData;

          // The overload performs the actual credit using the OperationId resolved above. Its out
          // parameter replaces OutputParams, which is why CashDeskDraw is copied back in the next
          // step.
          Boolean isOperationProcessOk = DB_CardCreditAdd(_input_params, OperationId,
                                                          accountMovementsTable, cashierMovementsTable, redeemableAmountToAdd,
                                                          promotionId, notRedeemableAmount, notRedeemableWonLock, spentUsed,
                                                          ExchangeResult, participateInCashDraw, OpCode,
                                                          SqlTrx, junketInfo, NumTokens, out OutputParams);

          // Copying the draw configuration back lets the caller see the configuration actually
          // used, including the WINPOT override.
          OutputParams.CashDeskDraw = _input_params.CashDeskDraw;

          // A major prize is saved only when the credit succeeded, the draw produced both bet
          // numbers and a winning combination, and the draw was not PROMOBOX. A failed save turns
          // the whole result to false.
          if (isOperationProcessOk && OutputParams.CashDeskDrawResult != null &&
             OutputParams.CashDeskDrawResult.m_bet_numbers != null  &&
             OutputParams.CashDeskDrawResult.m_winning_combination != null &&
             OutputParams.CashDeskDraw != Legacy.ENUM_DRAW_CONFIGURATION.PROMOBOX)
          {
            isOperationProcessOk = DB_SaveMajorPrize(OperationId, Account, WithholdData, OutputParams.CashDeskDrawResult, SqlTrx);
          }

          // The card alarm applies only to card or credit-card money used for CHIPS_SALE or
          // CHIPS_SALE_WITH_RECHARGE, and only after all earlier steps succeeded.
          if (isOperationProcessOk && ExchangeResult != null)
          {
            if (ExchangeResult.InType == CurrencyExchangeType.CARD || ExchangeResult.InType == CurrencyExchangeType.CREDIT_CARD)
            {
              if (OpCode == OperationCode.CHIPS_SALE || OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE)
              {
                IGamingTableAlarmsController _gamingTableAlarmController;
                _gamingTableAlarmController = new GamingTableAlarmsController(Log.GetLogger());

                Currency _amount_alarm = _gamingTableAlarmController.GamingTableAlarmsBusinessLogic
                                          .GetGeneralParamAlarmsGamingTables<Currency>("InvestmentsWithCreditDebitCard.EqualOrOver");
                // A threshold of 0 disables the alarm. Otherwise the comparison is inclusive: with
                // a threshold of 1000, a gross amount of exactly 1000 raises it.
                if (_amount_alarm != 0)
                {
                  Currency _amount_lim = (Currency)ExchangeResult.GrossAmount;
                  if (_amount_lim >= _amount_alarm)
                  {
                    string _description = Resource.String("STR_ALARM_GAMBLING_TABLES_INVESTMENTS_MADE_WITH_CARD_EQUAL_OR_OVER",
                                          _amount_alarm, _amount_lim, Account.AccountId);

                    // The alarm is written in the same SqlTrx, so it is kept or discarded together
                    // with the credit.
                    Alarm.Register(AlarmSourceCode.TerminalUser, cashierSessionInformation.UserId,
                                        cashierSessionInformation.UserName + "@" + cashierSessionInformation.TerminalName,
                                        (UInt32)AlarmCode.User_GamingTableNewSaleWithCard, _description,
                                        AlarmSeverity.Warning, WGDB.Now, SqlTrx);
                  }
                }
              }
            }
          }
          return isOperationProcessOk;
        }
        catch (Exception _ex)
        {
          // Exceptions are logged, not rethrown, and the method reports false. Undoing partial
          // writes is left to the transaction owner.
          Log.Exception(_ex);
        }

        return false;
      }
    } // DB_CardCreditAdd

    #region " Automatically Promotion "

    /// <summary>
    /// Add Automatically Assign Promotion
    /// </summary>
    private static Boolean AddAutomaticallyAssignPromotion(Int64 AccountId, Int32 AccountLevel, Int64 OperationId, Currency RedeemableAmountToAdd, DataTable Promotions, WELVOLIA.CommonA.Misc.RechargeTerminalType TerminalType, SqlTransaction SqlTrx)
    {
      Int64 promotion_id;
      Currency ini_balance, add_balance;
      AccountPromotion aux_automatic_promotion;
      Boolean auto_assign_promo_mode;
      Boolean automatically_assigned_promotions_by_terminal;
      WELVOLIA.CommonA.Misc.PromotionKind promo_kind;

      using (PerformanceMeter _performanceMeter = new PerformanceMeter("AccountAddCredit.AddAutomaticallyAssignPromotion. AccountId:" + AccountId.ToString()))
      {
        try
        {
          // Unknown terminals report success without assigning anything, so a recharge from them
          // never fails on this step.
          if(TerminalType == WELVOLIA.CommonA.Misc.RechargeTerminalType.Unknown)
          {
            WELVOLIA.CommonA.Misc.WriteLog("AddAutomaticallyAssignPromotion: Unknown RechargeTerminalType. Skipped.", Log.Type.Message);

            // Not automatically promotions for Unknown terminals are performed. 
            return true;
          }
          
          // Either the global "Features/PromotionMode" switch or the per-terminal switch enables
          // auto-assignment. The per-terminal switch is read from a group named after the terminal
          // type enum value.
          auto_assign_promo_mode = GeneralParam.GetBoolean("Features", "PromotionMode", false);
          automatically_assigned_promotions_by_terminal = GeneralParam.GetBoolean(TerminalType.ToString(), "AutomaticallyAssignPromotion", false);

          // Automatically Assigned Promotions Mode
          if (!auto_assign_promo_mode && !automatically_assigned_promotions_by_terminal)
          {
            return true;
          }

          // Recharged Amount Promotion
          if (!GetPromotionKindIn(TerminalType, auto_assign_promo_mode, out promo_kind))
          {
            // GetPromotionKindIn fails only when the global mode is on and the terminal type has
            // no mapped kind, which makes the whole step fail.
            Log.Error(string.Format("AddAutomaticallyAssignPromotion: RechargeTerminalType not Defined {0}", TerminalType));

            return false;
          }

          // The best applicable promotion is searched in a separate DB_TRX. A promotion_id of 0
          // means nothing applies and the method returns true.
          using (DB_TRX _promotion_trx = new DB_TRX())
          {
            Promotion.GetBestApplicablePromotionPerRecharge(AccountId, RedeemableAmountToAdd, promo_kind, true, out promotion_id, out ini_balance, out add_balance, _promotion_trx.SqlTransaction);
            if (promotion_id != 0)
            {
              // Read promotion information
              aux_automatic_promotion = new AccountPromotion();
              // The promotion definition is read in the caller's SqlTrx, not in the search
              // transaction.
              if (!Promotion.ReadPromotionData(SqlTrx, promotion_id, aux_automatic_promotion))
              {
                Log.Message(string.Format("Error on AddAutomaticallyAssignPromotion(): Promotion.ReadPromotionData -> Promotion not found. PromotionId {0}, AccountId {1}", promotion_id, AccountId));

                return false;
              }

              // The initial balance returned by the search becomes the promotion amount. The
              // caller's Promotions table is passed along with it.
              if (!AccountPromotion.AddPromotionToAccount(OperationId, AccountId, AccountLevel, RedeemableAmountToAdd, 0, true, ini_balance, aux_automatic_promotion, Promotions))
              {
                Log.Message(string.Format("Error on AddAutomaticallyAssignPromotion(): AccountPromotion.AddPromotionToAccount -> Promotion not added. PromotionId {0}, AccountId {1}", promotion_id, AccountId));

                return false;
              }
            }
          }

          return true;
        }
        catch (Exception _ex)
        {
          // Exceptions end in false after logging, the same convention as the rest of the file.
          Log.Exception(_ex);
        }

        return false;
      }
    }

    /// <summary>
    /// Get the promotion kind in function of the recharge terminal type and how the promotions take place
    /// </summary>
    private static Boolean GetPromotionKindIn(WELVOLIA.CommonA.Misc.RechargeTerminalType TerminalType, Boolean AutomaticalPromotions, out WELVOLIA.CommonA.Misc.PromotionKind PromotionKind)
    {
      // The default kind is returned with true whenever automatic promotions are off, whatever the
      // terminal type.
      PromotionKind = WELVOLIA.CommonA.Misc.PromotionKind.Recharge;
      if (!AutomaticalPromotions)
      {
        // Automatical Promotions ("Components") Disabled
        return true;
      }

      // Cashier, ELP and WSP share one kind, while MobileBank, Promobox and WinUp each have their
      // own. Any other type, including Unknown, returns false.
      switch (TerminalType)
      {
        case WELVOLIA.CommonA.Misc.RechargeTerminalType.Cashier:
        case WELVOLIA.CommonA.Misc.RechargeTerminalType.ELP:
        case WELVOLIA.CommonA.Misc.RechargeTerminalType.WSP:
          PromotionKind = WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionCashierIn;
          break;
        case WELVOLIA.CommonA.Misc.RechargeTerminalType.MobileBank:
          PromotionKind = WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionMobiBankIn;
          break;
        case WELVOLIA.CommonA.Misc.RechargeTerminalType.Promobox:
          PromotionKind = WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionPromoBoxIn;
          break;
        case WELVOLIA.CommonA.Misc.RechargeTerminalType.WinUp:
          PromotionKind = WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionWinUpIn;
          break;
        default:
          return false;
      }
      
      return true;
    }

    #endregion

    #region "% of recharge"

    /// <summary>
    /// Add a promotion based on a percentage of recharges amount promotion
    /// </summary>
    private static Boolean AddPctRechargePromotion(Int64 AccountId, Int32 AccountLevel, Int64 OperationId, Currency RedeemableAmountToAdd, DataTable Promotions, SqlTransaction SqlTrx)
    {
      Int64 promotion_id;
      Currency add_price;
      AccountPromotion aux_automatic_promotion;

      try
      {
        // The price starts at 0 and is filled in by CalculatePromotionPctChargeAmounts.
        add_price = 0;

        // A disabled feature or a non-positive recharge counts as success with nothing added, so a
        // zero recharge never creates a promotion.
        if (!Promotion.IsEnabledPromotionPctRecharge() || RedeemableAmountToAdd <= 0)
        {
          return true;
        }

        using (DB_TRX _promotion_trx = new DB_TRX())
        {
          // The configured percentage promotion id is read in the caller's SqlTrx.
          promotion_id = Promotion.Get_PromotionPctRecharge(SqlTrx);

          // Read promotion information
          aux_automatic_promotion = new AccountPromotion();
          if (!Promotion.ReadPromotionData(SqlTrx, promotion_id, aux_automatic_promotion))
          {
            Log.Message(string.Format("Error on AddPctRechargePromotion(): Promotion.ReadPromotionData -> Promotion not found. PromotionId {0}, AccountId {1}", promotion_id, AccountId));

            return false;
          }

          // This sets the promotion's cash_in to the recharge and computes the amount to grant.
          CalculatePromotionPctChargeAmounts(RedeemableAmountToAdd, ref aux_automatic_promotion, ref add_price);

          // The computed add_price becomes the promotion amount passed to AddPromotionToAccount.
          if (!AccountPromotion.AddPromotionToAccount(OperationId, AccountId, AccountLevel, RedeemableAmountToAdd, 0, true, add_price, aux_automatic_promotion, Promotions))
          {
            Log.Message(string.Format("Error on AddPctRechargePromotion(): AccountPromotion.AddPromotionToAccount -> Promotion not added. PromotionId {0}, AccountId {1}", promotion_id, AccountId));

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
    /// Calculate the promotion chargue amount
    /// </summary>
    private static void CalculatePromotionPctChargeAmounts(Currency Amount, ref AccountPromotion _aux_automatic_promotion, ref Currency AmountPrice)
    {
      // cash_in records the recharge the percentage was applied to.
      _aux_automatic_promotion.cash_in = Amount;
      // The amount is Amount × percentage / 100, rounded to cents with halves rounded away from
      // zero. For example, 150.00 at 12.5% gives 18.75, 33.33 at 10% gives 3.333 and rounds to
      // 3.33, and 0.05 at 50% gives 0.025 and rounds to 0.03.
      AmountPrice = Math.Round((Currency)((Decimal)Amount * _aux_automatic_promotion.PromoGamePctByCharge) / 100, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Return if play points draw should be executed
    /// </summary>
    private static Boolean IsPlayPointDraw(Legacy.Promotions.PROMOTION_TYPE PromotionType) {
      // Returns true only for TO_POINTS and TO_POINTS_PRIZE; every other promotion type gives
      // false.
      return (PromotionType == Legacy.Promotions.PROMOTION_TYPE.TO_POINTS ||
              PromotionType == Legacy.Promotions.PROMOTION_TYPE.TO_POINTS_PRIZE);
    } // IsPlayPointDraw
    #endregion

    /// <summary>
    /// Returns if the option local payment system is enabled.
    /// </summary>
    private static Boolean IsLps()
    {
      // All three conditions must hold. Because && short-circuits, the "LPS/Enabled" parameter is
      // read only when the first two are true.
      return (Misc.IsGamingHallModeEnabled()
              && Bralavia.CommonExtended.LocalPaymentSystem.Installed
              && GeneralParam.GetBoolean("LPS", "Enabled", false));
    }

    #endregion // " Public "

    #region  " Private "

    /// <summary>
    /// A new controller is constructed on every access; nothing is cached between calls.
    /// </summary>
    private static Bralavia.Accounts.Application.Controllers.Interfaces.ICardNumberController _cardNumberController
    {
      get
      {
        return new Bralavia.Accounts.Application.Controllers.CardNumberController(Log.GetLogger());
      }
    }

    /// <summary>
    /// Request PIN Flags exist at least one exists
    /// </summary>
    public static Boolean DoPinRequestFlagsExist(Boolean IsAnonymous)
    {
      Int32 _value_cashier = 0;
      Int32 _value_display = 0;

      // For anonymous accounts, the "RequestPin.DisabledForAnonymous" flag overrides every other
      // PIN setting.
      if (IsAnonymous && GeneralParam.GetBoolean("Account", "RequestPin.DisabledForAnonymous"))
      {
        return false;
      }

      _value_cashier = GeneralParam.GetInt32("Account", "RequestPin.Cashier");
      // The display setting contributes bit value 2 only when its PlaySession parameter equals 1.
      // For example, cashier 0 with display 1 gives 0 | 2 = 2, so the result is true.
      _value_display = (GeneralParam.GetInt32("DisplayTouch", "RequestPin.PlaySession") == 1) ? 2 : 0;

      return (_value_cashier | _value_display) > 0;
    }

    public static Boolean AllowAccountBarcode()
    {
      // This is a plain read of the account barcode identification flag, using the class's group
      // and key constants.
      return GeneralParam.GetBoolean(GP_ACCOUNTS_GROUP, GP_ACCOUNTS_BARCODE_IDENTIFICATION);
    }

    public static Boolean DoesActionRequirePlayerPinRequest(PinRequestSource requestSource, PinRequestOperationType requestedOperation, Boolean isAnonymous)
    {
      Int32 allConditions;

      allConditions = 0;

      if (isAnonymous && GeneralParam.GetBoolean("Account", "RequestPin.DisabledForAnonymous"))
      {
        return false;
      }

      // In TITO mode without Mico2, only REPRINT_TICKET can require a PIN; every other operation
      // returns false here.
      if (TITO.Utils.IsTitoMode() && !WELVOLIA.CommonA.Misc.IsMico2Mode() && requestedOperation != PinRequestOperationType.REPRINT_TICKET)
      {
        return false;
      }

      switch (requestSource)
      {
        case PinRequestSource.Cashier:
          // The cashier parameter is used as a bit mask of the operations that require a PIN.
          allConditions = GeneralParam.GetInt32("Account", "RequestPin.Cashier");
          break;

        case PinRequestSource.PlaySession:
          // A play session needs both "DisplayTouch/RequestPin" on and the PlaySession parameter
          // equal to 1 to yield mask 2; otherwise the mask is 0.
          allConditions = (GeneralParam.GetBoolean("DisplayTouch", "RequestPin") && GeneralParam.GetInt32("DisplayTouch", "RequestPin.PlaySession") == 1 ? 2 : 0);
          break;

        default:
          Log.Message("DoesActionRequirePlayerPinRequest: Unexpected Source: " + requestSource.ToString());
          // An unexpected source is logged and answered with true, so a PIN is requested rather
          // than skipped.
          return true;
      }

      // A PIN is required when every bit of the requested operation is already in the mask. For
      // example, mask 6 with operation 2 gives 6 | 2 = 6, which is true; with operation 1 it gives
      // 7, which differs from 6, so false.
      return (allConditions | (int)requestedOperation) == allConditions;
    }

    /// <summary>
    /// Block/Unblock account due to holder email not validated
    /// </summary>
    public static Boolean BlockUnblockAccountEmailValidation(Int64 AccountId, bool HolderEmailValidated)
    {
      // This overload owns its transaction and commits only when the inner call succeeds. On
      // failure, the commit is skipped and false is returned.
      using (DB_TRX _trx = new DB_TRX())
      {
        SqlTransaction _sql_trx;
        _sql_trx = _trx.SqlTransaction;

        if (Accounts.BlockUnblockAccountEmailValidation(AccountId, HolderEmailValidated, _sql_trx))
        {
          _sql_trx.Commit();

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Block/Unblock account due to holder email not validated
    /// </summary>
    public static Boolean BlockUnblockAccountEmailValidation(Int64 AccountId, bool HolderEmailValidated, SqlTransaction SqlTrx)
    {
      CardData _card;
      CashierSessionInfo _card_session_info;
      AccountBlockUnblock _account_block_unblock;

      try
      {
        // With email-validation blocking disabled, the method reports success without loading or
        // changing the account.
        if (!WELVOLIA.CommonA.Misc.IsEmailValidationBlockUsersEnabled())
        {
          return true;
        }

        _card = new CardData();
        // The full card data is loaded because AccountBlockUnblock works on a CardData.
        CardData.DB_CardGetAllData(AccountId, _card);

        // The SYS_vendor system session is used as the author of the change. When none exists, a
        // blank session with zero ids and empty names stands in so the block can still proceed.
        _card_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_vendor);
        if (_card_session_info == null)
        {
          _card_session_info = new CashierSessionInfo();
          _card_session_info.AuthorizedByUserName = "";
          _card_session_info.TerminalId = 0;
          _card_session_info.TerminalName = "";
          _card_session_info.CashierSessionId = 0;
        }

        _account_block_unblock = new AccountBlockUnblock(_card, AccountBlockUnblockSource.ON_ACCOUNT_SAVED_DUE_EMAIL_VALIDATION, Resource.String("STR_EMAIL_NOT_VALIDATED"), false);

        // An unvalidated email means block, and a validated one means unblock. _card is replaced
        // by the updated card through the out argument.
        if (!_account_block_unblock.ProceedToBlockUnblockAccount(_card_session_info, !HolderEmailValidated, SqlTrx, out _card))
        {
          Log.Error(string.Format("BlockUnblockAccountEmailValidation: Error blocking account AccountID: {0}", AccountId));

          return false;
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
    /// Sum Cash In values that represent the initial of cash in
    /// </summary>
    public static Boolean SumLastHoursCashIn(Int64 AccountId, out Currency SumCashIn, Boolean IsChipsPurchaseWithCashOut,  SqlTransaction SqlTrx)
    {
      Int32 _last_hours;
      Int32 _amounts_last_opening;
      DateTime _sql_date_limit, _sql_opening_date;
      StringBuilder _sb;
      PrizeComputationMode _prize_computation_mode;
      ResponseDto<TypeSplitsDto> _splitBusinessLogicResponse;
      TypeSplitsDto _split_dto;
      Boolean _chips_sale_mode_enabled;
      Boolean _is_mode_account_level;

      _is_mode_account_level = false;
      // SumCashIn is zeroed first, so every early true return reports 0.
      SumCashIn = 0;

      try
      {
        _prize_computation_mode = (PrizeComputationMode)GeneralParam.GetInt32("Cashier", "PrizeComputationMode");

        // In DoNotAddPromoNR mode nothing is summed, except for a chips purchase with cash-out.
        if(_prize_computation_mode == PrizeComputationMode.DoNotAddPromoNR && !IsChipsPurchaseWithCashOut)
        {
          return true;
        }

        // In AccountLevel mode the query still runs, but its result is later replaced by
        // _expected_points.
        if (_prize_computation_mode == PrizeComputationMode.AccountLevel)
        {
          _is_mode_account_level = true;
        }

        _chips_sale_mode_enabled = FeatureChips.CashierChipsSaleMode(false);

        _last_hours = GeneralParam.GetInt32("Cashier", "InitialCashIn.LastHours");
        _amounts_last_opening = GeneralParam.GetInt32("Cashier", "InitialCashIn.LimitToOpeningTime");

        // A chips purchase with cash-out uses the "GamingTables" window, falling back to the
        // cashier values. In DoNotAddPromoNR mode it uses MAX_HOURS_OPERATION_CHECK instead.
        if (IsChipsPurchaseWithCashOut && _prize_computation_mode != PrizeComputationMode.DoNotAddPromoNR)
        {
          _last_hours = GeneralParam.GetInt32("GamingTables", "InitialCashIn.LastHours", _last_hours);
          _amounts_last_opening = GeneralParam.GetInt32("GamingTables", "InitialCashIn.LimitToOpeningTime", _amounts_last_opening);
        }
        else if (IsChipsPurchaseWithCashOut)
        {
          _last_hours = MAX_HOURS_OPERATION_CHECK; //Set the number hours will be always a valid number of hours for SQL query
        }

        // A window of zero or fewer hours disables the sum, and the method returns true with 0.
        if (_last_hours <= 0)
        {
          return true;
        }

        Decimal _expected_points;
        _expected_points = 0;

        if (_is_mode_account_level)
        {
          // The expected value is computed before the window is clamped to the opening time, so it
          // depends only on _last_hours.
          _expected_points = PrizeComputationMode4_CalculateInitialCashInWithoutPartialRedeem(AccountId, _last_hours, SqlTrx);
        }

        // The window starts _last_hours before now and is moved forward to today's opening when
        // LimitToOpeningTime is nonzero and the opening is later. For example, 24 hours at 15:00
        // with an opening at 08:00 today gives a limit of 08:00 today.
        _sql_date_limit = WGDB.Now.AddHours(-_last_hours);
        if (_amounts_last_opening != 0)
        {
          _sql_opening_date = WELVOLIA.CommonA.Misc.TodayOpening();
          if (DateTime.Compare(_sql_date_limit, _sql_opening_date) < 0)
          {
            _sql_date_limit = _sql_opening_date;
          }
        }

        ISplitController _split_controller = new SplitController(Log.GetLogger());
        // Split parameters are needed for the final gross-up; failing to read them fails the whole
        // call.
        _splitBusinessLogicResponse = _split_controller.SplitBusinessLogic.ReadSplitParameters();

        if (!_splitBusinessLogicResponse.Success)
        {
          return false;
        }

        _split_dto = _splitBusinessLogicResponse.DataOut;

        _sb = new StringBuilder();

        if (IsChipsPurchaseWithCashOut && _chips_sale_mode_enabled)
        {
          // With chips sale mode on, a chips purchase sums both add and sub amounts of the
          // matching movements.
          _sb.AppendLine("SELECT   ISNULL (SUM (AM_ADD_AMOUNT + AM_SUB_AMOUNT), 0) ");
        }
        else
        {
          _sb.AppendLine("SELECT   ISNULL (SUM (AM_ADD_AMOUNT), 0) ");
        }
        _sb.AppendLine("  FROM   ACCOUNT_MOVEMENTS WITH(INDEX(IX_am_account_id_type_datetime)) ");
        _sb.AppendLine("   INNER JOIN   ACCOUNT_OPERATIONS ");
        _sb.AppendLine("   ON   AM_OPERATION_ID = AO_OPERATION_ID ");

        if (IsChipsPurchaseWithCashOut)
        {
          if (_chips_sale_mode_enabled)
          {
            _sb.AppendLine("       AND   AO_CODE IN (@pOpCodeChipsSaleWithRecharge, @pOpCodeChipsSale) ");
          }
          else
          {
            _sb.AppendLine("       AND   AO_CODE = @pOpCodeChipsSaleWithRecharge ");
          }
        }
        else
        {
          _sb.AppendLine("       AND   AO_CODE IN ( @pOpCodeCashIn, @pOpCodePromo, @pOpCodeMBCashIn, @pOpCodeMBPromo, @pOpCodeNACashIn, @pOpCodeNAPromo, @pOpCodeGiftRedeeAsCashIn ) ");
        }

        _sb.AppendLine(" WHERE   AM_ACCOUNT_ID  = @pAccountId ");
        _sb.AppendLine("   AND   AM_DATETIME   >= @pDateLimit ");
       
        if (IsChipsPurchaseWithCashOut && _chips_sale_mode_enabled)
        {
          _sb.AppendLine("   AND   AM_TYPE = @pMovementTypeChipsSaleTotal ");
        }
        else
        {
          _sb.AppendLine("   AND   AM_TYPE = @pMovementTypeCashIn ");
        }

        // Not discount operations with chips refunded
         _sb.AppendLine("   AND   AM_OPERATION_ID > (SELECT   ISNULL (MAX (AO_OPERATION_ID), 0)                       ");
        // Only movements after the latest cash-out in the window are counted; for chips this is
        // the latest chips purchase with cash-out. With none, MAX is null and ISNULL makes it 0,
        // so the whole window counts.
        _sb.AppendLine("                              FROM   ACCOUNT_OPERATIONS WITH(INDEX(IX_ao_code_date_account)) ");
        _sb.AppendLine("                             WHERE   AO_ACCOUNT_ID  = @pAccountId                            ");
        _sb.AppendLine("                               AND   AO_DATETIME   >= @pDateLimit                            ");
      
        if(IsChipsPurchaseWithCashOut)
        {
          _sb.AppendLine("                               AND   AO_CODE        = @pOpChipsPurchaseWithCashOut )       ");
        }
        else
        {
          _sb.AppendLine("                               AND   AO_CODE        = @pOpCodeCashOut )                    ");
        }

        // The command runs on the caller's connection and transaction, so it sees uncommitted
        // movements of that transaction.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDateLimit", SqlDbType.DateTime).Value = _sql_date_limit;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pMovementTypeCashIn", SqlDbType.Int).Value = (Int32)MovementType.CashIn;

          if (IsChipsPurchaseWithCashOut)
          {
            _sql_cmd.Parameters.Add("@pOpChipsPurchaseWithCashOut", SqlDbType.Int).Value = (Int32)OperationCode.CHIPS_PURCHASE_WITH_CASH_OUT;
            _sql_cmd.Parameters.Add("@pOpCodeChipsSaleWithRecharge", SqlDbType.Int).Value = (Int32)OperationCode.CHIPS_SALE_WITH_RECHARGE;

            if (_chips_sale_mode_enabled)
            {
              _sql_cmd.Parameters.Add("@pOpCodeChipsSale", SqlDbType.Int).Value = (Int32)OperationCode.CHIPS_SALE;
              _sql_cmd.Parameters.Add("@pMovementTypeChipsSaleTotal", SqlDbType.Int).Value = (Int32)MovementType.ChipsSaleTotal;
            }
          }
          else
          {
            _sql_cmd.Parameters.Add("@pOpCodeCashOut", SqlDbType.Int).Value = (Int32)OperationCode.CASH_OUT;
            _sql_cmd.Parameters.Add("@pOpCodeCashIn", SqlDbType.Int).Value = (Int32)OperationCode.CASH_IN;
            _sql_cmd.Parameters.Add("@pOpCodePromo", SqlDbType.Int).Value = (Int32)OperationCode.PROMOTION;
            _sql_cmd.Parameters.Add("@pOpCodeMBCashIn", SqlDbType.Int).Value = (Int32)OperationCode.MB_CASH_IN;
            _sql_cmd.Parameters.Add("@pOpCodeMBPromo", SqlDbType.Int).Value = (Int32)OperationCode.MB_PROMOTION;
            _sql_cmd.Parameters.Add("@pOpCodeNACashIn", SqlDbType.Int).Value = (Int32)OperationCode.NA_CASH_IN;
            _sql_cmd.Parameters.Add("@pOpCodeNAPromo", SqlDbType.Int).Value = (Int32)OperationCode.NA_PROMOTION;
            _sql_cmd.Parameters.Add("@pOpCodeGiftRedeeAsCashIn", SqlDbType.Int).Value = (Int32)OperationCode.GIFT_REDEEM_AS_CASHIN;
          }

          // Because of ISNULL the scalar is 0, not null, when no rows match, so the Decimal cast
          // does not meet a null.
          SumCashIn = (Decimal)_sql_cmd.ExecuteScalar();

          if (_is_mode_account_level)
          {
            // AccountLevel mode replaces the summed movements with the computed expected value.
            SumCashIn = _expected_points;
          }

          // A negative total is clamped to 0.
          if (SumCashIn < 0)
          {
            SumCashIn = 0;
          }

        }

        // No split or redeem chips operation has been made, Money Collection is not payed with coupons
        if (!_split_dto.PrizeCoupon && !IsChipsPurchaseWithCashOut && CashDeskDrawBusinessLogic.GetPrizeMode(0) != PrizeMode.WITHOUT_HANDPAY)
        {
          // The sum is grossed up by company A's cash-in percentage. For example, 60.00 at 60
          // becomes 100.00, and 50.00 at 30 becomes 166.666… and rounds to 166.67. This runs only
          // without prize coupons, outside chips purchases and when the prize mode is not
          // WITHOUT_HANDPAY.
          SumCashIn = Math.Round((Currency)(SumCashIn * (Currency)(100.00M))
                      / _split_dto.CompanyA.CashinPct, 2, MidpointRounding.AwayFromZero);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception, including a failed scalar cast, is logged and reported as false.
        Log.Exception(_ex);
      }

      return false;

    } // SumLastHoursCashIn

    #endregion // " Private "

    #region " Public Maximum Return Amount6.5"
    /// <summary>
    /// Gets Maximum Return Amount
    /// </summary>
    public static Boolean GetMaxDevolution(Int64 AccountId, Currency InitialCashIn, out Currency MaxDevolution, SqlTransaction Trx)
    {
      // This delegates to the five-argument overload with false for its flag, keeping the
      // transaction the caller passed in.
      return GetMaxDevolution(AccountId, InitialCashIn, false, out MaxDevolution, Trx);
    }
    #endregion" Pubic Maximum Return Amount"6.5

  }
  #endregion // Account
}
