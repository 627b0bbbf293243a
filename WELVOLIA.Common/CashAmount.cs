/*
 * Works out how much of a player account a cash-out pays, how the amount divides between company A
 * and company B, and which balance and promotions remain or are lost. Every public overload fills
 * default flags and funnels into the last CalculateCashAmountWork overload, which takes a
 * SqlTransaction; overloads without one open a DB_TRX that lasts for the call. The work method
 * drives a DevolutionPrizeParts object by calling Compute with trial amounts and reading
 * TotalPayable, Devolution, Prize, taxes and rounding from it, so whichever Compute ran last
 * decides the figures copied out. A false return means the cash-out is refused, and
 * CalculateCashAmount_GetErrorMessage builds the warning text for an amount that is refused.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using Bralavia.Constants.Legacy;
  using Bralavia.Constants.Legacy.Promotions;
  using WELVOLIA.Common.TITO;
  using WELVOLIA.CommonA;
  using Bralavia.Logger;
  using Bralavia.Taxes.Application.Controllers.Interfaces;
  using Bralavia.Taxes.Application.Controllers;
  using Bralavia.Operations.Application.Services;
  using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
  using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
  using Bralavia.Database;
  using System.Collections.Generic;
  using Bralavia.Promotions.Application.BusinessLogic;

  /// <summary>
  /// Holds no fields: every result goes out through out parameters, but the CardData passed in can
  /// be changed, because a chips purchase with cash-out overwrites its AccountBalance and
  /// CurrentBalance.
  /// </summary>
  public class CashAmount
  {
    #region Public Methods

    /// <summary>
    /// Calculate Amount To Cash Out
    /// </summary>
    public Boolean CalculateCashAmount(CASH_MODE CashMode,
                                       TypeSplitsDto Splits,
                                       MultiPromos.PromoBalance IniBalance,
                                       Currency AmountToCash,
                                       Boolean IsApplyTaxes,
                                       CardData CardData,
                                       out MultiPromos.PromoBalance FinBalance,
                                       out TYPE_CASH_REDEEM CashRedeemAB,
                                       out TYPE_CASH_REDEEM CashCompanyA,
                                       out TYPE_CASH_REDEEM CashCompanyB)
    {
      // Shortest entry point: no chips purchase, parameter flag off, tax type unknown, empty
      // ticket list and no buffet promotion keeping, so only IsApplyTaxes is chosen by the caller.
      return this.CalculateCashAmount(CashMode, Splits, IniBalance, AmountToCash, false, IsApplyTaxes, false, CardData, out FinBalance, out CashRedeemAB,
                                      out CashCompanyA, out CashCompanyB, new List<VoucherValidationNumber>(), false);
    }

    /// <summary>
    /// Always applies taxes and passes KeepNotRedeemable as true, so non-redeemable promotion
    /// balance stays on the account whenever the parts report a promotion with taxes. It also
    /// supplies its own DevolutionPrizeParts, built with the operation code.
    /// </summary>
    public Boolean CalculateCashAmountWithRedeemableTaxes(CASH_MODE CashMode,
                                             TypeSplitsDto Splits,
                                             MultiPromos.PromoBalance IniBalance,
                                             Currency AmountToCash,
                                             Boolean IsChipsPurchaseWithCashOut,
                                             bool IsEnabledParam,
                                             CardData CardData,
                                             OperationCode OpCode,
                                             out MultiPromos.PromoBalance FinBalance,
                                             out TYPE_CASH_REDEEM CashRedeemAB,
                                             out TYPE_CASH_REDEEM CashCompanyA,
                                             out TYPE_CASH_REDEEM CashCompanyB)
    {
      // The PartialRedeem.Disabled switch does not apply to the two chip change operation codes,
      // so those still go ahead when partial redeem is turned off.
      if (CashMode == CASH_MODE.PARTIAL_REDEEM
          && OpCode != OperationCode.CASH_DESK_CHIPS_CHANGE_CASH
          && OpCode != OperationCode.CASH_DESK_CHIPS_CHANGE
          && GeneralParam.GetBoolean("Cashier", "PartialRedeem.Disabled"))
      {
        // On refusal every out value is still assigned: a zero balance and three fresh redeem
        // structures.
        FinBalance = MultiPromos.PromoBalance.Zero;
        CashRedeemAB = new TYPE_CASH_REDEEM();
        CashCompanyA = new TYPE_CASH_REDEEM();
        CashCompanyB = new TYPE_CASH_REDEEM();

        return false;
      }

      // Because Parts is not null, the work method uses this object and skips building one from
      // tax type and country.
      DevolutionPrizeParts Parts = new DevolutionPrizeParts(IsChipsPurchaseWithCashOut, OpCode);
      // Arguments in order: taxes applied, not a ticket payment, KeepNotRedeemable true, and an
      // empty ticket list; this overload opens its own DB_TRX further down the chain.
      return this.CalculateCashAmountWork(CashMode, Splits, IniBalance, AmountToCash, IsChipsPurchaseWithCashOut, true, IsEnabledParam
                                        , false, CardData, Parts, true, new List<VoucherValidationNumber>(),
                                        out FinBalance, out CashRedeemAB, out CashCompanyA, out CashCompanyB);
    }

    /// <summary>
    /// Calculate Amount To Cash Out
    /// </summary>
    public Boolean CalculateCashAmount(CASH_MODE CashMode,
                                       TypeSplitsDto Splits,
                                       MultiPromos.PromoBalance IniBalance,
                                       Currency AmountToCash,
                                       Boolean IsChipsPurchaseWithCashOut,
                                       Boolean IsApplyTaxes,
                                       bool IsEnabledParam,
                                       CardData CardData,
                                       out MultiPromos.PromoBalance FinBalance,
                                       out TYPE_CASH_REDEEM CashRedeemAB,
                                       out TYPE_CASH_REDEEM CashCompanyA,
                                       out TYPE_CASH_REDEEM CashCompanyB,
                                       List<VoucherValidationNumber> TicketList,
                                       bool BuffetKeepPromotions = false)
    {
      // Adds TAX_TYPE_UNKNOWN as the tax type and passes the rest through.
      return this.CalculateCashAmount(CashMode, Splits, IniBalance, AmountToCash, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsEnabledParam, CardData,
                                      ENUM_TAX_TYPE.TAX_TYPE_UNKNOWN, out FinBalance, out CashRedeemAB,
                                      out CashCompanyA, out CashCompanyB, TicketList, BuffetKeepPromotions);
    }

    public Boolean CalculateCashAmount(CASH_MODE CashMode,
                                       TypeSplitsDto Splits,
                                       MultiPromos.PromoBalance IniBalance,
                                       Currency AmountToCash,
                                       Boolean IsChipsPurchaseWithCashOut,
                                       Boolean IsApplyTaxes,
                                       bool IsEnabledParam,
                                       CardData CardData,
                                       ENUM_TAX_TYPE TaxType,
                                       out MultiPromos.PromoBalance FinBalance,
                                       out TYPE_CASH_REDEEM CashRedeemAB,
                                       out TYPE_CASH_REDEEM CashCompanyA,
                                       out TYPE_CASH_REDEEM CashCompanyB,
                                       List<VoucherValidationNumber> TicketList,
                                       bool BuffetKeepPromotions = false)
    {
      // Country 0 makes the work method build DevolutionPrizeParts without the country argument,
      // since it only uses that constructor when Country is greater than 0.
      return this.CalculateCashAmount(CashMode, Splits, IniBalance, AmountToCash, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsEnabledParam, CardData,
                                      TaxType, out FinBalance, out CashRedeemAB, out CashCompanyA, out CashCompanyB, TicketList, 0, BuffetKeepPromotions);
    }

    /// <summary>
    /// Calculate Amount To Cash Out
    /// </summary>
    public Boolean CalculateCashAmount(CASH_MODE CashMode,
                                TypeSplitsDto Splits,
                                MultiPromos.PromoBalance IniBalance,
                                Currency AmountToCash,
                                Boolean IsChipsPurchaseWithCashOut,
                                Boolean IsApplyTaxes,
                                bool IsEnabledParam,
                                CardData CardData,
                                ENUM_TAX_TYPE TaxType,
                                out MultiPromos.PromoBalance FinBalance,
                                out TYPE_CASH_REDEEM CashRedeemAB,
                                out TYPE_CASH_REDEEM CashCompanyA,
                                out TYPE_CASH_REDEEM CashCompanyB,
                                List<VoucherValidationNumber> TicketList,
                                Int32 Country,
                                bool BuffetKeepPromotions = false)
    {
      // The transaction of this DB_TRX is used for every database read in the work method and is
      // disposed when the call returns.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // OperationCode.NOT_SET means the partial-redeem and anonymous-account checks below always
        // apply on this path.
        return this.CalculateCashAmount(CashMode, Splits, IniBalance, AmountToCash, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsEnabledParam, CardData,
                                      TaxType, out FinBalance, out CashRedeemAB, out CashCompanyA, out CashCompanyB, TicketList, Country, _db_trx.SqlTransaction, BuffetKeepPromotions, OperationCode.NOT_SET);
      }
    }

    /// <summary>
    /// Calculate Amount To Cash Out
    /// </summary>
    public Boolean CalculateCashAmount(CASH_MODE CashMode,
                                TypeSplitsDto Splits,
                                MultiPromos.PromoBalance IniBalance,
                                Currency AmountToCash,
                                Boolean IsChipsPurchaseWithCashOut,
                                Boolean IsApplyTaxes,
                                bool IsEnabledParam,
                                CardData CardData,
                                ENUM_TAX_TYPE TaxType,
                                out MultiPromos.PromoBalance FinBalance,
                                out TYPE_CASH_REDEEM CashRedeemAB,
                                out TYPE_CASH_REDEEM CashCompanyA,
                                out TYPE_CASH_REDEEM CashCompanyB,
                                List<VoucherValidationNumber> TicketList,
                                Int32 Country,
                                SqlTransaction Trx,
                                Boolean BuffetKeepPromotions = false,
                                OperationCode operationCode = OperationCode.NOT_SET)
    {
      // Passed to the work method in its KeepNotRedeemable position, and set only when taxes are
      // applied.
      bool _use_max_devolution = false;

      // Manual redeem of multiple buckets skips both configuration checks and the change of
      // anonymous-account mode.
      if (operationCode != OperationCode.PLAYSESSION_MULTIPLE_BUCKETS_MANUAL_REDEEM)
      {
        // Refuses partial redeem when the cashier parameter disables it; the out values are set to
        // zero and empty structures first.
        if (CashMode == CASH_MODE.PARTIAL_REDEEM && GeneralParam.GetBoolean("Cashier", "PartialRedeem.Disabled"))
        {
          FinBalance = MultiPromos.PromoBalance.Zero;
          CashRedeemAB = new TYPE_CASH_REDEEM();
          CashCompanyA = new TYPE_CASH_REDEEM();
          CashCompanyB = new TYPE_CASH_REDEEM();

          return false;
        }

        // An anonymous-account redeem is refused when its own C2GO switch is on; otherwise it is
        // handled exactly like a partial redeem, so the work method never receives
        // TOTAL_ANONYMOUS_ACCOUNT from here.
        if (CashMode == CASH_MODE.TOTAL_ANONYMOUS_ACCOUNT)
        {
          if (GeneralParam.GetBoolean("Cashier", "C2GO.PartialRedeem.Disabled"))
          {
            FinBalance = MultiPromos.PromoBalance.Zero;
            CashRedeemAB = new TYPE_CASH_REDEEM();
            CashCompanyA = new TYPE_CASH_REDEEM();
            CashCompanyB = new TYPE_CASH_REDEEM();

            return false;
          }

          CashMode = CASH_MODE.PARTIAL_REDEEM;
        }
      }

      if (IsApplyTaxes)
      {
        _use_max_devolution = true;
      }

      // Parts is null, so the work method creates DevolutionPrizeParts from the chips flag,
      // TaxType and Country.
      return this.CalculateCashAmountWork(CashMode, Splits, IniBalance, AmountToCash, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsEnabledParam
                                        , false, CardData, null, _use_max_devolution, TaxType, out FinBalance, out CashRedeemAB,
                                        out CashCompanyA, out CashCompanyB, TicketList, Country, Trx, BuffetKeepPromotions, operationCode);
    }

    /// <summary>
    /// Same message lookup with the chips-purchase flag off.
    /// </summary>
    public void CalculateCashAmount_GetErrorMessage(Decimal TotalRedeemable, Currency VoucherAmount, CardData CardData, out String StrWarning)
    {
      this.CalculateCashAmount_GetErrorMessage(TotalRedeemable, VoucherAmount, false, CardData, out StrWarning);
    }

    /// <summary>
    /// The warning starts as the generic error and changes only for two checks: an amount above
    /// what the account can pay, or an amount that breaks decimal rounding. If neither matches, the
    /// generic text is returned.
    /// </summary>
    public void CalculateCashAmount_GetErrorMessage(Decimal TotalRedeemable, Currency VoucherAmount, Boolean IsChipsPurchaseWithCashOut, CardData CardData, out String StrWarning)
    {
      DevolutionPrizeParts Parts = new DevolutionPrizeParts(IsChipsPurchaseWithCashOut);

      StrWarning = Resource.String("STR_UC_CARD_USER_MSG_GENERIC_ERROR");

      // The maximum payable comes from all of TotalRedeemable and the card's MaxDevolution, with
      // both flags after those passed as true, the positions used elsewhere for the apply-taxes
      // and parameter-enabled flags.
      Parts.Compute(TotalRedeemable, CardData.MaxDevolution, true, true);

      if (VoucherAmount > Parts.TotalPayable)
      {
        StrWarning = Resource.String("STR_FRM_AMOUNT_INPUT_MSG_AMOUNT_EXCEED_PAYABLE");

        return;
      }

      // Checks the amount in cents against the rounding step. Example: RoundToCents 10 and a
      // voucher of 12.35 give 1235 % 10 = 5, so the decimal-rounding warning is chosen. A step of
      // 1 never fails this check.
      if (Parts.DecimalRoundingEnabled
       && Parts.RoundToCents > 1
       && ((Int64)(Decimal)(VoucherAmount * 100) % Parts.RoundToCents) != 0)
      {
        StrWarning = Resource.String("STR_FRM_DECIMAL_REEDEM_ERROR");
      }
    }

    /// <summary>
    /// Simplest work overload: every flag false, Parts null, KeepNotRedeemable false, empty ticket
    /// list.
    /// </summary>
    public Boolean CalculateCashAmountWork(CASH_MODE CashMode,
                                           TypeSplitsDto Splits,
                                           MultiPromos.PromoBalance IniBalance,
                                           Currency AmountToPay,
                                           CardData CardData,
                                           out MultiPromos.PromoBalance FinBalance,
                                           out TYPE_CASH_REDEEM CashRedeemAB,
                                           out TYPE_CASH_REDEEM CashCompanyA,
                                           out TYPE_CASH_REDEEM CashCompanyB)
    {
      return this.CalculateCashAmountWork(CashMode, Splits, IniBalance, AmountToPay, false, false, false, false, CardData, null, false,
                                          new List<VoucherValidationNumber>(),
                                          out FinBalance, out CashRedeemAB,
                                          out CashCompanyA, out CashCompanyB);
    }
    #endregion Public Methods

    /// <summary>
    /// Calculate Amount To Cash Out
    /// </summary>
    /// <returns>True if OK, False if not</returns>
    public Boolean CalculateCashAmountWork(CASH_MODE CashMode,
                                           TypeSplitsDto Splits,
                                           MultiPromos.PromoBalance IniBalance,
                                           Currency AmountToPay,
                                           Boolean IsChipsPurchaseWithCashOut,
                                           Boolean IsApplyTaxes,
                                           Boolean IsParamEnabled,
                                           Boolean IsTicketPayment,
                                           CardData CardData,
                                           DevolutionPrizeParts Parts,
                                           Boolean KeepNotRedeemable,
                                           List<VoucherValidationNumber> TicketList,
                                           out MultiPromos.PromoBalance FinBalance,
                                           out TYPE_CASH_REDEEM CashRedeemAB,
                                           out TYPE_CASH_REDEEM CashCompanyA,
                                           out TYPE_CASH_REDEEM CashCompanyB)
    {
      // Tax type unknown, country 0 and no buffet promotion keeping, then continues into the
      // overload that opens its own transaction.
      return this.CalculateCashAmountWork(CashMode, Splits, IniBalance, AmountToPay, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsParamEnabled
                                        , IsTicketPayment, CardData, Parts, KeepNotRedeemable, ENUM_TAX_TYPE.TAX_TYPE_UNKNOWN, out FinBalance, out CashRedeemAB,
                                          out CashCompanyA, out CashCompanyB, TicketList, 0, false);
    }

    /// <summary>
    /// Calculate Amount To Cash Out
    /// </summary>
    /// <returns>True if OK, False if not</returns>
    public Boolean CalculateCashAmountWork(CASH_MODE CashMode,
                                           TypeSplitsDto Splits,
                                           MultiPromos.PromoBalance IniBalance,
                                           Currency AmountToPay,
                                           Boolean IsChipsPurchaseWithCashOut,
                                           Boolean IsApplyTaxes,
                                           Boolean IsParamEnabled,
                                           Boolean IsTicketPayment,
                                           CardData CardData,
                                           DevolutionPrizeParts Parts,
                                           Boolean KeepNotRedeemable,
                                           ENUM_TAX_TYPE TaxType,
                                           out MultiPromos.PromoBalance FinBalance,
                                           out TYPE_CASH_REDEEM CashRedeemAB,
                                           out TYPE_CASH_REDEEM CashCompanyA,
                                           out TYPE_CASH_REDEEM CashCompanyB,
                                           List<VoucherValidationNumber> TicketList,
                                           Int32 Country,
                                           Boolean BuffetKeepPromotions = false)
    {
      // Opens a DB_TRX so the reads in the main overload share one SqlTransaction.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return this.CalculateCashAmountWork(CashMode, Splits, IniBalance, AmountToPay, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsParamEnabled
                                          , IsTicketPayment, CardData, Parts, KeepNotRedeemable, TaxType, out FinBalance, out CashRedeemAB,
                                          out CashCompanyA, out CashCompanyB, TicketList, Country, _db_trx.SqlTransaction, BuffetKeepPromotions);
      }
    }

    /// <summary>
    /// Calculate Amount To Cash Out
    /// </summary>
    /// <returns>True if OK, False if not</returns>
    public Boolean CalculateCashAmountWork(CASH_MODE CashMode,
                                           TypeSplitsDto Splits,
                                           MultiPromos.PromoBalance IniBalance,
                                           Currency AmountToPay,
                                           Boolean IsChipsPurchaseWithCashOut,
                                           Boolean IsApplyTaxes,
                                           Boolean IsParamEnabled,
                                           Boolean IsTicketPayment,
                                           CardData CardData,
                                           DevolutionPrizeParts Parts,
                                           Boolean KeepNotRedeemable,
                                           ENUM_TAX_TYPE TaxType,
                                           out MultiPromos.PromoBalance FinBalance,
                                           out TYPE_CASH_REDEEM CashRedeemAB,
                                           out TYPE_CASH_REDEEM CashCompanyA,
                                           out TYPE_CASH_REDEEM CashCompanyB,
                                           List<VoucherValidationNumber> TicketList,
                                           Int32 Country,
                                           SqlTransaction Trx,
                                           Boolean BuffetKeepPromotions = false,
                                           OperationCode operationCode = OperationCode.NOT_SET)
    {
      // The out structures are created first so every early return leaves them empty; the deposit
      // fields filled in the TOTAL_REDEEM branch are set on these same variables.
      CashRedeemAB = new TYPE_CASH_REDEEM();
      CashCompanyA = new TYPE_CASH_REDEEM();
      CashCompanyB = new TYPE_CASH_REDEEM();

      DevolutionPrizeParts _parts;

      // A caller's Parts is used as given; otherwise one is built, using the country constructor
      // only when Country is greater than 0.
      if (Parts == null)
      {
        if (Country > 0)
        {
          _parts = new DevolutionPrizeParts(IsChipsPurchaseWithCashOut, TaxType, Country);
        }
        else
        {
          _parts = new DevolutionPrizeParts(IsChipsPurchaseWithCashOut, TaxType);
        }
      }
      else
      {
        _parts = Parts;
      }

      Currency _max_devolution;
      MultiPromos.AccountBalance _balance;
      MultiPromos.AccountBalance _balance_rest;
      CASH_MODE _eff_cash_mode;

      MultiPromos.PromoBalance _result_promo_balance;
      Decimal _account_deficit;
      Decimal _promo_min_amount_payable;
      Decimal _amount_to_pay;
      Decimal _amount_to_pay_auxiliar;
      Decimal _amount_to_pay_auxiliar_local;
      Currency _max_payable;
      Decimal _tax_on_cancellation_temp;
      Currency _cancelled_credit_temporal;
      Currency _cancelled_credit;
      Currency _result_cancellation;
      Currency _cancelled_promo_redeemable;
      Currency _promo_redeemable_to_deduct;
      DataTable _result_lost_promotions;

      _eff_cash_mode = CashMode;
      _account_deficit = 0;
      _result_cancellation = 0;
      _cancelled_credit = decimal.Zero;
      _cancelled_credit_temporal = decimal.Zero;
      _cancelled_promo_redeemable = decimal.Zero;
      Boolean _check_pending_terminal_draws_recharges;


      // A pending terminal-draw recharge forces the cancellation path below and later skips the
      // minimum and maximum amount check.
      _check_pending_terminal_draws_recharges = Misc.Common_CheckPendingTerminalDrawsRecharges(CardData.AccountId, Trx);

      // With Tax.ServiceChageOnlyCancellable, the parts limit devolution to the total recharge not
      // yet played.
      if (Tax.ServiceChageOnlyCancellable)
      {
        _parts.DevolutionOnlyCancellable = CardData.Cancellable.TotalNotPlayedRecharge;
      }

      // If the operation is CHIPS_PURCHASE_WITH_CASH_OUT take the current balance
      if (IsChipsPurchaseWithCashOut)
      {
        // For a chips purchase the cap comes from MaxDevolutionForChips, and the caller's CardData
        // is replaced by a balance made only of AmountToPay as redeemable.
        _max_devolution = CardData.MaxDevolutionForChips;

        CardData.AccountBalance = new MultiPromos.AccountBalance(AmountToPay, 0, 0);
        CardData.CurrentBalance = AmountToPay;
      }
      else
      {
        _max_devolution = CardData.MaxDevolution;
      }

      // _balance is what the payout is taken from; _balance_rest is a trial copy used to check
      // that the cancellation can be deducted without going negative.
      _balance_rest = new MultiPromos.AccountBalance(IniBalance.Balance);
      _balance = new MultiPromos.AccountBalance(IniBalance.Balance);

      _result_promo_balance = MultiPromos.PromoBalance.Zero;
      FinBalance = MultiPromos.PromoBalance.Zero;

      _tax_on_cancellation_temp = 0;

      // Cancellation means returning the cancellable cash-in as a single block. It is tried when
      // there is cancellable redeemable balance or when terminal-draw recharges are pending.
      if (CardData.Cancellable.TotalBalance.Redeemable > 0 || _check_pending_terminal_draws_recharges)
      {
        // Deduct the Redeemable Balance ...
        _result_cancellation = CardData.Cancellable.TotalBalance.Redeemable;
        
        // The promo-redeemable part expected from company B is the cancelled amount scaled by B's
        // cash-in percentage over A's. Example: 100 cancelled with B at 10 and A at 90 gives
        // 11.11.
        if (GeneralParam.GetBoolean("Cashier", "CashInTax.AlsoApplyToSplitB"))
        {
          _cancelled_promo_redeemable = Math.Round(_result_cancellation * Splits.CompanyB.CashinPct / Splits.CompanyA.CashinPct, 2, MidpointRounding.AwayFromZero);
        }
        else
        {
          // Here the cash-in tax is added before scaling. Example: (100 + 5) × 10 / 90 = 11.67.
          _cancelled_promo_redeemable = Math.Round((_result_cancellation + CardData.Cancellable.TotalCashInTaxAmount) * Splits.CompanyB.CashinPct / Splits.CompanyA.CashinPct, 2, MidpointRounding.AwayFromZero);
        }
        // The cancellation goes ahead only if the computed figure is within one cent of the
        // account's real cancellable PromoRedeemable, or if recharges are pending. The real value
        // then replaces the computed one.
        if (Math.Abs(_cancelled_promo_redeemable - CardData.Cancellable.TotalBalance.PromoRedeemable) <= 0.01m || _check_pending_terminal_draws_recharges)
        {
          _cancelled_promo_redeemable = CardData.Cancellable.TotalBalance.PromoRedeemable;

          // Cancel machine playable
          _parts.MaxDevolutionCustody = CardData.Cancellable.TotalBalance.CustodyProvision;

          // Custody tax is computed from the initial redeemable balance and counts as part of the
          // cancelled credit.
          _tax_on_cancellation_temp = _parts.CalculateDevolutionCustody(IniBalance.Balance.Redeemable, _max_devolution, IsChipsPurchaseWithCashOut);

          // Cancelled credit is the sum of redeemable, promo redeemable and custody tax that the
          // cancellation takes back.
          _cancelled_credit = _result_cancellation + _cancelled_promo_redeemable + _tax_on_cancellation_temp;

          // The devolution cap left after cancellation subtracts the whole cancelled credit, or
          // only the redeemable part when prize coupons or terminal draws are enabled. It never
          // drops below 0. Example: cap 200 and credit 111.11 leave 88.89.
          if (!_parts.PrizeCouponEnabled && !Misc.IsTerminalDrawEnabled())
          {
            _cancelled_credit_temporal = Math.Max(0, _max_devolution - _cancelled_credit);
          }
          else
          {
            _cancelled_credit_temporal = Math.Max(0, _max_devolution - _result_cancellation);
          }

          _balance_rest = new MultiPromos.AccountBalance(_balance);

          _balance_rest.Redeemable -= _result_cancellation;
          _promo_redeemable_to_deduct = _cancelled_promo_redeemable;

          // With pending terminal-draw recharges (and no chips purchase), the pending amount is
          // left out of the promo-redeemable deduction.
          if (!IsChipsPurchaseWithCashOut && _check_pending_terminal_draws_recharges)
          {
            _promo_redeemable_to_deduct = _cancelled_promo_redeemable - Misc.Common_GetPendingAmountTerminalDrawsRecharges(CardData.AccountId, Trx);
          }

          _balance_rest.PromoRedeemable -= _promo_redeemable_to_deduct;
          _balance_rest.PromoNotRedeemable -= 0;

          // If any part of the trial balance would go negative, the cancellation is abandoned:
          // zero credit makes the following steps clear the remaining cancellation figures.
          if (_balance_rest.Redeemable < 0 || _balance_rest.PromoRedeemable < 0 || _balance_rest.PromoNotRedeemable < 0)
          {
            _cancelled_credit = 0;
            _tax_on_cancellation_temp = 0;
          }
        }
      }

      // May have deducted too much ...
      if (_cancelled_credit > 0)
      {
        // Cancellation is kept for a total redeem, or for a partial redeem that asks for at least
        // the cancelled credit. Example: a partial request of 50 against a credit of 111.11 drops
        // it. When it is kept, the reduced balance and cap replace the originals.
        if (CashMode == CASH_MODE.TOTAL_REDEEM ||
            CashMode == CASH_MODE.PARTIAL_REDEEM && AmountToPay >= _cancelled_credit)
        {
          _balance = new MultiPromos.AccountBalance(_balance_rest);
          _max_devolution = _cancelled_credit_temporal;
        }
        else
        {
          _tax_on_cancellation_temp = 0;
          _cancelled_credit = 0;
        }
      }

      // Without cancellation both cancelled amounts are zeroed; with it, the credit is recorded as
      // a deficit that later changes how lost promotions are worked out.
      if (_cancelled_credit <= 0)
      {
        // ... or set to zero if not positive ...
        _result_cancellation = 0;
        _cancelled_promo_redeemable = 0;
      }
      else
      {
        // ... and calculate account deficit (after cash-out cancellation)
        _account_deficit = _cancelled_credit;
      }

      // The custody provision is read fresh from the database into a separate CardData, because
      // the caller's CardData balance was overwritten earlier for this chips purchase.
      if (IsChipsPurchaseWithCashOut && TaxCustody.IsEnabled())
      {
        CardData _auxiliar_carddata = new CardData();
        CardData.DB_CardGetAllData(CardData.AccountId, _auxiliar_carddata, Trx);

        _balance.CustodyProvision = _auxiliar_carddata.AccountBalance.CustodyProvision;
      }

      // Whatever custody provision the balance now holds sets the custody cap for every Compute
      // that follows.
      _parts.MaxDevolutionCustody = _balance.CustodyProvision;

      // This pattern repeats below: when EnableTitoTaxWaiver is true (or here, when taxes are not
      // applied), Compute gets IsApplyTaxes as given; otherwise taxes are forced on.
      ITaxController _taxController = new TaxController(Log.GetLogger());
      if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled) || !IsApplyTaxes)
      {
        // Computing over the whole redeemable balance gives the limits: Devolution + Prize is the
        // gross amount available, and TotalPayable is the most that can be handed out after
        // deductions.
        _parts.Compute(_balance.TotalRedeemable, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut, TicketList);
      }
      else
      {
        _parts.Compute(_balance.TotalRedeemable, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut, TicketList);
      }

      _amount_to_pay_auxiliar = _parts.Devolution + _parts.Prize;
      _max_payable = _parts.TotalPayable;
      _amount_to_pay_auxiliar_local = 0;

      // Amount to do cash out
      if (CashMode == CASH_MODE.TOTAL_REDEEM)
      {
        _amount_to_pay = _amount_to_pay_auxiliar;

        _amount_to_pay_auxiliar_local = _max_payable;

        if (!IsChipsPurchaseWithCashOut)
        {
          // INI CardDeposit Assumption:
          // Shouldn't need to check "CashMode == CASH_MODE.TOTAL_REDEEM" as we are currently in that part of the code.
          // CASH_MODE.TOTAL_REDEEM = Cash must equal the required cash_out exactly.
          if (Misc.IsCardPlayerToCompanyB())
          {
            CashCompanyB.card_deposit = CardData.CardDepositToRedeem(CardData, out CashCompanyB.is_deposit);
            CashCompanyA.is_deposit = false;
          }
          else
          {
            CashCompanyA.card_deposit = CardData.CardDepositToRedeem(CardData, out CashCompanyA.is_deposit);
            CashCompanyB.is_deposit = false;
          }
          // END CardDeposit Assumption:
        }
      }
      else // CASH_MODE.PARTIAL_REDEEM
      {
        // Partial redeem aims at the requested amount minus any cancelled credit, never below 0.
        // Example: 300 requested with 111.11 cancelled aims at 188.89.
        _amount_to_pay_auxiliar_local = Math.Max(0, AmountToPay - _cancelled_credit);
        _amount_to_pay = _amount_to_pay_auxiliar;

        // Manual redeem of multiple buckets ignores the requested amount and aims at the full
        // maximum payable, rounded to cents.
        if (operationCode == OperationCode.PLAYSESSION_MULTIPLE_BUCKETS_MANUAL_REDEEM)
        {
          _amount_to_pay_auxiliar_local = _max_payable;

          _amount_to_pay_auxiliar_local = Math.Round(_amount_to_pay_auxiliar_local, 2, MidpointRounding.AwayFromZero);
        }
        // If it's CHIPS_PURCHASE_WITH_CASH_OUT don't allow greater than payable
        if (IsChipsPurchaseWithCashOut && _amount_to_pay_auxiliar_local > _max_payable)
        {
          _amount_to_pay_auxiliar_local = _max_payable;
        }
      }

      // In TITO mode with gross cancelled credits enabled and taxes applied, the target is also
      // capped at the maximum payable.
      if ((Common.TITO.Utils.IsTitoMode() && Misc.IsTITOCanceledCreditsGrossAmountEnabled()) && IsApplyTaxes && _amount_to_pay_auxiliar_local > _max_payable)
      {
        _amount_to_pay_auxiliar_local = _max_payable;
      }

      // ADMIN diff MIN and MAX amounts to pay
      if (!_check_pending_terminal_draws_recharges)
      {
        if (_amount_to_pay_auxiliar_local < 0 ||
             (_amount_to_pay_auxiliar_local > _max_payable && !_parts.IsPromotionWithTaxes))
        {
          Log.Warning(String.Format("CalculateCashAmountWork: Incorrect amount to pay: Amount to pay = {0} / Max payable = {1}",
                                    _amount_to_pay_auxiliar_local, _max_payable));

          return false;
        }
      }

      // Check for partial cash-out
      Int64 _cents_to_pay;
      // The target in cents must be a multiple of the rounding step. Example: a step of 100 with
      // 188.89 gives 18889 % 100 = 89, so the amount is refused.
      _cents_to_pay = (Int64)(Math.Round(_amount_to_pay_auxiliar_local, 2, MidpointRounding.AwayFromZero) * 100);

      if ((_cents_to_pay % _parts.RoundToCents) != 0)
      {
        Log.Error(String.Format("CalculateCashAmountWork: Incorrect cents to pay: Cents to pay = {0} / RoundToCents = {1}",
                                _cents_to_pay, _parts.RoundToCents));
        return false;
      }

      Int32 _iterations;
      _iterations = 0;

      // If the cash out is not possible with the full amount, we try to decrease it
      if (_max_payable <= 0)
      {
        _amount_to_pay = _amount_to_pay_auxiliar;
      }
      else
      {
        if (_parts.IsPromotionWithTaxes)
        {
          _amount_to_pay = _amount_to_pay_auxiliar_local;
        }
        else
        {
          _amount_to_pay = Math.Round(_amount_to_pay_auxiliar * _amount_to_pay_auxiliar_local / _max_payable, 2, MidpointRounding.AwayFromZero);
        }

        _amount_to_pay = Math.Min(_amount_to_pay, _amount_to_pay_auxiliar);
      }

      if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled))
      {
        _parts.Compute(_amount_to_pay, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
      }
      else
      {
        // In this branch a promotion with taxes replaces the target with whatever TotalPayable
        // this guess produces, so the search below accepts that amount.
        _parts.Compute(_amount_to_pay, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
        // This patch could change the payable amount without notice. We return the payable amount.
        // This patch produces an increment of the cash taxed.
        if (_parts.IsPromotionWithTaxes)
        {
          _amount_to_pay_auxiliar_local = _parts.TotalPayable;
        }
      }

      // The first search step is how far the guess's payable is from the target, at least one
      // cent. Example: payable 149.20 against 150 gives 0.80.
      _promo_min_amount_payable = Math.Round(Math.Abs(_parts.TotalPayable - (Decimal)_amount_to_pay_auxiliar_local), 2, MidpointRounding.AwayFromZero);
      _promo_min_amount_payable = Math.Max((Decimal)0.01, _promo_min_amount_payable);

      // Limits the search to at least 100 rounds, or one per cent of the guess if larger. Example:
      // 187.50 allows 18750. Rounds are counted only once the step is down to one cent.
      Int64 _max_iterations = Math.Max(100, (Int64)(_amount_to_pay * 100));

      // A chips purchase skips the search and keeps the first guess.
      while ((_iterations < _max_iterations) && !IsChipsPurchaseWithCashOut)
      {
        if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled))
        {
          _parts.Compute(_amount_to_pay, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
        }
        else
        {
          _parts.Compute(_amount_to_pay, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
        }


        //
        // Look if the current amount to pay has been reached ...
        if ((_parts.TotalPayable == _amount_to_pay_auxiliar_local))
        {
          if (_amount_to_pay_auxiliar_local >= _max_payable)
          {
            break;
          }

          // If we are not trying to reach the maximum amount,
          // we decrease the amount in cents while the amount to pay is still reached
          // For example 
          // if 105.67 can be paid with tax on another type of device we will try 105, 104 and so until we approach 
          // the amount to be payable with the income of the promotion
          // The purpose is to get a Devolution, Prize less than the maximum
          while (_amount_to_pay > 0)
          {
            if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled))
            {
              _parts.Compute(_amount_to_pay - 0.01m, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
            }
            else
            {
              _parts.Compute(_amount_to_pay - 0.01m, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
            }
            if (_parts.TotalPayable == _amount_to_pay_auxiliar_local)
            {
              _amount_to_pay -= 0.01m;
            }
            else
            {
              if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled))
              {
                _parts.Compute(_amount_to_pay, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
              }
              else
              {
                _parts.Compute(_amount_to_pay, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
              }
              break;
            }
          }

          // If we can add cents to what we owe so that we get the maximum
          // if we can round we do it giving preference to the greater amount
          // Reason for the change, if we were owed 100 we could only owe 90 that we give 100 (decimal rounding 10)
          // but it is possible that yes we can give 100.1 or 100.2 so that the rounding is 0.09 because the profit
          // with these amounts is lower
          if (_parts.RoundToCents > 1 && _parts.DecimalRounding != 0)
          {
            Decimal _best_amount = _amount_to_pay;
            Decimal _best_extra = Math.Abs(_parts.DecimalRounding);
            Decimal _decimal;
            //If we extend cents to 1 to 100
            for (_decimal = _amount_to_pay + 0.01m; _decimal <= _amount_to_pay_auxiliar; _decimal += 0.01m)
            {
              // The upward scan always passes true for the taxes flag, whatever the waiver says.
              _parts.Compute(_decimal, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);

              if (_parts.TotalPayable != _amount_to_pay_auxiliar_local)
              {
                break;
              }

              if (Math.Abs(_parts.DecimalRounding) < _best_extra)
              {
                _best_amount = _decimal;
                _best_extra = Math.Abs(_parts.DecimalRounding);

                // nothing better than 0 extra ...
                if (_best_extra == 0)
                {
                  break;
                }
              }
            }

            // Both branches leave the search loop holding the best amount; only the waiver branch
            // recomputes with IsApplyTaxes as given.
            _amount_to_pay = _best_amount;

            if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled))
            {
              _parts.Compute(_amount_to_pay, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
              break;
            }
            _parts.Compute(_amount_to_pay, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
          }
          break;
        }

        // Look for best minimum payable amount ...
        _promo_min_amount_payable = Math.Round(_promo_min_amount_payable / 2, 2, MidpointRounding.AwayFromZero);
        _promo_min_amount_payable = Math.Max((Decimal)0.01, _promo_min_amount_payable);

        if (_promo_min_amount_payable == 0.01m)
        {
          ++_iterations;
        }

        if (_parts.TotalPayable > _amount_to_pay_auxiliar_local)
        {
          _amount_to_pay -= _promo_min_amount_payable;
        }
        else
        {
          _amount_to_pay += _promo_min_amount_payable;
        }

        // The guess stays between zero and the gross amount and is rounded to cents after every
        // move.
        _amount_to_pay = Math.Max(0, Math.Min(_amount_to_pay, _amount_to_pay_auxiliar));
        _amount_to_pay = Math.Round(_amount_to_pay, 2, MidpointRounding.AwayFromZero);

      } // while

      // If all amount is requested for cash out, recalculate it
      if (_amount_to_pay_auxiliar_local == _max_payable && !IsChipsPurchaseWithCashOut)
      {
        _eff_cash_mode = CASH_MODE.TOTAL_REDEEM;
        _amount_to_pay = _amount_to_pay_auxiliar;
      }

      // Calculate the final Devolution and Prize ...
      if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled) || !IsApplyTaxes)
      {
        // A ticket payment drops the devolution cap to zero, but only in this branch of the final
        // calculation.
        if (IsTicketPayment)
        {
          _max_devolution = 0;
        }
        _parts.Compute(_amount_to_pay, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut, TicketList);
      }
      else
      {
        // With taxes forced on, the final payable amount must equal the target to the cent; any
        // difference is refused, except for manual redeem of multiple buckets.
        _parts.Compute(_amount_to_pay, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut, TicketList);
        Decimal _calculated_amount;
        decimal _amount_recorded_to_redeem;
        _calculated_amount = Math.Round(_parts.TotalPayable, 2, MidpointRounding.AwayFromZero);
        _amount_recorded_to_redeem = Math.Round(_amount_to_pay_auxiliar_local, 2, MidpointRounding.AwayFromZero);
        if (operationCode != OperationCode.PLAYSESSION_MULTIPLE_BUCKETS_MANUAL_REDEEM && _calculated_amount != _amount_recorded_to_redeem)
        {
          Log.Error(String.Format("CalculateCashAmountWork: Diference in BD: TotalPayable = {0} / Amount_to_pay = {1}",
                                         _calculated_amount, _amount_recorded_to_redeem));
          return false;
        }
      }

      // Amount to return to user ...
      _amount_to_pay_auxiliar = _amount_to_pay;

      // A negative gross amount is refused.
      if (_amount_to_pay_auxiliar < 0)
      {
        Log.Warning("CalculateCashAmountWork: Nothing to substract");
        return false;
      }

      // Deduct player balance ...
      Boolean _do_all_redeem;
      // Passed to the promotion query as 0 with no cancellation deficit, 1 with a deficit on a
      // partial redeem, and -1 with a deficit once the operation counts as a total redeem.
      Int32 _add_account_non_redeemable;

      _do_all_redeem = false;
      _add_account_non_redeemable = 0;
      if (_account_deficit > 0)
      {
        _add_account_non_redeemable = 1;
        if (_eff_cash_mode == CASH_MODE.TOTAL_REDEEM)
        {
          _add_account_non_redeemable = -1;
        }
      }

      // Refunding a card deposit always asks for every promotion to be cancelled, unless the
      // operation is a chips purchase.
      if (CashCompanyA.is_deposit || CashCompanyB.is_deposit)
      {
        _do_all_redeem = true;
      }

      Int32 _cancel_all_promo;
      // Reads the cancel-all-promotions setting for the mode the caller asked for, not the
      // effective mode. A value that is missing or not an integer counts as 1, meaning cancel all.
      switch (CashMode)
      {
        case CASH_MODE.PARTIAL_REDEEM:
          if (!Int32.TryParse(GeneralParam.Value("Cashier.PartialRedeem", "CancelAllPromotions"), out _cancel_all_promo))
          {
            _cancel_all_promo = 1;
          }

          break;
        case CASH_MODE.TOTAL_REDEEM:
        default:
          if (!Int32.TryParse(GeneralParam.Value("Cashier.TotalRedeem", "CancelAllPromotions"), out _cancel_all_promo))
          {
            _cancel_all_promo = 1;
          }

          break;
      } // Case (_cash_mode)

      // A chips purchase never cancels all promotions, whatever the deposit or setting says.
      _do_all_redeem = (_do_all_redeem || (_cancel_all_promo != 0)) && !IsChipsPurchaseWithCashOut;

      // Fills the balance lost through promotions and the table of lost promotions; a failure here
      // refuses the whole cash-out.
      if (!CardData.GetPromotionsToBeCancelledDueToRedeem(CardData.AccountId, _add_account_non_redeemable, CardData.Cancellable.Operations, _do_all_redeem, false
                                                        , out _result_promo_balance, out _result_lost_promotions
                                                        , Trx, BuffetKeepPromotions))
      {
        return false;
      }

      // When a cancellation was applied, its promo-redeemable part is added as an extra
      // lost-promotion row under the CASH_IN_TAX promotion and added to the lost balance.
      if (_cancelled_credit > 0)
      {
        MultiPromos.AccountBalance _balance_cancelled_credit = new MultiPromos.AccountBalance(0, _cancelled_promo_redeemable, 0);

        AccountPromotion _account_promotion;

        // If the CASH_IN_TAX promotion cannot be read, the cash-out is refused.
        if (!Promotion.ReadPromotionData(Trx, PROMOTION_TYPE.CASH_IN_TAX, out _account_promotion))
        {
          return false;
        }

        // Add deducted PromoRedeemable Promotion. Will be cancelled from cage
        DataRow _promo_return;
        _promo_return = _result_lost_promotions.NewRow();

        // Unique id -1 marks a row that comes from no existing account promotion.
        _promo_return["ACP_UNIQUE_ID"] = -1;
        _promo_return["ACP_ACCOUNT_ID"] = CardData.AccountId;
        _promo_return["ACP_BALANCE"] = _balance_cancelled_credit.PromoRedeemable;
        _promo_return["ACP_CREDIT_TYPE"] = _account_promotion.credit_type;
        _promo_return["ACP_PROMO_NAME"] = _account_promotion.Name;
        _promo_return["ACP_PROMO_TYPE"] = _account_promotion.type;
        _promo_return["ACP_PROMO_ID"] = _account_promotion.Id;
        _promo_return["ACP_ACTIVATION"] = WGDB.Now;
        _result_lost_promotions.Rows.Add(_promo_return);
        // Accepting changes leaves the added row in the Unchanged state rather than Added.
        _promo_return.AcceptChanges();

        _result_promo_balance.Balance += _balance_cancelled_credit;
      }

      // Unlike the earlier final calculation, not applying taxes does not select the first branch
      // here. Without the waiver, the parts used for the company figures below are computed with
      // taxes on.
      if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled))
      {
        _parts.Compute(_amount_to_pay, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut, TicketList);
      }
      else
      {
        _parts.Compute(_amount_to_pay, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut, TicketList);
      }

      // The gross amount is taken first from promo redeemable, then from redeemable. Example:
      // 187.90 against promo 20 and redeemable 300 leaves 0 and 132.10.
      _amount_to_pay = Math.Max(0, Math.Min(_balance.PromoRedeemable, _amount_to_pay_auxiliar));
      FinBalance.Balance.PromoRedeemable = _balance.PromoRedeemable - _amount_to_pay;
      _amount_to_pay_auxiliar -= _amount_to_pay;

      _amount_to_pay = Math.Max(0, Math.Min(_balance.Redeemable, _amount_to_pay_auxiliar));
      FinBalance.Balance.Redeemable = _balance.Redeemable - _amount_to_pay;
      _amount_to_pay_auxiliar -= _amount_to_pay;

      // Anything left unpaid means the balance cannot cover the gross amount, so the cash-out is
      // refused.
      if (_amount_to_pay_auxiliar != 0)
      {
        return false;
      }

      // With KeepNotRedeemable and a promotion with taxes, the account keeps all its
      // non-redeemable balance. Otherwise it loses what the promotion query reports, limited to
      // what the account holds.
      if (KeepNotRedeemable && _parts.IsPromotionWithTaxes)
      {
        _result_promo_balance.Balance.PromoNotRedeemable = Math.Max(_balance.PromoNotRedeemable, _result_promo_balance.Balance.PromoNotRedeemable);
        FinBalance.Balance.PromoNotRedeemable = _balance.PromoNotRedeemable;
      }
      else
      {
        _result_promo_balance.Balance.PromoNotRedeemable = Math.Max(0, Math.Min(_balance.PromoNotRedeemable, _result_promo_balance.Balance.PromoNotRedeemable));
        FinBalance.Balance.PromoNotRedeemable = _balance.PromoNotRedeemable - _result_promo_balance.Balance.PromoNotRedeemable;
      }

      // Lost promo redeemable is at least the cancelled part. The final balance adds the cancelled
      // part back before subtracting the loss, so it is not counted twice.
      _result_promo_balance.Balance.PromoRedeemable = Math.Max(_cancelled_promo_redeemable, Math.Min(_balance.PromoRedeemable, _result_promo_balance.Balance.PromoRedeemable));
      FinBalance.Balance.PromoRedeemable = _cancelled_promo_redeemable + FinBalance.Balance.PromoRedeemable - _result_promo_balance.Balance.PromoRedeemable;

      // Lost points are limited to between zero and the initial points; the rest remain.
      _result_promo_balance.Points = Math.Max(0, Math.Min(IniBalance.Points, _result_promo_balance.Points));
      FinBalance.Points = IniBalance.Points - _result_promo_balance.Points;

      // Calculate Information of Split One
      CashCompanyA.total_cash_in = _max_devolution;
      // Company A reports the devolution cap, the redeemable cancellation, its percentage share of
      // devolution and the whole prize. Example: devolution 150 at 60 percent gives 90.
      CashCompanyA.cancellation = _result_cancellation;
      CashCompanyA.devolution = Math.Round(_parts.Devolution * Splits.CompanyA.DevolutionPct / 100, 2, MidpointRounding.AwayFromZero);
      CashCompanyA.prize = _parts.Prize;

      // Tax names are always copied. Amounts are copied when taxes apply or the waiver is off, and
      // a percentage is shown only when its tax amount is non-zero.
      if (!_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(IsParamEnabled) || IsApplyTaxes)
      {
        CashCompanyA.tax1_name = _parts.Tax1.TaxName;
        CashCompanyA.tax2_name = _parts.Tax2.TaxName;
        CashCompanyA.tax3_name = _parts.Tax3.TaxName;
        if (IsApplyTaxes || !_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
        {
          CashCompanyA.tax1 = _parts.Tax1.TaxAmount;
          CashCompanyA.tax2 = _parts.Tax2.TaxAmount;
          CashCompanyA.tax3 = _parts.Tax3.TaxAmount;
        }
        else
        {
          CashCompanyA.tax1 = 0;
          CashCompanyA.tax2 = 0;
          CashCompanyA.tax3 = 0;
        }
        CashCompanyA.tax1_pct = _parts.Tax1.TaxAmount == 0 ? 0 : _parts.Tax1.TaxPct;
        CashCompanyA.tax2_pct = _parts.Tax2.TaxAmount == 0 ? 0 : _parts.Tax2.TaxPct;
        CashCompanyA.tax3_pct = _parts.Tax3.TaxAmount == 0 ? 0 : _parts.Tax3.TaxPct;

        // Tax Return
        CashCompanyA.tax_return_enabled = _parts.TaxReturnMode != TaxReturnMode.None;
        CashCompanyA.tax_return = _parts.TaxReturn;
      }
      else
      {
        // With the waiver on and taxes not applied, taxes, percentages and tax return are all
        // reported as zero.
        CashCompanyA.tax1_name = _parts.Tax1.TaxName;
        CashCompanyA.tax2_name = _parts.Tax2.TaxName;
        CashCompanyA.tax3_name = _parts.Tax3.TaxName;
        CashCompanyA.tax1_pct = 0;
        CashCompanyA.tax2_pct = 0;
        CashCompanyA.tax3_pct = 0;
        CashCompanyA.tax1 = 0;
        CashCompanyA.tax2 = 0;
        CashCompanyA.tax3 = 0;

        CashCompanyA.tax_return_enabled = false;
        CashCompanyA.tax_return = 0;
      }

      CashCompanyA.decimal_rounding_enabled = _parts.DecimalRoundingEnabled;
      CashCompanyA.decimal_rounding = _parts.DecimalRounding;

      // Custody tax from the cancellation, when there is any, takes the place of the custody
      // figure from the parts.
      if (_tax_on_cancellation_temp > 0)
      {
        CashCompanyA.DevolutionCustody = _tax_on_cancellation_temp;
      }
      else
      {
        CashCompanyA.DevolutionCustody = _parts.DevolutionCustody;
      }

      CashCompanyA.lost_balance = _result_promo_balance;
      CashCompanyA.lost_promotions = _result_lost_promotions;

      CashCompanyA.cancelled_promo_redeemable = _cancelled_promo_redeemable;

      // Calculate Information of Split Two ...
      CashCompanyB.total_cash_in = 0;
      // Company B receives the remainder of the devolution, so the two shares add up to the full
      // devolution, plus the promo-redeemable cancellation and the service charges.
      CashCompanyB.cancellation = _cancelled_promo_redeemable;
      CashCompanyB.devolution = _parts.Devolution - CashCompanyA.devolution;
      CashCompanyB.cancellable_operations = CardData.Cancellable.Operations;
      // Added total not played recharge, service charge cancellable operations
      CashCompanyB.not_played_recharge = CardData.Cancellable.TotalNotPlayedRecharge;
      CashCompanyB.service_charge = _parts.ServiceCharge;
      // Calculate service charge on refund
      CashCompanyB.service_charge_on_refund = _parts.ServiceChargeOnRefund;
      // Calculate service charge on prize
      CashCompanyB.service_charge_on_prize = _parts.ServiceChargeOnPrize;

      // Fill all information in CASH_REDEEM_TOTAL structure ...
      CashRedeemAB = CashCompanyA;
      // The combined deposit amount comes from A when A refunds the deposit, otherwise from B.
      CashRedeemAB.is_deposit = CashCompanyA.is_deposit || CashCompanyB.is_deposit;
      CashRedeemAB.card_deposit = CashCompanyA.is_deposit ? CashCompanyA.card_deposit : CashCompanyB.card_deposit;

      // Calculate sum of split 1 and split 2 to summarize all info in one structure
      CashRedeemAB.total_cash_in = CashCompanyA.total_cash_in + CashCompanyB.total_cash_in;
      // The combined figures add A and B; service charges come only from B, and taxes and tax
      // return only from A.
      CashRedeemAB.cancellation = CashCompanyA.cancellation + CashCompanyB.cancellation;
      CashRedeemAB.devolution = CashCompanyA.devolution + CashCompanyB.devolution;
      CashRedeemAB.service_charge = CashCompanyB.service_charge;
      // Add service charge on refund
      CashRedeemAB.service_charge_on_refund = CashCompanyB.service_charge_on_refund;
      // Add service charge on prize
      CashRedeemAB.service_charge_on_prize = CashCompanyB.service_charge_on_prize;
      CashRedeemAB.prize = CashCompanyA.prize + CashCompanyB.prize;

      CashRedeemAB.tax1_name = CashCompanyA.tax1_name;
      CashRedeemAB.tax2_name = CashCompanyA.tax2_name;
      CashRedeemAB.tax3_name = CashCompanyA.tax3_name;
      CashRedeemAB.tax1_pct = CashCompanyA.tax1_pct;
      CashRedeemAB.tax2_pct = CashCompanyA.tax2_pct;
      CashRedeemAB.tax3_pct = CashCompanyA.tax3_pct;
      CashRedeemAB.tax1 = CashCompanyA.tax1;
      CashRedeemAB.tax2 = CashCompanyA.tax2;
      CashRedeemAB.tax3 = CashCompanyA.tax3;

      // Tax Return
      CashRedeemAB.tax_return_enabled = CashCompanyA.tax_return_enabled;
      CashRedeemAB.tax_return = CashCompanyA.tax_return;

      return true;
    }

    /// <summary>
    /// Ticket-payment entry point: Parts is null, KeepNotRedeemable is false, and the ticket list
    /// and IsTicketPayment flag are passed on to the final calculation.
    /// </summary>
    public Boolean CalculateCashAmountTicketPayment(CASH_MODE CashMode,
                                         TypeSplitsDto Splits,
                                         MultiPromos.PromoBalance IniBalance,
                                         Currency AmountToPay,
                                         Boolean IsChipsPurchaseWithCashOut,
                                         Boolean IsApplyTaxes,
                                         Boolean IsParamEnabled,
                                         Boolean IsTicketPayment,
                                         CardData CardData,
                                         List<VoucherValidationNumber> TicketList,
                                         out MultiPromos.PromoBalance FinBalance,
                                         out TYPE_CASH_REDEEM CashRedeemAB,
                                         out TYPE_CASH_REDEEM CashCompanyA,
                                         out TYPE_CASH_REDEEM CashCompanyB)
    {
      return this.CalculateCashAmountWork(CashMode, Splits, IniBalance, AmountToPay, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsParamEnabled
                                        , IsTicketPayment, CardData, null, false, TicketList, out FinBalance, out CashRedeemAB,
                                          out CashCompanyA, out CashCompanyB);
    }

  }
}
