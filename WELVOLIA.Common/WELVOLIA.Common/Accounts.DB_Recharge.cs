// Accounts.DB_Recharge: the recharge of an account, its account and cashier movements, promotions,
// cash desk draw and vouchers; the callers hand it the promotion tokens.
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
    //----------------------------------------------------------------------
    // PURPOSE: Recharge an account (new or existing)
    //
    //     - PARAMS:
    //          - INPUT:
    //                  - Int64      OperationId
    //                  - RechargeInputParameters InputParameters
    //                  - Currency   RedeemableAmountToAdd
    //                  - DataTable  Promotions
    //                  - AccountMovementsTable AccountMovements
    //                  - CashierMovementsTable CashierMovements
    //                  - MultiPromos.AccountBalance LastBalance
    //                  - OperationCode OpCode
    //                  - SqlTrx
    //                  - CurrencyExchangeResult ExchangeResult
    //                  - String     PromotionalTitoTicket
    //                  - AccountPromotion AccountPromotion
    //                  - JunketsBusinessLogic JunketInfo
    //                  - RechargeTerminalType TerminalType
    //                  - Int32      NumTokens
    //
    //          - OUTPUT:
    //                  - RechargeOutputParameters OutputParameters
    //
    // RETURNS:
    //      - true:  Successful
    //      - false: An error has occurred -> Transaction not completed
    //----------------------------------------------------------------------

    public static Boolean DB_Recharge (Int64 OperationId, RechargeInputParameters InputParameters, Currency RedeemableAmountToAdd
                                      , DataTable Promotions, AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements, MultiPromos.AccountBalance LastBalance, OperationCode OpCode
                                      , SqlTransaction SqlTrx, CurrencyExchangeResult ExchangeResult, String PromotionalTitoTicket, AccountPromotion AccountPromotion, Junkets.JunketsBusinessLogic JunketInfo, out RechargeOutputParameters OutputParameters
                                      , WELVOLIA.CommonA.Misc.RechargeTerminalType TerminalType
                                      , Int32 NumTokens
                                      )
    {
      // _amount_to_add, _total_to_pay, _redeemable_to_add and _devolution all start equal to
      // RedeemableAmountToAdd and then drift apart. The total to pay gains the card price. The
      // redeemable amount keeps only split A, less taxes, whenever split B is positive. The
      // devolution is what gets added to AC_INITIAL_CASH_IN.
      Currency _amount_to_add;
      Currency _total_to_pay;
      Currency _redeemable_to_add;
      Currency _devolution;
      Currency _prize;
      Currency _initial_total_balance;

      // The split movement kinds are chosen later from the session user type. Only cashier, system
      // and redemption users set the SPLIT_CONCEPT kind. The concept kind starts as NOT_ASSIGNED,
      // so other user types write no concept movement.
      CASHIER_MOVEMENT _adjustment1_cashier_movement;
      CASHIER_MOVEMENT _adjustment2_cashier_movement;
      CASHIER_MOVEMENT _adjustment_concept_cashier_movement;
      // Split A and split B of the recharge amount. Each one shrinks by the taxes computed from
      // it. Both feed the cashier movements, the recharge promotions, the draws and the cash-in
      // voucher.
      Currency _out_adjustment1;
      Currency _out_adjustment2;
      Currency _concept_tax_amount;
      Currency _card_price_tax_base;
      Currency _card_price_tax;
      Currency _out_adjustment2_tax_base;
      Currency _out_adjustment2_tax;
      Decimal _out_adjustment1_tax_provisions;
      Currency _cashin_coupon;
      Currency _cashin_in_tax;
      Currency _cashin_in_tax_split1;
      Currency _cashin_in_tax_split2;
      Currency _cashin_in_tax_custody;
      Currency _cashin_in_tax_provisions;
      Currency _cash_in_split1;
      // _balance_excluded_funds is the balance read before any change and serves as the initial
      // balance throughout. _balance is written first by the credit and then by the final read.
      // _balance_to_subtract holds what the open play session returns, and its redeemable part is
      // used when recomputing the initial cash in.
      MultiPromos.AccountBalance _account_balance;
      MultiPromos.AccountBalance _balance;
      MultiPromos.AccountBalance _operation_balance;
      MultiPromos.AccountBalance _balance_to_subtract;
      MultiPromos.AccountBalance _balance_excluded_funds;
      Boolean _card_deposit_presented;
      Currency _card_price;
      CASHIER_MOVEMENT _card_replacement_or_deposit_in;
      MovementType _deposit_in_type;
      CashierSessionInfo _session_info;
      Boolean _card2GO;

      Decimal _NR2;
      Decimal _RE;
      Decimal _initial_points;
      Decimal _final_points;
      Int64 _play_session_id;
      Int64 _cash_desk_draw_id;
      Boolean _promo_without_cashin;
      Boolean _has_play_points_promotions;
      Boolean _terminal_draw_added;

      StringBuilder _sb;
      TYPE_SPLITS _splits;
      String _national_currency;

      // These flags and ids are set before the try block so that the promotion, draw and voucher
      // steps can test them whichever branches ran.
      _cash_desk_draw_id = 0;
      _promo_without_cashin = false;
      _terminal_draw_added = false;
      _adjustment_concept_cashier_movement = CASHIER_MOVEMENT.NOT_ASSIGNED;
      _out_adjustment1_tax_provisions = 0;
      _has_play_points_promotions = false;

      // Without an exchange result the recharge counts as plain currency. This type decides
      // whether the anti money laundering checks run and whether a hidden "not done with cash"
      // account movement is added.
      CurrencyExchangeType _in_type;
      if (ExchangeResult != null)
      {
        _in_type = ExchangeResult.InType;
      }
      else
      {
        _in_type = CurrencyExchangeType.CURRENCY;
      }

      // The output object is created first so that every early return can carry an ErrorCode. The
      // cash desk draw call further down may replace this object through its out parameter.
      OutputParameters = new RechargeOutputParameters ( OperationId );

      _prize = 0;

      _card_deposit_presented = false;

      _session_info = CashierMovements.CashierSessionInfo;

      // The cut-off is the session's gaming day plus one day. Once WGDB.Now reaches it, recharges
      // fail with ERROR_RECHARGE_OUT_GAMING_DAY, unless gaming day is disabled or the session user
      // is SYS_ACCEPTOR.
      DateTime _gaming_day_next;
      _gaming_day_next = (CashierMovements.CashierSessionInfo.GamingDay).AddDays(1);

      try
      {
        CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(2);

        if (WELVOLIA.CommonA.Misc.IsGamingDayEnabled ())
        {
          if (WGDB.Now >= _gaming_day_next && _session_info.UserType != GU_USER_TYPE.SYS_ACCEPTOR)
          {
            OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_RECHARGE_OUT_GAMING_DAY;
            return false;
          }
        }

        // Get current balance
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance (InputParameters.AccountId, MultiPromos.AccountBalance.Zero, out _balance_excluded_funds, out _initial_points, out _play_session_id, SqlTrx))
        {
          return false;
        }

        // The session user type decides through GetMobileBankUserType whether this is a mobile
        // bank operation. Such operations are refused while the cage is disabled.
        Boolean _is_mobile_bank_operation;

        Cashier.GetMobileBankUserType (_session_info.UserType, out _is_mobile_bank_operation);
        if (_is_mobile_bank_operation && !Misc_Database.IsCageEnabled ())
        {
          OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_NOTE_ACCEPTOR_WITH_CAGE_DISABLED;
          return false;
        }

        if ((_session_info.UserType == GU_USER_TYPE.USER) && (_session_info.IsMobileBank))
        {
          // MB: Control maximum allowed cash in.
          Currency _mb_max_cashin_by_cash_operation;
          // A limit of zero or less disables the check. For example, with MaxAllowedCashIn at 500
          // a recharge of 600 fails with ERROR_RECHARGE_LIMIT_EXCEEDED. A recharge of exactly 500
          // passes, because the test is strictly greater.
          _mb_max_cashin_by_cash_operation = GeneralParam.GetCurrency ("Cashier", "MaxAllowedCashIn");
          if (_mb_max_cashin_by_cash_operation > 0 && RedeemableAmountToAdd > _mb_max_cashin_by_cash_operation)
          {
            OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_RECHARGE_LIMIT_EXCEEDED;
            return false;
          }

          // The daily check adds this amount to the account's cash-ins so far today, read by
          // SumTodayCashIn inside the same transaction. For example, 800 already today plus 300
          // against a limit of 1000 gives 1100 and fails.
          _mb_max_cashin_by_cash_operation = GeneralParam.GetCurrency("Cashier", "MaxAllowedDailyCashIn");
          if (_mb_max_cashin_by_cash_operation > 0 && SumTodayCashIn(InputParameters.AccountId, SqlTrx) + RedeemableAmountToAdd > _mb_max_cashin_by_cash_operation)
          {
            OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_DAILY_RECHARGE_LIMIT_EXCEEDED;
            return false;  
          }
        }

        if (InputParameters.AccountLevel == 0)
        {
          // Level 0 accounts go through AccountRechargeAllowed. If the check itself fails, the
          // recharge aborts without an error code. If the cash-in is refused, the returned code
          // aborts the recharge, except for prize payout and prize payout with recharge
          // operations, which continue.
          bool _cash_in_is_allowed;
          RECHARGE_ERROR_CODE _error_code;
          String _text_to_log;
          if (!AccountRechargeAllowed(InputParameters.AccountId, InputParameters.ExternalTrackData, InputParameters.AccountLevel,
                                     RedeemableAmountToAdd, SqlTrx, out _cash_in_is_allowed, out _error_code ))
          {
            return false;
          }

          if (!_cash_in_is_allowed)
          {
            // Not Apply Anonymous Level Restrictions on Prize Payout or PrizePayout And Recharge
            if (OpCode != OperationCode.PRIZE_PAYOUT && OpCode != OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
            {
              // The switch only picks the reason appended to the log line. Any other refusal code
              // logs an empty reason but is still returned to the caller.
              switch (_error_code)
              {
                case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED:
                case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_GLOBAL_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED:
                  _text_to_log = "Exceeded maximum recharge.";
                  break;

                case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_COUNT_EXCEEDED:
                case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_DAILY_MAX_ALLOWED_CASH_IN_AMOUNT_EXCEEDED:
                  _text_to_log = "Exceeded maximum daily recharge.";
                  break;

                case RECHARGE_ERROR_CODE.ERROR_ACCOUNT_MIN_ALLOWED_CASH_IN_AMOUNT_FALL_SHORT:
                  _text_to_log = "Minimun amount recharge not reached.";
                  break;

                default:
                  _text_to_log = "";
                  break;
              }

              Log.Error (String.Format ("DB_Recharge: Account {0}. Recharge Warning: Anonymous account can do more recharges. {1}", InputParameters.AccountId, _text_to_log));
              OutputParameters.ErrorCode = _error_code;

              return false;
            }
          }
        }

        // Antimoney laundering
        if (_in_type == CurrencyExchangeType.CURRENCY)
        {
          // Only recharges whose input type is CURRENCY are screened here, and the screening is
          // done on RedeemableAmountToAdd. The filter returns the level reached, whether the
          // operation must be reported and whether the account holder is identified. A failed
          // check aborts without an error code.
          ENUM_ANTI_MONEY_LAUNDERING_LEVEL _aml_level;
          Boolean _account_identified;
          Boolean _report;

          if (!CheckAntiMoneyLaunderingFilters(InputParameters.AccountId, 
                                               ENUM_CREDITS_DIRECTION.Recharge,
                                               RedeemableAmountToAdd, 
                                               SqlTrx, 
                                               out _aml_level,
                                               out _report,
                                               out _account_identified))
          {
            return false;
          }

          switch (_aml_level)
          {
            case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None:
              break;

            // The warning levels only block mobile bank sessions of user type USER, and only while
            // the matching DontAllowMB parameter is on. The identification warning also requires
            // an unidentified account that must be reported. All other sessions continue past
            // either warning.
            case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.IdentificationWarning:
              if (!_account_identified
                  && _report)
              {
                // Anonymous user
                if (_session_info.UserType == GU_USER_TYPE.USER
                    && _session_info.IsMobileBank
                    && GeneralParam.GetBoolean("AntiMoneyLaundering", "Recharge.Identification.DontAllowMB"))
                {
                  Log.Error(String.Format("DB_Recharge: Account {0}. Identification Warning: Don't allow MB recharge.", InputParameters.AccountId));
                  OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_AML_RECHARGE_NOT_AUTHORIZED;
                  return false;
                }
              }
              break;

            case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.ReportWarning:
              if (_report)
              {
                if (_session_info.UserType == GU_USER_TYPE.USER
                    && _session_info.IsMobileBank
                    && GeneralParam.GetBoolean("AntiMoneyLaundering", "Recharge.Report.DontAllowMB"))
                {
                  Log.Error(String.Format("DB_Recharge: Account {0}. Report Warning: Don't allow MB recharge.", InputParameters.AccountId));
                  OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_AML_RECHARGE_NOT_AUTHORIZED;
                  return false;
                }
              }
              break;

            // At the identification or report level the recharge is refused for an unidentified
            // account. It is also refused for an identified account that must be reported while
            // ExternalControl.Enabled is set. Both cases end with
            // ERROR_AML_RECHARGE_NOT_AUTHORIZED.
            case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.Identification:
            case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.Report:
              String _level_description;
              _level_description = _aml_level == ENUM_ANTI_MONEY_LAUNDERING_LEVEL.Identification ? "Identification" : "Report";

              if (!_account_identified ||
                  (_report && GeneralParam.GetBoolean("AntiMoneyLaundering", "ExternalControl.Enabled")))
              {
                Log.Error(String.Format("DB_Recharge: Account {0}. {1}: Must identify in CashDesk.", InputParameters.AccountId, _level_description));
                OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_AML_RECHARGE_NOT_AUTHORIZED;
                return false;
              }
              break;

            // At the maximum allowed level, mobile bank recharges are refused whatever the
            // identification state. Other recharges pass only for an identified account, and the
            // log line names which of the two cases applied.
            case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.MaxAllowed:
              _level_description = "Maximum allowed";
              if ( _session_info.IsMobileBank || !_account_identified)
              {
                Log.Error(_session_info.IsMobileBank
                            ? String.Format("DB_Recharge: Account {0}. {1}: MB recharge not authorized.", InputParameters.AccountId, _level_description)
                            : String.Format("DB_Recharge: Account {0}. {1}: Must identify in CashDesk.", InputParameters.AccountId, _level_description));
                OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_AML_RECHARGE_NOT_AUTHORIZED;
                return false;
              }
              break;

            // An unexpected level aborts with a log line. ErrorCode keeps whatever value the
            // output object was built with.
            default:
                Log.Error(String.Format("DB_Recharge: Account {0}. Anti MoneyLaundering level unknown: {1}.", InputParameters.AccountId, _aml_level));
              return false;
          }
        }

        // The balance read at the start, before any funds change, is the "before" value for every
        // account movement of this recharge.
        _initial_total_balance = _balance_excluded_funds.TotalBalance;

        _balance_to_subtract = MultiPromos.AccountBalance.Zero;

        // With an open play session, Trx_UpdatePlayedAndWon settles it and returns the balance
        // still in the session. With no session, Trx_PromoMarkAsExhausted runs for the account
        // instead and _balance_to_subtract stays zero.
        if (_play_session_id != 0)
        {
          if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdatePlayedAndWon(_play_session_id, out _balance_to_subtract, SqlTrx))
          {
            return false;
          }
        }
        else
        {
          if (!WELVOLIA.CommonA.MultiPromos.Trx_PromoMarkAsExhausted(InputParameters.AccountId, SqlTrx))
          {
            return false;
          }
        }

        // Re-compute only in redeemable recharges
        if (RedeemableAmountToAdd > 0 )
        {
          if (!WELVOLIA.CommonA.MultiPromos.Trx_PromoRecomputeWithholdOnRecharge (InputParameters.AccountId, SqlTrx))
          {
            return false;
          }
        }

        // When RedeemableAmountToAdd is not positive, the block below is skipped. The amounts then
        // stay equal to it, and every split, tax and coupon stays zero.
        _card_price = 0;

        _total_to_pay = RedeemableAmountToAdd;
        _amount_to_add = _total_to_pay;
        _redeemable_to_add = _amount_to_add;
        _devolution = _amount_to_add;

        _card_price_tax_base = 0;
        _card_price_tax = 0;
        _out_adjustment2_tax_base = 0;
        _out_adjustment2_tax = 0;

        _out_adjustment1 = 0;
        _out_adjustment2 = 0;
        _concept_tax_amount = 0;

        _cashin_coupon = 0;
        _RE = 0;

        _cashin_in_tax = 0;
        _cashin_in_tax_split1 = 0;
        _cashin_in_tax_split2 = 0;
        _cashin_in_tax_provisions = 0;
        _cashin_in_tax_custody = 0;

        // The national currency code decides whether a CURRENCY exchange counts as foreign, which
        // selects the currency exchange swap movement further down.
        _national_currency = CurrencyExchange.GetNationalCurrency();

        // When IsCardPlayerToCompanyB is true, each card deposit or swap movement kind chosen
        // below uses its _CARD_B variant.
        _card2GO = WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB();

        // The split percentages, the prize coupon flag and the voucher titles all come from these
        // parameters. If they cannot be read, the recharge aborts before any amount is divided.
        if (!Split.ReadSplitParameters(out _splits))
        {
          return false;
        }

        if ( InputParameters.IsChipsOperation )
        {
          // Chips operations replace the cash-in voucher title with the chips sale title before
          // the vouchers are built.
          _splits.company_a.cash_in_voucher_title = Resource.String( "STR_VOUCHER_CHIPS_SALE_TITLE" );
        }

        // One builder is reused for every SQL statement below, and each use resets Length to zero
        // first.
        _sb = new StringBuilder();

        if (RedeemableAmountToAdd > 0)
        {
          //
          // Calculate amounts for each split depending operation type
          //
          if (OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE)
          {
            // Split A is the configured percentage of the amount, rounded to cents away from zero,
            // and split B takes the rest, so the two add up to the amount. For example, 10.01 at
            // 50 gives 5.005, which rounds to 5.01, leaving 5.00 for split B. Chips sales with
            // recharge use chips_sale_pct instead of cashin_pct.
            _out_adjustment1 = (Decimal)System.Math.Round((Decimal)(_amount_to_add * _splits.company_a.chips_sale_pct) / 100, 2, MidpointRounding.AwayFromZero);
            _out_adjustment2 = (_amount_to_add - _out_adjustment1);
          }
          else
          {
            _out_adjustment1 = (Decimal)System.Math.Round((Decimal)(_amount_to_add * _splits.company_a.cashin_pct) / 100, 2, MidpointRounding.AwayFromZero);
            _out_adjustment2 = (_amount_to_add - _out_adjustment1);
          }

          if (WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OpCode, CASHIER_MOVEMENT.NOT_ASSIGNED))
          {
            // The split concept moves an amount from split A to split B without changing their
            // sum. For example, splits of 60 and 40 with a concept of 5 become 55 and 45.
            _concept_tax_amount = WELVOLIA.CommonA.Misc.CalculateSplitConcept(_out_adjustment1, OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE);

            _out_adjustment1 -= _concept_tax_amount;
            _out_adjustment2 += _concept_tax_amount;
          }

          // When split B is positive, only split A is credited as redeemable. The devolution keeps
          // both splits unless prize coupon mode is on. For example, with 60/40 the redeemable
          // amount is 60, and the devolution is 100 without prize coupon or 60 with it.
          _redeemable_to_add = _out_adjustment1 + _out_adjustment2;
          _devolution = _out_adjustment1 + _out_adjustment2;

          if (_out_adjustment2 > 0)
          {
            _redeemable_to_add = _out_adjustment1;

            if (_splits.prize_coupon)
            {
              _devolution = _out_adjustment1;
            }
          }

          if (!InputParameters.IsChipsOperation)
          {
            // Cash-in tax on split A lowers split A, the redeemable amount and the devolution
            // together. Split B is taxed only with AlsoApplyToSplitB. That tax reduces the
            // devolution only outside prize coupon mode, matching how split B entered the
            // devolution. Chips operations use the GamingTables parameters and calculator instead.
            if (GeneralParam.GetBoolean("Cashier", "CashInTax.Enabled"))
            {
              _cashin_in_tax_split1 = CalculateCashInTax(_out_adjustment1);
              _out_adjustment1 -= _cashin_in_tax_split1; // deduce tax from prize
              _redeemable_to_add -= _cashin_in_tax_split1; // deduce tax from prize
              _devolution -= _cashin_in_tax_split1; // deduce tax from prize

              if (_out_adjustment2 > 0
                  && GeneralParam.GetBoolean("Cashier", "CashInTax.AlsoApplyToSplitB"))
              {
                _cashin_in_tax_split2 = CalculateCashInTax(_out_adjustment2);
                _out_adjustment2 -= _cashin_in_tax_split2; // deduce tax from prize
                if (!_splits.prize_coupon)
                {
                  _devolution -= _cashin_in_tax_split2; // deduce tax from prize
                }
              }
            }
            _cashin_in_tax = _cashin_in_tax_split1 + _cashin_in_tax_split2;
          }
          else
          {
            if (GeneralParam.GetBoolean("GamingTables", "CashInTax.Enabled"))
            {
              _cashin_in_tax_split1 = CalculateCashInTaxGamingTables(_out_adjustment1);
              _out_adjustment1 -= _cashin_in_tax_split1; // deduce tax from prize
              _redeemable_to_add -= _cashin_in_tax_split1; // deduce tax from prize
              _devolution -= _cashin_in_tax_split1; // deduce tax from prize

              if (_out_adjustment2 > 0
                  && GeneralParam.GetBoolean("GamingTables", "CashInTax.AlsoApplyToSplitB"))
              {
                _cashin_in_tax_split2 = CalculateCashInTaxGamingTables(_out_adjustment2);
                _out_adjustment2 -= _cashin_in_tax_split2; // deduce tax from prize
                if (!_splits.prize_coupon)
                {
                  _devolution -= _cashin_in_tax_split2; // deduce tax from prize
                }
              }
            }
            _cashin_in_tax = _cashin_in_tax_split1 + _cashin_in_tax_split2;
          }

          //
          // Calculate and apply Tax Custody
          //
          TaxCustody _tax_custody = new TaxCustody (OpCode == OperationCode.CHIPS_SALE_WITH_RECHARGE);

          // Tax custody is computed from split A after the cash-in tax. It is deducted from split
          // A, the redeemable amount and the devolution. The same value goes into the account
          // credit as the fourth balance component and produces its own movements and voucher.
          _cashin_in_tax_custody = _tax_custody.ComputeForSplitA ((Decimal)_out_adjustment1);
          _out_adjustment1 -= _cashin_in_tax_custody;
          _redeemable_to_add -= _cashin_in_tax_custody;
          _devolution -= _cashin_in_tax_custody;

          if (!InputParameters.IsChipsOperation)
          {
            // The NR2 value for this account and amount becomes the cover coupon, returned in
            // CoverCouponAmount. Chips operations leave it at zero. A failed lookup aborts after
            // logging.
            if (!Cashier.GetNR2 (InputParameters.AccountId, RedeemableAmountToAdd, out _NR2, out _RE))
            {
              Log.Error ("DB_Recharge: GetNR2 failed. AccountId: " + InputParameters.AccountId.ToString () + "AmountToAdd: " + RedeemableAmountToAdd.ToString ());

              return false;
            }
            _cashin_coupon = _NR2;
          }

          Int32 _prize_computation_mode;
          // A missing or non-numeric PrizeComputationMode counts as 0. Every mode other than the
          // two keep-counting ones recomputes the initial cash in, and chips operations skip the
          // recomputation.
          if (!Int32.TryParse (WELVOLIA.CommonA.Misc.ReadGeneralParams ("Cashier", "PrizeComputationMode"), out _prize_computation_mode))
          {
            _prize_computation_mode = 0;
          }

          switch ((PrizeComputationMode)_prize_computation_mode)
          {
            case PrizeComputationMode.KeepCountingInitialCashIn:
              break;

            case PrizeComputationMode.KeepCountingForever:
              break;

            default:
              //
              // Recompute initial cash in
              //
              if (!InputParameters.IsChipsOperation)
              {
                // AC_INITIAL_CASH_IN drops to the RE balance plus the redeemable still in the play
                // session whenever that sum is below the initial cash in times the ratio. For
                // example, with an initial 200 and a ratio of 0.6 the threshold is 120, and RE 50
                // plus 30 in session gives 80, so it becomes 80. The ratio is 1.0 in prize coupon
                // mode, and exactly one row must change.
                _sb.Length = 0;
                _sb.AppendLine("UPDATE   ACCOUNTS ");
                _sb.AppendLine("   SET   AC_INITIAL_CASH_IN = CASE WHEN AC_RE_BALANCE + @pInSessionReBalance < AC_INITIAL_CASH_IN * @pRatio ");
                _sb.AppendLine("                                   THEN AC_RE_BALANCE + @pInSessionReBalance ");
                _sb.AppendLine("                                   ELSE AC_INITIAL_CASH_IN END ");
                _sb.AppendLine(" WHERE   AC_ACCOUNT_ID      = @pAccountId");

                using (SqlCommand _sql_cmd = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx))
                {
                  _sql_cmd.Parameters.Add ("@pAccountId", SqlDbType.BigInt).Value = InputParameters.AccountId;
                  _sql_cmd.Parameters.Add ("@pInSessionReBalance", SqlDbType.Money).Value = _balance_to_subtract.Redeemable;
                  _sql_cmd.Parameters.Add ("@pRatio", SqlDbType.Decimal).Value = (_splits.prize_coupon ? 1.0m : _splits.company_a.cashin_pct * 0.01m);
                  if (_sql_cmd.ExecuteNonQuery () != 1)
                  {
                    Log.Error ("DB_Recharge: Recompute InitialCashIn failed. AccountId: " + InputParameters.AccountId.ToString ());

                    return false;
                  }
                }
              }
              break;
          }

          // The devolution is added to the initial cash in for every non-chips recharge. Chips
          // operations add it only when CashierChipsSaleMode(false) returns true. For example, a
          // 100 recharge with 60/40 splits and no prize coupon or taxes adds 100, and exactly one
          // row must change.
          if (!InputParameters.IsChipsOperation || FeatureChips.CashierChipsSaleMode(false))
          {
            _sb.Length = 0;
            _sb.AppendLine ("UPDATE   ACCOUNTS ");
            _sb.AppendLine ("   SET   AC_INITIAL_CASH_IN = AC_INITIAL_CASH_IN + @pDevolution ");
            _sb.AppendLine (" WHERE   AC_ACCOUNT_ID      = @pAccountId");

            using (SqlCommand _sql_cmd = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx))
            {
              _sql_cmd.Parameters.Add ("@pDevolution", SqlDbType.Money).Value = _devolution.SqlMoney;
              _sql_cmd.Parameters.Add ("@pAccountId", SqlDbType.BigInt).Value = InputParameters.AccountId;
              if (_sql_cmd.ExecuteNonQuery () != 1)
              {
                Log.Error ("DB_Recharge. Update Initial CashIn. AccountId: " + InputParameters.AccountId.ToString ());

                return false;
              }
            }
          }
        }

        // The deposit kind starts as a plain card deposit. Foreign currency, checks and bank cards
        // replace it with a swap kind, and credit and debit cards are told apart from generic
        // cards. Each kind is paired with a matching account movement type.
        _card_replacement_or_deposit_in = _card2GO ? CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_B : CASHIER_MOVEMENT.CARD_DEPOSIT_IN;
        _deposit_in_type = MovementType.DepositIn;

        if (ExchangeResult != null)
        {
          switch (ExchangeResult.InType)
          {
            case CurrencyExchangeType.CURRENCY:
              if (ExchangeResult.InCurrencyCode != _national_currency)
              {
                _card_replacement_or_deposit_in = _card2GO ? CASHIER_MOVEMENT.SWAP_CURRENCY_EXCHANGE_CARD_B : CASHIER_MOVEMENT.SWAP_CURRENCY_EXCHANGE;
                _deposit_in_type = MovementType.CardDepositInCurrencyExchange;
              }
              break;
            case CurrencyExchangeType.CHECK:
              _card_replacement_or_deposit_in = _card2GO ? CASHIER_MOVEMENT.SWAP_CARD_CHECK_CARD_B : CASHIER_MOVEMENT.SWAP_CARD_CHECK;
              _deposit_in_type = MovementType.CardDepositInCheck;
              break;
            case CurrencyExchangeType.CARD:
              _card_replacement_or_deposit_in = _card2GO ? CASHIER_MOVEMENT.SWAP_CARD_GENERIC_CARD_B : CASHIER_MOVEMENT.SWAP_CARD_GENERIC;
              _deposit_in_type = MovementType.CardDepositInCardGeneric;

              if (ExchangeResult.SubType == CurrencyExchangeSubType.CREDIT_CARD)
              {
                _card_replacement_or_deposit_in = _card2GO ? CASHIER_MOVEMENT.SWAP_CARD_CREDIT_CARD_B : CASHIER_MOVEMENT.SWAP_CARD_CREDIT_CARD;
                _deposit_in_type = MovementType.CardDepositInCardCredit;
              }
              else if (ExchangeResult.SubType == CurrencyExchangeSubType.DEBIT_CARD)
              {
                _card_replacement_or_deposit_in = _card2GO ? CASHIER_MOVEMENT.SWAP_CARD_DEBIT_CARD_B : CASHIER_MOVEMENT.SWAP_CARD_DEBIT_CARD;
                _deposit_in_type = MovementType.CardDepositInCardDebit;
              }
              break;
          }
        }

          // Card deposit and sales limit (cashier only)
          if (_session_info.UserType == GU_USER_TYPE.USER && !_session_info.IsMobileBank)
          {
            // An unpaid card is charged here unless this is a chip sale register. The card price
            // is added to the total to pay, so 100 plus a card price of 2 gives 102.
            if (!InputParameters.CardPaid && !InputParameters.ChipSaleRegister )
            {
              _card_price = InputParameters.CardPrice;
              _total_to_pay = _amount_to_add + _card_price;

              _sb.Length = 0;
              _sb.AppendLine("UPDATE   ACCOUNTS ");
              _sb.AppendLine("   SET   AC_DEPOSIT    = @pDeposit ");
              _sb.AppendLine("       , AC_CARD_PAID  = 1 ");
              _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId ");
              // Because of the AC_CARD_PAID = 0 condition, an account already marked as paid
              // matches no row. The update count is then not 1 and the recharge fails.
              _sb.AppendLine("   AND   AC_CARD_PAID  = 0 ");

              using (SqlCommand _sql_cmd = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx))
              {
                _sql_cmd.Parameters.Add ("@pDeposit", SqlDbType.Money).Value = _card_price.SqlMoney;
                _sql_cmd.Parameters.Add ("@pAccountId", SqlDbType.BigInt).Value = InputParameters.AccountId;
                if (_sql_cmd.ExecuteNonQuery () != 1)
                {
                  Log.Error ("DB_Recharge. Card Deposit not updated. AccountId: " + InputParameters.AccountId.ToString ());

                  return false;
                }
              }

              _card_deposit_presented = true;

              // For a plain card deposit or replacement, the card tax is set to -1 and no tax base
              // is computed. The swap kinds split the card price into tax base and tax. The
              // account movement records the card price with the balance unchanged before and
              // after.
              if (_total_to_pay > 0)
              {
                switch (_card_replacement_or_deposit_in)
                {
                  case CASHIER_MOVEMENT.CARD_DEPOSIT_IN:
                  case CASHIER_MOVEMENT.CARD_REPLACEMENT:
                    _card_price_tax = -1;
                    break;

                  default:
                    CalculateSplit2Tax(_card_price, out _card_price_tax_base, out _card_price_tax);
                    break;
                }

                AccountMovements.Add (OperationId, InputParameters.AccountId, _deposit_in_type,
                                      _initial_total_balance,
                                      0, _card_price, _initial_total_balance);
              } // if _total_to_pay

              // When a card or check exchange also paid for the card, its bank transaction is
              // tagged as card creation before DB_InsertBankTransaction saves it further down.
              if (_card_deposit_presented && ExchangeResult != null)
              {
                if (ExchangeResult.InType == CurrencyExchangeType.CARD || ExchangeResult.InType == CurrencyExchangeType.CHECK)
                {
                  ExchangeResult.BankTransactionData.TransactionType = TransactionType.RECHARGE_CARD_CREATION;
                }
              }
            } // End if ( InputParameters.CardPaid )

            // The whole amount paid, card included, counts against the cashier's sales limit.
            // Reaching the limit aborts with SalesLimitReached set. A failure to add to the
            // session total is reported as a recharge with the cash session closed.
            if (_total_to_pay > 0)
            {
              if (!Cashier.UpdateSalesLimit (_session_info.UserId, _session_info.CashierSessionId, _total_to_pay, SqlTrx, out OutputParameters.SalesLimitReached, out OutputParameters.RemainingSalesLimit))
              {
                return false;
              }

              if (OutputParameters.SalesLimitReached)
              {
                return false;
              }

              if (!Cashier.UpdateSessionTotalSold (_session_info, _session_info.CashierSessionId, _session_info.UserId, SalesLimitType.Cash_IN, _total_to_pay, SqlTrx))
              {
                OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_RECHARGE_WITH_CASH_CLOSED;

                return false;
              }
            }

          } // if _session_info.UserType

        //
        // Update account balance
        // 

        if (!InputParameters.OnlyPromotion && _redeemable_to_add > 0 )
        {
          // The account is credited with the redeemable amount, plus the tax custody in its own
          // component. Promotion-only operations and zero amounts skip both the credit and all the
          // account movements in this block.
          _account_balance = new MultiPromos.AccountBalance(_redeemable_to_add, 0, 0, _cashin_in_tax_custody);

          if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance (InputParameters.AccountId, _account_balance, out _balance, SqlTrx))
          {
            return false;
          }

          // C2GO_CASH_IN_INTERNAL and C2GO_CASH_IN_EXTERNAL operations get a dedicated movement on
          // top of the regular cash-in movement. Both show the initial balance plus the credited
          // amount.
          switch (OpCode)
          {
            case OperationCode.C2GO_CASH_IN_INTERNAL:
              AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.C2GOCashInInternal,
                                   _initial_total_balance, 0,
                                   _redeemable_to_add, _initial_total_balance + _redeemable_to_add);
              break;
            case OperationCode.C2GO_CASH_IN_EXTERNAL:
              AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.C2GOCashInExternal,
                                   _initial_total_balance, 0,
                                   _redeemable_to_add, _initial_total_balance + _redeemable_to_add);
              break;
          }

          //Cash In Movement
          MovementType _CashInMov = MovementType.CashIn;

          // For Integrated Chips Sales, a movement is not created.
          if (OpCode != OperationCode.CHIPS_SWAP)
          {
            AccountMovements.Add(OperationId, InputParameters.AccountId, _CashInMov,
                                 _initial_total_balance, 0,
                                 _redeemable_to_add, _initial_total_balance + _redeemable_to_add);
          }

          // Recharge not done with cash: hidden movement
          if (_in_type != CurrencyExchangeType.CURRENCY)
          {
            // The hidden movement is added for any input type other than CURRENCY. It starts from
            // the already credited balance and comes after the cash-in movement.
            AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.HIDDEN_RechargeNotDoneWithCash,
                                 _initial_total_balance + _redeemable_to_add, 0,
                                 _redeemable_to_add, _initial_total_balance + _redeemable_to_add);
          }
        
          // For Integrated Chips Sales, a movement is not created.
          // add tax movement
          if (OpCode != OperationCode.CHIPS_SWAP)
          {
            // Each tax movement carries the tax both as the subtracted and as the added amount,
            // and shows the credited balance both before and after.
            if (_cashin_in_tax > 0)
            {
              AccountMovements.Add (OperationId, InputParameters.AccountId, MovementType.CashInTax, _initial_total_balance + _redeemable_to_add,
                _cashin_in_tax, _cashin_in_tax, _initial_total_balance + _redeemable_to_add);
            }
        
            if (_cashin_in_tax_custody > 0)
            {
              AccountMovements.Add (OperationId, InputParameters.AccountId, MovementType.TaxCustody, _initial_total_balance + _redeemable_to_add,
              _cashin_in_tax_custody, _cashin_in_tax_custody, _initial_total_balance + _redeemable_to_add);
            }

            if (_cashin_in_tax_provisions > 0)
            {
              AccountMovements.Add (OperationId, InputParameters.AccountId, MovementType.TaxProvisions, _initial_total_balance + _redeemable_to_add,
              _cashin_in_tax_provisions, _cashin_in_tax_provisions, _initial_total_balance + _redeemable_to_add);
            }
          }
        }

        // _cash_in_split1 accumulates the CASH_IN amount written below.
        _cash_in_split1 = 0;

        // Cashier movements need a positive total to pay and are skipped for chip sale registers.
        // The split movements also need a positive recharge amount, while the card deposit
        // movement only needs a card to have been charged here.
        if ( _total_to_pay > 0 && !InputParameters.ChipSaleRegister )
        {
          if (_amount_to_add > 0)
          {
            //Cashier movements
            switch (_session_info.UserType)
            {
              // Each session user type maps to its split movement kinds. Mobile bank sessions get
              // the MB variants, and acceptor, promobox and TITO sessions get the NA variants.
              // Superuser, unassigned and unknown types abort with a warning.
              case GU_USER_TYPE.USER:
              case GU_USER_TYPE.SYS_SYSTEM:
              case GU_USER_TYPE.SYS_REDEMPTION:
                {
                  if (_session_info.IsMobileBank)
                  {
                    _adjustment1_cashier_movement = CASHIER_MOVEMENT.MB_CASH_IN_SPLIT1;
                    _adjustment2_cashier_movement = CASHIER_MOVEMENT.MB_CASH_IN_SPLIT2;
                    _adjustment_concept_cashier_movement = CASHIER_MOVEMENT.SPLIT_CONCEPT;
                  }
                  else
                  {
                    _adjustment1_cashier_movement = CASHIER_MOVEMENT.CASH_IN_SPLIT1;
                    _adjustment2_cashier_movement = CASHIER_MOVEMENT.CASH_IN_SPLIT2;
                    _adjustment_concept_cashier_movement = CASHIER_MOVEMENT.SPLIT_CONCEPT;
                  }

                  break;
                }

              case GU_USER_TYPE.SYS_ACCEPTOR:
              case GU_USER_TYPE.SYS_PROMOBOX:
              case GU_USER_TYPE.SYS_TITO:
                _adjustment1_cashier_movement = CASHIER_MOVEMENT.NA_CASH_IN_SPLIT1;
                _adjustment2_cashier_movement = CASHIER_MOVEMENT.NA_CASH_IN_SPLIT2;
                break;

              case GU_USER_TYPE.SYS_C2GO:
                _adjustment1_cashier_movement = CASHIER_MOVEMENT.CASH_IN_SPLIT1;
                _adjustment2_cashier_movement = CASHIER_MOVEMENT.CASH_IN_SPLIT2;
                break;

              case GU_USER_TYPE.NOT_ASSIGNED:
              case GU_USER_TYPE.SUPERUSER:
              default:
                Log.Warning("DB_Recharge: User type unknown: " + _session_info.UserType.ToString() + " OperationId: " + OperationId.ToString() + ", AccountId: " + InputParameters.AccountId.ToString());
                return false;
            } //switch

            // With NoMoney, the split kinds become points-to-redeemable ones and the whole amount
            // becomes a prize. That prize is checked against a maximum and written as its own
            // movement below.
            if (InputParameters.NoMoney)
            {
              // If 'no money', prize is added only for reporting, in movements 'POINTS_TO_REDEEMABLE_AS_CASHIN'.
              _adjustment1_cashier_movement = CASHIER_MOVEMENT.POINTS_TO_REDEEMABLE_AS_CASHIN_SPLIT1;
              _adjustment2_cashier_movement = CASHIER_MOVEMENT.POINTS_TO_REDEEMABLE_AS_CASHIN_SPLIT2;
              _prize = _amount_to_add;
            }

            // Since && binds tighter than ||, the exchange and CASH_IN movements are written for
            // non mobile bank USER or SYS_C2GO sessions, or for any session when running as an
            // external application.
            if ((_session_info.UserType == GU_USER_TYPE.USER || _session_info.UserType == GU_USER_TYPE.SYS_C2GO) && !_session_info.IsMobileBank
              || WGDB.IsExternalApplication())
            {
              if (ExchangeResult != null) // Insert exchange movement
              {
                // When the exchange enables promotions, the automatic per-recharge currency
                // exchange promotion is added to the Promotions table with the exchange's NR2
                // amount. Missing promotion data or a failed add aborts.
                if (ExchangeResult.ArePromotionsEnabled)
                {
                  AccountPromotion _promo_data;
                  if (!Promotion.ReadPromotionData(SqlTrx, Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_WITH_CURRENCY_EXCHANGE, out _promo_data))
                  {
                    return false;
                  }
                  if (!AccountPromotion.AddPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel,
                                                                RedeemableAmountToAdd, 0,
                                                                true,
                                                                (Currency)ExchangeResult.NR2Amount,
                                                                _promo_data,
                                                                Promotions))
                    return false;
                }
                // The exchange movement is written with zero tax, and it must come before the
                // CASH_IN movement.
                CashierMovements.AddExchange(OperationId,
                                            InputParameters.AccountId,
                                            InputParameters.ExternalTrackData,
                                            ExchangeResult,
                                            0, // Tax
                                            OpCode);
              }

              // For Integrated Chips Sales, no movement is created.
              if (OpCode != OperationCode.CHIPS_SWAP) // Added after the exchange, the order is important
              {
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CASH_IN, _amount_to_add, InputParameters.AccountId, InputParameters.ExternalTrackData);
                _cash_in_split1 = _cash_in_split1 + _amount_to_add;
              }
            }

            // Promotion-only operations write no prize, split, tax or concept movements.
            if (!InputParameters.OnlyPromotion)
            {
              if (_prize > 0)
              {
                // MaxPrize defaults to 10000, and a value of zero or less disables the check. For
                // example, a 12000 prize under the default fails with ERROR_PRIZE_TOO_BIG.
                Decimal _maximum_prize;
                //Validate the maximum point prize
                _maximum_prize = GeneralParam.GetDecimal("Cashier", "PointsToRedeemable.MaxPrize", 10000);

                //If prize is greater than maximum, reject
                if ((_prize > _maximum_prize) && _maximum_prize > 0)
                {
                  Log.Error(String.Format("PointsToRedeemable Prize {0} is greater than MaxPrize {1} ", _prize.ToString(), _maximum_prize.ToString()));
                  OutputParameters.ErrorCode = RECHARGE_ERROR_CODE.ERROR_PRIZE_TOO_BIG;

                  return false;
                }
                
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.POINTS_TO_REDEEMABLE_AS_CASHIN_PRIZE, _prize, InputParameters.AccountId, InputParameters.ExternalTrackData);
              } // if _prize > 0

              // For Integrated Chips Sales, no movement is created.
              if (OpCode != OperationCode.CHIPS_SWAP)
              {
                // The split A tax movements are nested under split A, so a zero split A writes
                // none of them, even when a tax was computed.
                if (_out_adjustment1 > 0)
                {
                  CashierMovements.Add(OperationId, _adjustment1_cashier_movement, _out_adjustment1, InputParameters.AccountId, InputParameters.ExternalTrackData);

                  if (_cashin_in_tax_split1 > 0)
                  {
                    CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CASH_IN_TAX_SPLIT1,
                                _cashin_in_tax_split1, InputParameters.AccountId,
                                InputParameters.ExternalTrackData);
                  }

                  if (_cashin_in_tax_custody > 0)
                  {
                    CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_CUSTODY,
                                _cashin_in_tax_custody, InputParameters.AccountId,
                                InputParameters.ExternalTrackData);
                  }

                  if (_cashin_in_tax_provisions > 0)
                  {
                    CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_PROVISIONS,
                                _cashin_in_tax_provisions, InputParameters.AccountId,
                                InputParameters.ExternalTrackData);
                  }                  
                }

                // The concept movement is written only for the user types that set the
                // SPLIT_CONCEPT kind.
                if (WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OpCode, CASHIER_MOVEMENT.NOT_ASSIGNED)
                    && _adjustment_concept_cashier_movement == CASHIER_MOVEMENT.SPLIT_CONCEPT)
                {
                  CashierMovements.Add (OperationId, _adjustment_concept_cashier_movement, _concept_tax_amount, InputParameters.AccountId, InputParameters.ExternalTrackData);
                }

                if (_out_adjustment2 > 0)
                {
                  // Split B's tax base and tax are computed from the already taxed split B. With
                  // the split concept active, the concept added into split B earlier is taken back
                  // out of its movement. For example, a split B of 45 after a concept of 5 is
                  // recorded as 40, next to the separate concept movement of 5.
                  CalculateSplit2Tax(_out_adjustment2, out _out_adjustment2_tax_base, out _out_adjustment2_tax);
                  
                  if (WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OpCode, CASHIER_MOVEMENT.NOT_ASSIGNED))
                  {
                    CashierMovements.Add (OperationId, _adjustment2_cashier_movement, _out_adjustment2-_concept_tax_amount, InputParameters.AccountId, InputParameters.ExternalTrackData, "", "", 0, 0, 0, _out_adjustment2_tax);
                  }
                  else
                  {
                    CashierMovements.Add (OperationId, _adjustment2_cashier_movement, _out_adjustment2, InputParameters.AccountId, InputParameters.ExternalTrackData, "", "", 0, 0, 0, _out_adjustment2_tax);
                  }

                  if (_cashin_in_tax_split2 > 0)
                  {
                    CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CASH_IN_TAX_SPLIT2, _cashin_in_tax_split2, InputParameters.AccountId, InputParameters.ExternalTrackData);
                  }
                }
              }
            } // OnlyPromotion false

          } // if _amount_to_add > 0

          // The card deposit movement uses the kind and tax chosen in the card section.
          if (_card_deposit_presented)
          {
            CashierMovements.Add(OperationId, _card_replacement_or_deposit_in, _card_price, InputParameters.AccountId, InputParameters.ExternalTrackData, "", "", 0, 0, 0, _card_price_tax);
          }
        }

        // Automatic promotions for this account level, amount and terminal type are added to the
        // Promotions table, and any failure aborts the recharge.
        if (!AddAutomaticallyAssignPromotion(InputParameters.AccountId, InputParameters.AccountLevel, OperationId, RedeemableAmountToAdd, Promotions, TerminalType, SqlTrx))
        {
          Log.Error(String.Format("Error on DB_Recharge(): Can't add automatic promotion. AccountId {0}", InputParameters.AccountId));
          return false;
        }

        // When the table holds play-points promotions, the percentage-of-recharge promotion is
        // skipped. Otherwise it is computed from split B.
        _has_play_points_promotions = ContainsPlayPointsPromotions(Promotions);

        if (!_has_play_points_promotions)
        {
          if (!AddPctRechargePromotion(InputParameters.AccountId, InputParameters.AccountLevel, OperationId, _out_adjustment2, Promotions, SqlTrx))
          {
            Log.Error(String.Format("Error on DB_Recharge(): Can't add pct recharge promotion. AccountId {0}", InputParameters.AccountId));
            return false;
          }
        }

        // Draws are attempted only for a positive recharge or when play-points promotions are
        // present.
        if (RedeemableAmountToAdd > 0 || _has_play_points_promotions)
        {
          Boolean _draw_in_related_device;

          // The related device counts only when the cash desk draw tablet is enabled and
          // DrawInRelatedDevice returns a non-zero value for this session and draw.
          _draw_in_related_device = CashDeskDraw.IsCashDeskDrawTabletEnabled()
                                    && CashDeskDrawBusinessLogic.DrawInRelatedDevice(CashierMovements.CashierSessionInfo, InputParameters.CashDeskDraw) != 0;

          if ((WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() || _draw_in_related_device) && !InputParameters.IsChipsOperation)
          {
            // Terminal draws get both splits and the promotions table, with a flag that is the
            // negation of _has_play_points_promotions. Once they are added, the promotions are not
            // inserted further down in this method.
            if (!AddTerminalDraws(OperationId, InputParameters.AccountId, _out_adjustment1, _out_adjustment2, _out_adjustment1_tax_provisions,
                                  Promotions, !_has_play_points_promotions, OutputParameters, NumTokens, SqlTrx))
            {
              Log.Message("Error on add terminal draw with PromoGame");
              return false;
            }

            _terminal_draw_added = true;
          }
          else
          {
            Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode _drawMode;
            
            // Without a tablet the mode stays NoTabletDraw. With a tablet it defaults to
            // NoDeviceAutoDraw and is read per terminal only for non mobile bank sessions.
            _drawMode          = Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw; 

            //If exists the related device then load the DrawMode for this device/terminal
            if ( CashDeskDraw.IsCashDeskDrawTabletEnabled() )
            {
              _drawMode = Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.NoDeviceAutoDraw;

              //Only for Cashier (Mobile Bank doesn't have a related device, and then the draw is done by cashier)
              if (!_session_info.IsMobileBank)
              {
                if (!CashDeskDrawBusinessLogic.CashDeskDrawMode(_session_info.TerminalId, SqlTrx, out _drawMode))
                {
                  return false;
                }
              }  
            }

            // Without a device draw, the draw MUST be done in the cashier.
            if (_drawMode == Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.NoDeviceAutoDraw || _drawMode == Bralavia.Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw)
            {
              // In either no-device mode the draw runs at the cash desk. Its out parameter
              // replaces OutputParameters with the object it returns, and the draw id is kept.
              if (!CashDeskDrawBusinessLogic.ConditionallyCashDeskDraw(OperationId, InputParameters, RedeemableAmountToAdd, Promotions,
                                                    AccountMovements, CashierMovements, SqlTrx, _out_adjustment1, _out_adjustment2,
                                                    _cashin_in_tax_provisions, _cashin_coupon, AccountPromotion, 0, out OutputParameters, out _cash_desk_draw_id))
              {
                return false;
              }
            }
          }
        }

        // Insert promotions in db
        if (!_terminal_draw_added)
        {
          Int64 _account_promotion_unique_id;

          // Promotions are inserted into the database here only when no terminal draw was added.
          if (!AccountPromotion.InsertAccountPromotions(Promotions, false, false, out _account_promotion_unique_id, SqlTrx, NumTokens, false))
          {
            return false;
          }
        }

        // Promotion Id for Voucher Creation
        if (ExchangeResult != null)
        {
          // Three promotion ids are taken from the Promotions table through ACP_PROMO_TYPE
          // filters: one for the exchange result, one for the cover coupon and one covering every
          // other type.
          ExchangeResult.AccountPromotionId = GetAccountPromotionId(Promotions, "ACP_PROMO_TYPE = 11");
        }

        //Cover coupon
        OutputParameters.CoverCouponAccountPromotionId = GetAccountPromotionId(Promotions, "ACP_PROMO_TYPE = 2");

        //Account promotion recharge
        OutputParameters.AccountPromotionId = GetAccountPromotionId(Promotions, "ACP_PROMO_TYPE <> 11 AND ACP_PROMO_TYPE <> 2");

        // Update or reset Account promotion cost
        if (_out_adjustment1 > 0)
        {
          Decimal _min_amount_to_calculate_cost;
          Boolean _reset_cost_on_extra_ball;

          _min_amount_to_calculate_cost = 0;
          _reset_cost_on_extra_ball = false;

          // Outside TITO mode the minimum amount and the reset flag come from general parameters.
          // In TITO mode they stay at 0 and false.
          if (!TITO.Utils.IsTitoMode())
          {
            _min_amount_to_calculate_cost = GeneralParam.GetDecimal("Cashier", "Promotion.NR.MinAmountToCalculateCost", 0);
            _reset_cost_on_extra_ball = GeneralParam.GetBoolean("Cashier", "Promotion.NR.ResetCostOnExtraBall", false);
          }

          // The promotion cost is reset when there is no play session and the non-redeemable promo
          // balance is below the minimum, or when there is a play session and the extra-ball reset
          // flag is on. Otherwise split A is added to the cost. For example, with a minimum of 10,
          // a balance of 5 and no session, the cost is reset.
          if ((_balance_excluded_funds.PromoNotRedeemable < _min_amount_to_calculate_cost && _play_session_id == 0)
              || (_reset_cost_on_extra_ball && _play_session_id != 0))
          {
            if (!WELVOLIA.CommonA.MultiPromos.Trx_AccountPromotionCost(InputParameters.AccountId, ACCOUNTS_PROMO_COST.RESET_ON_RECHARGE, 0, SqlTrx))
            {
              return false;
            }
          }
          else
          {
            if (!WELVOLIA.CommonA.MultiPromos.Trx_AccountPromotionCost(InputParameters.AccountId, ACCOUNTS_PROMO_COST.UPDATE_ON_RECHARGE, _out_adjustment1, SqlTrx))
            {
              return false;
            }
          }
        }

        // Chip sale registers pass null instead of the cashier movements table to the promotion
        // activation.
        CashierMovementsTable _cm;
        _cm = null;
        if (!InputParameters.ChipSaleRegister)
        {
          _cm = CashierMovements;
        }
        //Promotions activation
        if (!AccountPromotion.Trx_ActivatePromotionsOnAccount(Promotions, AccountMovements, _cm, SqlTrx, InputParameters.CashDeskDraw, false /* No Rollover this recharge */))
        {
          return false;
        }

        //Draw participation result
        if ((OutputParameters.CashDeskDrawResult != null) && (InputParameters.ParticipateInCashDeskDraw != ParticipateInCashDeskDraw.No))
        {
          // The draw result is handled only when one exists and the customer participates. In a
          // cash prize draw, the winner category generates its own movements and the not-winner
          // category records the cash prize mode. Every category of a cash prize draw ends marked
          // as a cash prize.
          OutputParameters.CashDeskDrawResult.IsCashPrize = false;
          //Cash Prizes
          if (CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(InputParameters.CashDeskDraw))
          {
            Bralavia.Constants.Legacy.CashDeskDraw.PrizeType _prize_category;
            _prize_category = OutputParameters.CashDeskDrawResult.m_prize_category.m_prize_type;

            // The cash prize categories: the not winner's (NoRedeemable) and the winner's (Redeemable).
            if (_prize_category != Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_NotWinner)
            {
              //Conditional Cash Prize
              if (_prize_category == Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_Winner)
              {
                //Participates and wins
                if (!CashDeskDrawBusinessLogic.GenerateMovementsPrizeModeCashPrize(InputParameters.AccountId, InputParameters, OutputParameters, AccountMovements, CashierMovements, SqlTrx))
                {
                  return false;
                }
              }
            }
            else
            {
              OutputParameters.CashDeskDrawResult.CashPrizeMode = CashDeskDrawBusinessLogic.GetOutCashPrizeMode(OutputParameters);
            }

            OutputParameters.CashDeskDrawResult.IsCashPrize = true;
          }
        }

        // Get final balance
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance (InputParameters.AccountId, MultiPromos.AccountBalance.Zero, 0, out _balance, out _final_points, SqlTrx))
        {
          return false;
        }

        // Set operation balance
        _operation_balance = _balance - _balance_excluded_funds + LastBalance;

        // The operation balance is the change made by this recharge plus LastBalance. For example,
        // an initial 50, a final 150 and a LastBalance of 20 give 120. It is stored for the
        // operation id for every operation code, and a failure aborts.
        if ((OpCode == OperationCode.PROMOTION_WITH_TAXES) || (OpCode == OperationCode.PRIZE_PAYOUT) || (OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE))
        {
          if (!OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.SetOperationBalance(OperationId, _operation_balance, SqlTrx))
          {
            return false;
          }
        } 
        else
        {
          if (!(OpCode == OperationCode.PROMOTION_WITH_TAXES) && !( OpCode == OperationCode.PRIZE_PAYOUT ) && !( OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE ) )
          {
            if (!OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.SetOperationBalance(OperationId, _operation_balance, SqlTrx))
            {
              return false;
            }
          }
        }

        // Activity is set only after all balance changes have succeeded.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_SetActivity (InputParameters.AccountId, SqlTrx))
        {
          return false;
        }

        // The caller receives the balances before and after this recharge, together with the cover
        // coupon amount.
        OutputParameters.InitialBalance = _balance_excluded_funds;
        OutputParameters.FinalBalance = _balance;
        OutputParameters.CoverCouponAmount = _cashin_coupon;

        // A bank transaction row is written only for exchanges whose bank data carries a document
        // number.
        if (ExchangeResult != null && ExchangeResult.BankTransactionData.DocumentNumber != null )
        {
          if (!DB_InsertBankTransaction (OperationId, ExchangeResult, InputParameters.ExternalTrackData, SqlTrx))
            return false;
        }

        // When no vouchers are requested, the method succeeds here, and everything below only
        // builds vouchers.
        if (!InputParameters.GenerateVouchers)
        {
          return true;
        }

        /* Start Vouchers */

        // Initialize voucher list
        OutputParameters.VoucherList = null;

        // If B card, does not print the specific exchange voucher
        if (ExchangeResult != null && ExchangeResult.InType != CurrencyExchangeType.CARD2GO)
        {
          // Exchange vouchers head the list. CARD2GO exchanges get none. Credit line exchanges
          // also get a marker voucher for the input amount plus the card price.
          OutputParameters.VoucherList = VoucherBuilder.CurrencyExchange (InputParameters.VoucherAccountInfo, InputParameters.AccountId, _splits,
                                                                          ExchangeResult, ExchangeResult.InType,
                                                                          CurrencyExchange.GetNationalCurrency(), OperationId,
                                                                          PrintMode.Print, SqlTrx);

          if (ExchangeResult.InType == CurrencyExchangeType.CREDITLINE)
          {
            VoucherBuilder.GetVoucherCreditLineGetMarker (OutputParameters.VoucherList, InputParameters.VoucherAccountInfo, ExchangeResult.InAmount + ExchangeResult.CardPrice, InputParameters.CreditLineData, _splits, OperationId, PrintMode.Print, SqlTrx);
          }
        }

        Boolean _generate_vouchers;

        // A prize payout, with or without recharge, for a zero amount on an already paid card
        // produces no cash-in voucher.
        _generate_vouchers = true;

        // Don't generate vouchers when Prize paid and recharge = zero
        if ((RedeemableAmountToAdd == 0) ) 
        {
          if ((OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE )
              && InputParameters.CardPaid )
          {
            _generate_vouchers = false;
          }
        }

        // For Integrated Chips Sales, a Cash In voucher is not printed.
        if( !InputParameters.OnlyPromotion && _generate_vouchers && OpCode != OperationCode.CHIPS_SWAP)
        {
          // The cash-in voucher shows split A less the draw participation and split B. When the
          // concept is active, split B is shown less the concept, which appears separately. It
          // also shows the card price, each tax, and the combined split B tax base and tax of card
          // and recharge.
          VoucherCashIn.InputDetails _vci_details = new VoucherCashIn.InputDetails ();

          _vci_details.InitialBalance    = new MultiPromos.PromoBalance (_balance_excluded_funds, _initial_points);
          _vci_details.FinalBalance      = new MultiPromos.PromoBalance (_balance, _final_points);

          _vci_details.CashIn1           = _out_adjustment1 - SubtractParticipationInDraw(OutputParameters.CashDeskDrawResult, InputParameters.CashDeskDraw);
          _vci_details.CashIn2           = _out_adjustment2;

          if ( WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OpCode, CASHIER_MOVEMENT.NOT_ASSIGNED) )
          {
            _vci_details.CashIn2 = _out_adjustment2 - _concept_tax_amount;
            _vci_details.CashInSIG =  _concept_tax_amount;
          }
          
          _vci_details.CardPrice         = _card_price;
          _vci_details.CashInTaxSplit1   = _cashin_in_tax_split1;
          _vci_details.CashInTaxSplit2   = _cashin_in_tax_split2;
          _vci_details.CashInTaxCustody  = _cashin_in_tax_custody;
          _vci_details.TotalBaseTaxSplit2= _card_price_tax_base + _out_adjustment2_tax_base; 
          _vci_details.TotalTaxSplit2    = _card_price_tax + _out_adjustment2_tax;
          _vci_details.IsIntegratedChipsSale = InputParameters.IsChipsOperation;

          // Exchange data adds the commission, the payment type and the card holder details. In
          // voucher mode 1, a card number marks the payment as by credit card, and TV voucher mode
          // also adds the card amount and commission.
          if (ExchangeResult != null)
          {
            _vci_details.ExchangeCommission = (Currency)ExchangeResult.Comission;
            _vci_details.PaymentType        = ExchangeResult.InType;
            _vci_details.WasForeingCurrency = ExchangeResult.WasForeingCurrency;

            // Show Card Data when exchanged
            _vci_details.CardNumber = ExchangeResult.BankTransactionData.DocumentNumber;
            _vci_details.CardHolder = ExchangeResult.BankTransactionData.HolderName;

            if (WELVOLIA.CommonA.Misc.GetVoucherMode() == 1 && !String.IsNullOrEmpty(_vci_details.CardNumber))
            {
              // Always when card is set
              _vci_details.IsPayingWithCreditCard = true;
            }

            // Voucher mode TV: add information for currency exchange vouchers.
            if (WELVOLIA.CommonA.Misc.IsVoucherModeTV ())
            {
              _vci_details.CardAmount = (Currency)ExchangeResult.CardPrice;
              _vci_details.CardCommission = (Currency)ExchangeResult.Comission;
            }
          }

          if (AccountPromotion != null)
          {
            // A promotion with an id but no promo game is flagged on the voucher as a promotion
            // without cash-in.
            _promo_without_cashin = AccountPromotion.Id > 0 && AccountPromotion.PromoGameId == 0;
          }
          ArrayList _voucher_cashin_list;

          _voucher_cashin_list = VoucherBuilder.CashIn (InputParameters.VoucherAccountInfo, InputParameters.AccountId, _splits,
                                                       _vci_details, OutputParameters.CashDeskDrawResult, OperationId, OpCode,
                                                       PrintMode.Print, InputParameters.CashDeskDraw, SqlTrx, JunketInfo,0, _promo_without_cashin);

          // The cash-in vouchers either become the list or are appended after the exchange
          // vouchers.
          if (OutputParameters.VoucherList == null)
          {
            OutputParameters.VoucherList = _voucher_cashin_list;
          }
          else
          {
            foreach (Voucher _voucher in _voucher_cashin_list)
            {
              OutputParameters.VoucherList.Add(_voucher);
            }
          }
        }

        if ((Promotions != null) && (Promotions.Rows.Count > 0))
        {
          Int32 _print_promotion_lost;

          // A missing or non-numeric VoucherOnPromotionAwarded counts as 0 and prints nothing. A
          // value of 1 and any larger value both build PromoLost vouchers, and the flag passed is
          // true only for 1.
          if (!Int32.TryParse(WELVOLIA.CommonA.Misc.ReadGeneralParams("Cashier.Voucher", "VoucherOnPromotionAwarded"), out _print_promotion_lost))
          {
            _print_promotion_lost = 0;
          }

          if (_print_promotion_lost > 0)
          {
            ArrayList _lost_vouchers;

            // Build Specific Advice In Cash In
            if (!VoucherBuilder.PromoLost(InputParameters.VoucherAccountInfo, InputParameters.AccountId, _splits,
                                          _print_promotion_lost == 1,
                                          Promotions, true, OperationId, PrintMode.Print, OpCode,
                                          PromotionalTitoTicket,
                                          SqlTrx, out _lost_vouchers))
            {
              return false;
            }
            if (OutputParameters.VoucherList == null)
            {
              OutputParameters.VoucherList = _lost_vouchers;
            }
            else
            {
              foreach (Voucher _voucher in _lost_vouchers)
              {
                OutputParameters.VoucherList.Add(_voucher);
              }
            }
          } // _print_promotion_lost
        } // if ((Promotions != null) && (Promotions.Rows.Count > 0))

        // Add voucher Tax Custody
        if (TaxCustody.IsEnabled())
        {
          if (_cashin_in_tax_custody > 0)
          {
            // Add voucher only when tax custody voucher mode is 0
            if ( WELVOLIA.CommonA.Misc.GetTaxCustodyVoucher() == 0)
            {
              VoucherTaxCustody _voucher_tax_custody;

              // The tax custody voucher is saved under the operation id before it is added to the
              // list, and the list is created when none exists yet.
              _voucher_tax_custody = new VoucherTaxCustody (InputParameters.VoucherAccountInfo, _splits, _cashin_in_tax_custody,
                                                            PrintMode.Print, SqlTrx);

              _voucher_tax_custody.Save (OperationId, SqlTrx);

              if (OutputParameters.VoucherList == null)
              {
                OutputParameters.VoucherList = new ArrayList ();
                OutputParameters.VoucherList.Add (_voucher_tax_custody);
              }
              else
              {
                OutputParameters.VoucherList.Add (_voucher_tax_custody);
              }
            }
          }
        }
        return true;
      }

      catch (Exception _ex)
      {
        // Any exception is logged and turns into a false result. This method performs no rollback
        // on SqlTrx.
        Log.Exception (_ex);
      } // Catch


      return false;

    } // DB_Recharge
  }
}
