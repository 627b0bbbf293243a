//------------------------------------------------------------------------------
// MODULE NAME:   CashAmount.cs
// DESCRIPTION:   This module is mainly made from the legacy cashier and the refactoring of the functions
//                of CashierBusinessLogic.cs file. 
//                This class will calculate the amounts and especify the values the GUI show in the fields.
//                Main purpose :
//                   - Check the correct value of each concept taking in count the parameters specifications:
//                    Splits, Taxes, Promotions, ...
//                   - Round the value if needed. 
//------------------------------------------------------------------------------

using System;
using System.Data;
using WELVOLIA.Common;
using WELVOLIA.Entrances.BlackList.Model;

namespace WELVOLIA.Common
{
  public class CashAmount
  {
    /// <summary>
    /// Shortest entry point: passes false for chips purchase with cash out and for the enabled
    /// param, and reaches the worker through the overload that adds the default tax type.
    /// </summary>
    public Boolean CalculateCashAmount(CASH_MODE CashMode
                                     , TYPE_SPLITS Splits
                                     , MultiPromos.PromoBalance IniBalance
                                     , Currency AmountToCash
                                     , Boolean IsApplyTaxes
                                     , CardData CardData
                                     , out MultiPromos.PromoBalance FinBalance
                                     , out TYPE_CASH_REDEEM CashRedeemAB
                                     , out TYPE_CASH_REDEEM CashCompanyA
                                     , out TYPE_CASH_REDEEM CashCompanyB)
    {
      return CalculateCashAmount(CashMode, Splits, IniBalance, AmountToCash, false, IsApplyTaxes, false, CardData, out FinBalance, out CashRedeemAB, out CashCompanyA, out CashCompanyB);
    } // CalculateCashAmount

    /// <summary>
    /// Entry point for redeems that carry an operation code. The partial-redeem switch is skipped
    /// for prize payout operations. Apply-taxes and KeepNotRedeemable are always true here, so the
    /// worker keeps the not-redeemable promo balance on the account whenever the parts report
    /// promotion with taxes.
    /// </summary>
    public Boolean CalculateCashAmountWithRedeemableTaxes(CASH_MODE CashMode
                                                        , TYPE_SPLITS Splits
                                                        , MultiPromos.PromoBalance IniBalance
                                                        , Currency AmountToCash
                                                        , Boolean IsChipsPurchaseWithCashOut
                                                        , Boolean IsEnabledParam
                                                        , CardData CardData
                                                        , OperationCode OpCode
                                                        , out MultiPromos.PromoBalance FinBalance
                                                        , out TYPE_CASH_REDEEM CashRedeemAB
                                                        , out TYPE_CASH_REDEEM CashCompanyA
                                                        , out TYPE_CASH_REDEEM CashCompanyB)
    {
      // Check if PARTIAL_REDEEM is disabled
      if (CashMode == CASH_MODE.PARTIAL_REDEEM && OpCode != OperationCode.PRIZE_PAYOUT_AND_RECHARGE
                                               && OpCode != OperationCode.PRIZE_PAYOUT)
      {
        // Every out parameter gets an empty value before the early return, as C# requires. The
        // false result is the same one the worker gives for a calculation failure, so callers
        // cannot tell the two apart from the result alone.
        if (GeneralParam.GetBoolean("Cashier", "PartialRedeem.Disabled"))
        {
          FinBalance = MultiPromos.PromoBalance.Zero;
          CashRedeemAB = new TYPE_CASH_REDEEM();
          CashCompanyA = new TYPE_CASH_REDEEM();
          CashCompanyB = new TYPE_CASH_REDEEM();
          return false;
        }
      }

      DevolutionPrizeParts Parts;

      // Built here rather than in the worker so that the operation code reaches the parts object;
      // the worker uses any non-null Parts as given.
      Parts = new DevolutionPrizeParts(IsChipsPurchaseWithCashOut, OpCode);

      return CalculateCashAmountWork(CashMode
                                    , Splits
                                    , IniBalance
                                    , AmountToCash
                                    , IsChipsPurchaseWithCashOut
                                    , true
                                    , IsEnabledParam
                                    , false
                                    , CardData
                                    , Parts
                                    , true
                                    , out FinBalance
                                    , out CashRedeemAB
                                    , out CashCompanyA
                                    , out CashCompanyB);
    } // CalculateCashAmount

    /// <summary>
    /// Adds TaxType TAX_DEFAULT and forwards the call unchanged.
    /// </summary>
    public Boolean CalculateCashAmount(CASH_MODE CashMode
                                    , TYPE_SPLITS Splits
                                    , MultiPromos.PromoBalance IniBalance
                                    , Currency AmountToCash
                                    , Boolean IsChipsPurchaseWithCashOut
                                    , Boolean IsApplyTaxes
                                    , Boolean IsEnabledParam
                                    , CardData CardData
                                    , out MultiPromos.PromoBalance FinBalance
                                    , out TYPE_CASH_REDEEM CashRedeemAB
                                    , out TYPE_CASH_REDEEM CashCompanyA
                                    , out TYPE_CASH_REDEEM CashCompanyB)
    {
      return CalculateCashAmount(CashMode, Splits, IniBalance, AmountToCash, IsChipsPurchaseWithCashOut, IsApplyTaxes, IsEnabledParam, CardData, CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT,
                                  out FinBalance, out CashRedeemAB, out CashCompanyA, out CashCompanyB);      
    }

    /// <summary>
    /// General entry point. It also accepts C2GO partial redeem, which has its own disable switch
    /// in general params and is then handled as a plain partial redeem.
    /// </summary>
    public Boolean CalculateCashAmount(CASH_MODE CashMode
                                    , TYPE_SPLITS Splits
                                    , MultiPromos.PromoBalance IniBalance
                                    , Currency AmountToCash
                                    , Boolean IsChipsPurchaseWithCashOut
                                    , Boolean IsApplyTaxes
                                    , Boolean IsEnabledParam
                                    , CardData CardData
                                    , CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType
                                    , out MultiPromos.PromoBalance FinBalance
                                    , out TYPE_CASH_REDEEM CashRedeemAB
                                    , out TYPE_CASH_REDEEM CashCompanyA
                                    , out TYPE_CASH_REDEEM CashCompanyB)
    {
      Boolean _apply_taxes;

      _apply_taxes = false;

      // Check if PARTIAL_REDEEM is disabled
      if (CashMode == CASH_MODE.PARTIAL_REDEEM)
      {
        if (GeneralParam.GetBoolean("Cashier", "PartialRedeem.Disabled"))
        {
          FinBalance = MultiPromos.PromoBalance.Zero;
          CashRedeemAB = new TYPE_CASH_REDEEM();
          CashCompanyA = new TYPE_CASH_REDEEM();
          CashCompanyB = new TYPE_CASH_REDEEM();
          return false;
        }
      }

      // Check if C2GO_PARTIAL_REDEEM is disabled
      if (CashMode == CASH_MODE.C2GO_PARTIAL_REDEEM)
      {
        if (GeneralParam.GetBoolean("Cashier", "C2GO.PartialRedeem.Disabled"))
        {
          FinBalance = MultiPromos.PromoBalance.Zero;
          CashRedeemAB = new TYPE_CASH_REDEEM();
          CashCompanyA = new TYPE_CASH_REDEEM();
          CashCompanyB = new TYPE_CASH_REDEEM();
          return false;
        }

        // Rewritten only after the C2GO switch has been checked, so the worker never sees
        // C2GO_PARTIAL_REDEEM, and the plain PartialRedeem.Disabled switch is never consulted for
        // it.
        CashMode = CASH_MODE.PARTIAL_REDEEM;
      }

      // Apply the taxes in the calculate.
      if (IsApplyTaxes)
      {
        _apply_taxes = true;
      }

      // Passing null Parts makes the worker build its own parts from TaxType. _apply_taxes equals
      // IsApplyTaxes and goes in as KeepNotRedeemable, so applying taxes also lets the
      // not-redeemable promo balance stay when the parts report promotion with taxes.
      return CalculateCashAmountWork(CashMode
                                  , Splits
                                  , IniBalance
                                  , AmountToCash
                                  , IsChipsPurchaseWithCashOut
                                  , IsApplyTaxes
                                  , IsEnabledParam
                                  , false
                                  , CardData
                                  , null
                                  , _apply_taxes
                                  , TaxType
                                  , out FinBalance
                                  , out CashRedeemAB
                                  , out CashCompanyA
                                  , out CashCompanyB);
    } // CalculateCashAmount

    /// <summary>
    /// Calculates ErrorMessages depending of the pameters above.
    /// </summary>
    /// <param name="TotalRedeemable"></param>
    /// <param name="VoucherAmount"></param>
    /// <param name="CardData"></param>
    /// <param name="StrWarning"></param>
    public void CalculateCashAmount_GetErrorMessage(Decimal TotalRedeemable, Currency VoucherAmount, CardData CardData, out String StrWarning)
    {
      // Same check with chips purchase with cash out set to false.
      CalculateCashAmount_GetErrorMessage(TotalRedeemable, VoucherAmount, false, CardData, out StrWarning);
    }

    /// <summary>
    /// Calculates ErrorMessages depending of the pameters above.
    /// </summary>
    /// <param name="TotalRedeemable"></param>
    /// <param name="VoucherAmount"></param>
    /// <param name="IsChipsPurchaseWithCashOut"></param>
    /// <param name="CardData"></param>
    /// <param name="StrWarning"></param>
    public void CalculateCashAmount_GetErrorMessage(Decimal TotalRedeemable, Currency VoucherAmount, Boolean IsChipsPurchaseWithCashOut, CardData CardData, out String StrWarning)
    {
      DevolutionPrizeParts _parts;

      // The warning starts as the generic error text and is replaced only by the first specific
      // check that matches, so the exceed-payable message wins over the rounding message.
      StrWarning = Resource.String("STR_UC_CARD_USER_MSG_GENERIC_ERROR");

      _parts = new DevolutionPrizeParts(IsChipsPurchaseWithCashOut);

      // Computes the parts over the whole redeemable balance with the card's MaxDevolution and
      // both flags true; TotalPayable is then the most that can be paid.
      _parts.Compute(TotalRedeemable, CardData.MaxDevolution, true, true);

      if (VoucherAmount > _parts.TotalPayable)
      {
        // Amount input exceeds payable.
        StrWarning = Resource.String("STR_FRM_AMOUNT_INPUT_MSG_AMOUNT_EXCEED_PAYABLE");
      }
      else if (_parts.DecimalRoundingEnabled
               && _parts.RoundToCents > 1
               && ((Int64)(VoucherAmount*100)) % _parts.RoundToCents != 0)
      {
        // Reached when decimal rounding is on and the amount in cents is not a multiple of
        // RoundToCents. With RoundToCents 5 and a voucher of 12.37, 1237 % 5 = 2, so this message
        // is chosen. The Int64 cast truncates, so fractions of a cent are dropped before the
        // check.
        StrWarning = Resource.String("STR_FRM_DECIMAL_REEDEM_ERROR");
      }

      // StrWarning is always assigned before this point, so the caller always gets a message
      // string.
      return;
    }//CalculateCashAmount_GetErrorMessage
        
    /// <summary>
    /// Shortest worker overload: every flag is false, no parts object is given, KeepNotRedeemable
    /// is false and the tax type is left to the next overload's default.
    /// </summary>
    public Boolean CalculateCashAmountWork(CASH_MODE CashMode
                                      , TYPE_SPLITS Splits
                                      , MultiPromos.PromoBalance IniBalance
                                      , Currency AmountToPay
                                      , CardData CardData
                                      , out MultiPromos.PromoBalance FinBalance
                                      , out TYPE_CASH_REDEEM CashRedeemAB
                                      , out TYPE_CASH_REDEEM CashCompanyA
                                      , out TYPE_CASH_REDEEM CashCompanyB)
    {
      return CalculateCashAmountWork(CashMode
                                    , Splits
                                    , IniBalance
                                    , AmountToPay
                                    , false
                                    , false
                                    , false
                                    , false
                                    , CardData
                                    , null
                                    , false
                                    , out FinBalance
                                    , out CashRedeemAB
                                    , out CashCompanyA
                                    , out CashCompanyB);
    } // CalculateCashAmount

    /// <summary>
    /// Adds TaxType TAX_DEFAULT and forwards to the full worker.
    /// </summary>
    public Boolean CalculateCashAmountWork(CASH_MODE CashMode
                                      , TYPE_SPLITS Splits
                                      , MultiPromos.PromoBalance IniBalance
                                      , Currency AmountToPay
                                      , Boolean IsChipsPurchaseWithCashOut
                                      , Boolean IsApplyTaxes
                                      , Boolean IsParamEnabled
                                      , Boolean IsTicketPayment
                                      , CardData CardData
                                      , DevolutionPrizeParts Parts
                                      , Boolean KeepNotRedeemable
                                      , out MultiPromos.PromoBalance FinBalance
                                      , out TYPE_CASH_REDEEM CashRedeemAB
                                      , out TYPE_CASH_REDEEM CashCompanyA
                                      , out TYPE_CASH_REDEEM CashCompanyB)
    {
      return CalculateCashAmountWork(CashMode
                                      , Splits
                                      , IniBalance
                                      , AmountToPay
                                      , IsChipsPurchaseWithCashOut
                                      , IsApplyTaxes
                                      , IsParamEnabled
                                      , IsTicketPayment
                                      , CardData
                                      , Parts
                                      , KeepNotRedeemable
                                      , CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT
                                      , out FinBalance
                                      , out CashRedeemAB
                                      , out CashCompanyA
                                      , out CashCompanyB);
    }

    /// <summary>
    /// Full calculation. It returns false, after logging for most cases, when the cash asked is
    /// negative or above the payable, when its cents are not a multiple of RoundToCents, when the
    /// final total differs from the target, when the amount to subtract is negative, when the
    /// lost-promotion or prize-coupon reads fail, or when the balance cannot cover the amount. True
    /// means every out parameter has been filled.
    /// </summary>
    public Boolean CalculateCashAmountWork(CASH_MODE CashMode
                                      , TYPE_SPLITS Splits
                                      , MultiPromos.PromoBalance IniBalance
                                      , Currency AmountToPay
                                      , Boolean IsChipsPurchaseWithCashOut
                                      , Boolean IsApplyTaxes
                                      , Boolean IsParamEnabled
                                      , Boolean IsTicketPayment
                                      , CardData CardData
                                      , DevolutionPrizeParts Parts
                                      , Boolean KeepNotRedeemable
                                      , CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType
                                      , out MultiPromos.PromoBalance FinBalance
                                      , out TYPE_CASH_REDEEM CashRedeemAB
                                      , out TYPE_CASH_REDEEM CashCompanyA
                                      , out TYPE_CASH_REDEEM CashCompanyB)
    {
      Currency _total_payable;
      DevolutionPrizeParts _parts;
      MultiPromos.AccountBalance _current_balance;
      MultiPromos.AccountBalance _iter_balance;
      MultiPromos.PromoBalance _lost_balance;
      DataTable _lost_promotions;
      decimal _payable;
      // Nonzero only when a cancellation was accepted; later it selects the status passed to the
      // lost-promotion query.
      decimal _cancelled_total;
      decimal _amount_to_substract;
      decimal _substract;
      Currency _max_devolution;
      decimal _max_devolution_temp;
      decimal _auxRounding;
      decimal _auxRoundingLast;
      decimal _iterIncrement;
      decimal _totalDevolutionPrize;
      Currency _totalcashin;
      Currency _cancellation;
      decimal _taxBase;
      Currency _cancelled_promo_redeemable;
      decimal _devolution_custody_temp;
      CASH_MODE _cash_mode;
      Int64 _cents_payable;
      // Upper bound on the number of one-cent steps in the search loop below.
      Int64 _max_iter;
      Int32 _iter;


      // Cash mode
      _cash_mode = CashMode;

      // Every accumulator starts at zero so that skipping the cancellation branch leaves no
      // cancellation, tax base or custody.
      _payable = 0;
      _cancelled_total = 0;
      _iter = 0;
      _cents_payable = 0;
      _taxBase = 0;
      _max_devolution_temp = 0;
      _devolution_custody_temp = 0;
      _totalcashin = 0;
      _cancellation = 0;
      _cancelled_promo_redeemable = 0;

      // Created up front so that any early return leaves these outputs assigned.
      CashRedeemAB = new TYPE_CASH_REDEEM();
      CashCompanyA = new TYPE_CASH_REDEEM();
      CashCompanyB = new TYPE_CASH_REDEEM();

      // Need this to separate 'Devolution' and 'Devolution as prize'.
      if (Parts == null)
      {
        // A fresh parts object is needed only when the caller passed none; it takes the tax type
        // passed in.
        _parts = new DevolutionPrizeParts(IsChipsPurchaseWithCashOut, TaxType);
      }
      else
      {
        _parts = Parts;
      }

      // Only cancellable recharges are serviceable to be devolved
      if (Tax.ServiceChageOnlyCancellable)
      {
        // When service charge applies only to cancellable recharges, the parts object receives the
        // not-played total of the card's cancellable recharges.
        _parts.DevolutionOnlyCancellable = CardData.Cancellable.TotalNotPlayedRecharge;
      }

      if (IsChipsPurchaseWithCashOut)
      {
        // For chips purchase with cash out, the caller's CardData is changed: its balance becomes
        // AmountToPay as redeemable only. The maximum devolution for chips is read before that
        // happens.
        _max_devolution = CardData.MaxDevolutionForChips;

        CardData.AccountBalance = new MultiPromos.AccountBalance(AmountToPay, 0, 0);
        CardData.CurrentBalance = AmountToPay;
      }
      else
      {
        _max_devolution = CardData.MaxDevolution;
      }

      Boolean _is_pending_recharge_terminal_draws;
      // Pending terminal-draw recharges force the cancellation branch below even when the
      // cancellable redeemable is zero.
      _is_pending_recharge_terminal_draws = Misc.Common_CheckPendingTerminalDrawsRecharges(CardData.AccountId);

      // Two separate copies of the initial balance: _iter_balance is a trial balance with the
      // cancellation removed, and it replaces _current_balance only if the cancellation is
      // accepted further down.
      _current_balance = new MultiPromos.AccountBalance(IniBalance.Balance);
      _iter_balance = new MultiPromos.AccountBalance(IniBalance.Balance);
      _lost_balance = MultiPromos.PromoBalance.Zero;
      FinBalance = MultiPromos.PromoBalance.Zero;

      // Cancellation Amount & Cash Transaction

      if (CardData.Cancellable.TotalBalance.Redeemable > 0 || _is_pending_recharge_terminal_draws)
      {
        // Cancellation is the redeemable part of the card's cancellable recharges; the B share of
        // those recharges is then derived from it.
        _cancellation = CardData.Cancellable.TotalBalance.Redeemable;
        // We need to apply the same ratio for the Cash-In tax as in the devolution. 
        if (GeneralParam.GetBoolean("Cashier", "CashInTax.AlsoApplyToSplitB"))
        {
          // B's promo redeemable is scaled from the cancellation by the ratio of the two cash-in
          // percentages. With cancellation 100, company B pct 10 and company A pct 90 this gives
          // 100 × 10 / 90 = 11.11.
          _cancelled_promo_redeemable = (Currency)Math.Round((decimal)(_cancellation * (Currency)Splits.company_b.cashin_pct) / Splits.company_a.cashin_pct, 2, MidpointRounding.AwayFromZero);
        }
        else
        {
          // This variant adds the cancellable cash-in tax before scaling, so with a tax of 5 the
          // result is 105 × 10 / 90 = 11.67.
          _cancelled_promo_redeemable = (Currency)Math.Round(((decimal)_cancellation + CardData.Cancellable.TotalCashInTaxAmount) * Splits.company_b.cashin_pct / Splits.company_a.cashin_pct, 2, MidpointRounding.AwayFromZero);
        }
        
        // Bug 23273: Returning card with terminal draws recharges.
        if (Math.Abs((decimal)_cancelled_promo_redeemable - CardData.Cancellable.TotalBalance.PromoRedeemable) <= 0.01m || _is_pending_recharge_terminal_draws)
        {
          // The recorded promo redeemable replaces the computed value when they differ by at most
          // one cent (for example computed 11.11 and recorded 11.12), or when terminal-draw
          // recharges are pending. If neither holds, _taxBase stays zero and the cancellation is
          // dropped below.
          _cancelled_promo_redeemable = CardData.Cancellable.TotalBalance.PromoRedeemable;

          // Devolution Custody comes from the promoballances of the cancellable operations, as we can not be distinguishing when the CustodyProvision has been added separately we will have to accumulate the Custody with the custody from the operation Chips_Purchase_with_cash_out, Chips_Sale_with_cash_out, Chips_Sale_with_cash_out_special, Chips_Sale or Chips_Sale_special.
          _parts.MaxDevolutionCustody = CardData.Cancellable.TotalBalance.CustodyProvision;
          // MaxDevolutionCustody must be set before this call, which works out the custody to
          // return for the cancellation.
          _devolution_custody_temp = _parts.CalculateDevolutionCustody(IniBalance.Balance.Redeemable, _max_devolution, IsChipsPurchaseWithCashOut);

          // Tax base is everything the cancellation gives back, for example 100 + 11.11 + 0
          // custody = 111.11.
          _taxBase = (decimal)_cancellation + (decimal)_cancelled_promo_redeemable + _devolution_custody_temp;

          if (!_parts.PrizeCouponEnabled && !Misc.IsTerminalDrawEnabled())
          {
            // Without prize coupon or terminal draw, the whole tax base uses up the devolution
            // allowance: a max devolution of 150 and a base of 111.11 leave 38.89, floored at 0.
            _max_devolution_temp = Math.Max(0, (decimal)_max_devolution - _taxBase);
          }
          else
          {
            // With prize coupon or terminal draw on, only the cancellation itself is taken from
            // the devolution allowance.
            _max_devolution_temp = Math.Max(0, (decimal)_max_devolution - (decimal)_cancellation);
          }

          _iter_balance = new MultiPromos.AccountBalance(_current_balance);
          // The trial balance loses the cancelled redeemable first; the promo redeemable is taken
          // off next.
          _iter_balance.Redeemable -= _cancellation;

          // Discount pending recharges from terminal draws
          Currency _deposit;

          if (IsChipsPurchaseWithCashOut == false)
          {
            // For an ordinary redeem, the promo amount removed from the trial balance is reduced
            // by the amounts still pending from terminal-draw recharges.
            _deposit = _cancelled_promo_redeemable;
            if (_is_pending_recharge_terminal_draws)
            {
              _deposit = (decimal)_cancelled_promo_redeemable - (decimal)Misc.Common_GetPendingAmountTerminalDrawsRecharges(CardData.AccountId);
            }
            _iter_balance.PromoRedeemable -= (Decimal)_deposit;
          }
          else
          {
            _iter_balance.PromoRedeemable -= _cancelled_promo_redeemable;
          }

          // If any trial bucket goes negative, the account cannot support the cancellation, so
          // base and custody are zeroed and the amounts are cleared below.
          if (_iter_balance.Redeemable < 0 || _iter_balance.PromoRedeemable < 0 || _iter_balance.PromoNotRedeemable < 0)
          {
            _taxBase = 0;
            _devolution_custody_temp = 0;
          }
        }
      }

      if (_taxBase > 0)
      {
        // The cancellation is used for a total redeem, or for a partial redeem that asks at least
        // the tax base. With a base of 111.11, a partial of 200 accepts it and swaps in the trial
        // balance and reduced allowance; a partial of 50 drops it.
        if (_cash_mode == CASH_MODE.TOTAL_REDEEM ||
            (_cash_mode == CASH_MODE.PARTIAL_REDEEM && (decimal)AmountToPay >= _taxBase))
        {
          _current_balance = new MultiPromos.AccountBalance(_iter_balance);
          _max_devolution = (Currency)_max_devolution_temp;
        }
        else
        {
          _devolution_custody_temp = 0;
          _taxBase = 0;
        }
      }

      // If _cancellation = 0 then generate Cash_Desk_Draw is redundant, because nothing has been played and order itself.
      if (_taxBase <= 0)
      {
        // With no tax base the cancellation amounts are cleared, so the A and B outputs report no
        // cancellation.
        _cancellation = 0;
        _cancelled_promo_redeemable = 0;
      }
      else
      {
        // Remembered so that the promotion query below knows a cancellation took place.
        _cancelled_total = _taxBase; // This will be the amount when cancellations
      }

      // Custody provision is reloaded from the account for chips purchase with cash out.
      if (IsChipsPurchaseWithCashOut && TaxCustody.IsEnabled())
      {
        // Reads the account's stored custody provision from the database into a separate CardData,
        // leaving the caller's CardData as set above.
        CardData _card_data = new CardData();
        CardData.DB_CardGetAllData(CardData.AccountId, _card_data);

        _current_balance.CustodyProvision = _card_data.AccountBalance.CustodyProvision;                      
      }

      // The custody limit must be set on the parts before Compute runs.
      _parts.MaxDevolutionCustody = _current_balance.CustodyProvision;

      // Compute the parts.
      if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
      {
        // This first Compute over the whole redeemable balance sets the targets: _payable is
        // devolution plus prize, and _total_payable is what the parts report as payable.
        _parts.Compute(_current_balance.TotalRedeemable, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
      }
      else
      {
        _parts.Compute(_current_balance.TotalRedeemable, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
      }

      // Both values are fixed from this first Compute; later Compute calls change the parts but
      // not these two.
      _payable = (Decimal)_parts.Devolution + (Decimal)_parts.Prize;
      _total_payable = _parts.TotalPayable;
      _totalcashin = 0;

      if (CashMode == CASH_MODE.TOTAL_REDEEM)
      {
        // A total redeem pays the whole payable. The card deposit goes to company B or A depending
        // on Misc.IsCardPlayerToCompanyB, and the other company's deposit flag is cleared.
        _totalDevolutionPrize = _payable;
        _totalcashin = _total_payable;
        if (!IsChipsPurchaseWithCashOut)
        {
          if (WELVOLIA.Common.Misc.IsCardPlayerToCompanyB())
          {
            CashCompanyB.card_deposit = CardData.CardDepositToRedeem(CardData, out CashCompanyB.is_deposit);
            CashCompanyA.is_deposit = false;
          }
          else
          {
            CashCompanyA.card_deposit = CardData.CardDepositToRedeem(CardData, out CashCompanyA.is_deposit);
            CashCompanyB.is_deposit = false;
          }
        }
      }
      else
      {
        // A partial redeem asks for the requested cash less the tax base already covered by the
        // cancellation, floored at 0: 200 − 111.11 = 88.89. Chips purchases are also capped at the
        // total payable.
        _totalcashin = (Currency)Math.Max(0, (decimal)AmountToPay - _taxBase);
        _totalDevolutionPrize = _payable;
        if (IsChipsPurchaseWithCashOut)
        {
          if (_totalcashin > _total_payable)
          {
            _totalcashin = _total_payable;
          }
        }
      }

      // 0 <= _totalcashin <= _total_payable

      if (_totalcashin < 0 || (_totalcashin > _total_payable && !(_parts.IsPromotionWithTaxes)))
      {
        // Reached when the target is negative or above the payable. Above the payable is allowed
        // when the parts report promotion with taxes.
        Log.Warning(String.Format("CalculateCashAmountWork: Incorrect amount to pay: Amount to pay = {0} / Max payable = {1}", _totalcashin, _total_payable));

        return false;
      }

      // Cents to pay
      _cents_payable = (Int64)(_totalcashin * 100);
      // The target in cents must be a multiple of RoundToCents: with RoundToCents 10, 88.89 gives
      // 8889 % 10 = 9 and the calculation fails.
      if (_cents_payable % _parts.RoundToCents != 0)
      {
        Log.Error(String.Format("CalculateCashAmountWork: Incorrect cents to pay: Cents to pay = {0} / RoundToCents = {1}", _cents_payable, _parts.RoundToCents));

        return false;
      }

      ///////////////////////////////
      // Calculate | Adjust devolution
      ///////////////////////////////

      _iter = 0;
      // Start calculate the devolution

      if (_total_payable <= 0)
      {
        // Nothing is payable, so the starting guess is the whole devolution plus prize.
        _totalDevolutionPrize = _payable;
      }
      else
      {
        // TaxIsIncluded (also applies to Chips)
        if (_parts.IsPromotionWithTaxes)
        {
          // With promotion with taxes, the starting guess is the requested cash itself.
          _totalDevolutionPrize = (Decimal)_totalcashin;
        }
        else
        {
          // Will ignore _totalcashin so just don't pay taxes
          _totalDevolutionPrize = Math.Round(((_payable * (decimal)_totalcashin) / (decimal)_total_payable), 2, MidpointRounding.AwayFromZero);
        }

        // Otherwise the guess scales _payable by the share of the payable asked for: 100 × 40 / 80
        // = 50.00. In both cases the guess is capped at _payable.
        _totalDevolutionPrize = Math.Min(_totalDevolutionPrize, _payable);
      }

      if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
      {
        _parts.Compute(_totalDevolutionPrize, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
      }
      else
      {
        _parts.Compute(_totalDevolutionPrize, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);

        if (_parts.IsPromotionWithTaxes) // Normally adjusted without taxes at start.
        {
          // On the path that is not waived, promotion with taxes makes the target the total
          // payable for this guess, so the search below starts already matched.
          _totalcashin = _parts.TotalPayable;
        }
      }

      // The first step is the gap between the computed total and the target, at least one cent:
      // 42.30 against a target of 40.00 gives 2.30.
      _iterIncrement = Math.Round(Math.Abs((decimal)_parts.TotalPayable - (decimal)_totalcashin), 2, MidpointRounding.AwayFromZero);
      _iterIncrement = Math.Max(0.01m, _iterIncrement);  // Increment it at least 1c.

      // Allows at least 100 one-cent steps, or the guess in cents when larger: a guess of 50.00
      // allows 5000.
      _max_iter = Math.Max(100, (Int64)(_totalDevolutionPrize * 100));

      // We have to return less than _totalDevolutionPrize (because _totalDevolutionPrize loops based on 1c and no more than 1c missing)

      while (_iter < _max_iter && (IsChipsPurchaseWithCashOut == false))
      {
        // The search never runs for chips purchase with cash out. Each pass recomputes the parts
        // at the current guess and compares the total payable with the target.
        if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
        {
          _parts.Compute(_totalDevolutionPrize, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
        }
        else
        {
          _parts.Compute(_totalDevolutionPrize, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
        }

        // Found: 
        if (_parts.TotalPayable == _totalcashin)
        {
          // If total cash in is equals total payable, there is no rounding and we can finish.
          if (_totalcashin >= _total_payable)
          {
            // When the target is the whole payable there is no rounding to settle, so the first
            // match is kept.
            break;
          }

          // Else, there is rounding and we need to try to reduce devolution (1) and see if prize, tax2, splits, etc... remains the same
          //       When no more incoherences, we increment devolution (2) to see if prize, tax2, splits, etc... remain the same.
          for (;;)
          {
            // Steps the guess down a cent at a time while the total payable stays on target,
            // stopping at zero. Guesses of 50.03 and 50.02 both giving 40.00 and 50.01 giving
            // 39.95 leave 50.02, and the parts are recomputed at that value.
            if (_totalDevolutionPrize <= 0)
            {
              break;
            }

            // (1) Reduce 
            if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
            {
              _parts.Compute(_totalDevolutionPrize - (decimal).01, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
            }
            else
            {
              _parts.Compute(_totalDevolutionPrize - (decimal).01, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
            }

            if (_parts.TotalPayable == _totalcashin)
            {                            
              _totalDevolutionPrize -= (decimal).01;
            }
            else
            {
              if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
              {                
                _parts.Compute(_totalDevolutionPrize, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
              }
              else
              {
                _parts.Compute(_totalDevolutionPrize, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
              }
              
              break;
            }
          }

          // Attempt to have a minor rounding | decimal rounding
          if (_parts.RoundToCents <= 1 || _parts.DecimalRounding == 0)    // FALSE if 100 to 1.
          {
            // Stops when rounding is not to more than one cent or when no rounding remains.
            break;
          }

          // Check for the "minimum" decimal rounding, not the lower decimal rounding.
          _auxRounding = _totalDevolutionPrize;
          // Walks upward a cent at a time from the guess, up to _payable, while the total payable
          // stays on target. It keeps the guess with the smallest absolute decimal rounding and
          // stops early at zero rounding. These Compute calls always pass true for taxes.
          _auxRoundingLast = Math.Abs((decimal)_parts.DecimalRounding);

          // Calculator for less rounding
          for (decimal i = (_totalDevolutionPrize + (decimal).01); i <= _payable; i += (decimal).01)
          {
            _parts.Compute(i, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
            
            if (_parts.TotalPayable != _totalcashin)
            {
              break;
            }
            
            if (Math.Abs((decimal)_parts.DecimalRounding) < _auxRoundingLast)
            {
              _auxRounding = i;
              _auxRoundingLast = Math.Abs((decimal)_parts.DecimalRounding);
              if (_auxRoundingLast == 0)
              {
                break;
              }
            }
          }

          // The best guess is adopted, and the parts are recomputed at it so that they match the
          // guess before leaving the loop.
          _totalDevolutionPrize = _auxRounding;

          // Final computation
          if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
          {
            _parts.Compute(_totalDevolutionPrize, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
          }
          else
          {
            _parts.Compute(_totalDevolutionPrize, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
          }
          
          break;
        } // Found

        // No match: the step is halved and rounded to cents with a floor of one cent, so 2.30 goes
        // 1.15, 0.58, 0.29, 0.15, 0.08, 0.04, 0.02, 0.01 while the guess moves toward the target.
        _iterIncrement = Math.Round(_iterIncrement / 2, 2, MidpointRounding.AwayFromZero);
        _iterIncrement = Math.Max(0.01m, _iterIncrement);  // Increment it at least 1c.

        // Certain amonts can not be reached, so we just increment 1c to find the nearest amount lower than totalcashin.
        if (_iterIncrement == 0.01m)
        {
          // Only one-cent steps are counted, so the cap limits only the final cent-by-cent walk,
          // which can swing back and forth around a target no guess reaches.
          _iter++;
        }

        // We need to decrement devolution amount
        if (_parts.TotalPayable > _totalcashin)
        {
          // A total above the target lowers the guess; anything else raises it.
          _totalDevolutionPrize -= _iterIncrement;
        }
        else // We need to increment devolution amount
        {
          _totalDevolutionPrize += _iterIncrement;
        }

        // The guess stays between 0 and _payable and on whole cents.
        _totalDevolutionPrize = Math.Max(0, Math.Min(_totalDevolutionPrize, _payable));
        _totalDevolutionPrize = Math.Round(_totalDevolutionPrize, 2, MidpointRounding.AwayFromZero);
      } // for

      // Asking for the full payable, outside chips, turns the redeem into a total redeem and pays
      // the whole devolution plus prize, whatever the search found.
      if (_totalcashin == _total_payable && !IsChipsPurchaseWithCashOut)
      {
        _cash_mode = CASH_MODE.TOTAL_REDEEM;
        _totalDevolutionPrize = _payable; // Set destination (payable) _payable => Devolution pure.
      }

      // Finish calculate the devolution.
      if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
      {
        // On the waived path a ticket payment gets no devolution allowance for this final Compute,
        // and no check against the target is made.
        if (IsTicketPayment)
        {
          _max_devolution = 0;
        }

        _parts.Compute(_totalDevolutionPrize, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);// Apply taxes      
      }
      else
      {
        _parts.Compute(_totalDevolutionPrize, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);

        // The non-waived path requires the final parts to produce exactly the target; otherwise,
        // for example when the loop ran out of steps, the calculation fails.
        if (_parts.TotalPayable != _totalcashin)
        {
          Log.Error(String.Format("CalculateCashAmountWork: Diference in BD: TotalPayable = {0} / Amount_to_pay = {1}", _parts.TotalPayable, _totalcashin));

          return false;
        }
      }
      // Rest all the quantities of the balances
      _amount_to_substract = _totalDevolutionPrize;

      // The guess is floored at zero inside the loop, but not on every path that skips it.
      if (_amount_to_substract < 0)
      {
        Log.Warning("CalculateCashAmountWork: Nothing to substract");

        return false;
      }

      // Generate the losing promotions according to the resulting amount.
      // NON CASHABLE PROMOTIONS ARE HANDLED BY DB!
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Status stays 0 without a cancellation, is 1 after a cancellation on a partial redeem and
        // -1 after a cancellation on a total redeem, and goes to the lost-promotion query.
        Int32 _cancel_all_promotions_status;  // 1 : Cancell all playable, 0 : Desactivate all.
        Boolean _is_promo;

        _cancel_all_promotions_status = 0;
        _is_promo = false;

        if (_cancelled_total > 0)
        {
          _cancel_all_promotions_status = 1;

          if (_cash_mode == CASH_MODE.TOTAL_REDEEM)
          {
            _cancel_all_promotions_status = -1;
          }
        }

        // Deposit contains recharges from chips purchase so all promotions must be affected despite the general param Cashier.TotalRedeem.CancelAllPromotions
        if (CashCompanyA.is_deposit || CashCompanyB.is_deposit)
        {
          // A card deposit on either company forces promotions to be affected.
          _is_promo = true;
        }

        switch (CashMode)
        {
          case CASH_MODE.PARTIAL_REDEEM:
            // _iter is reused to hold the CancelAllPromotions general param, which defaults to 1
            // when missing or not numeric. The switch reads the original CashMode, so a partial
            // redeem turned into a total redeem above still uses the partial-redeem setting.
            if (!Int32.TryParse(GeneralParam.Value("Cashier.PartialRedeem", "CancelAllPromotions"), out _iter))
            {
              _iter = 1;
            }
            break;
          case CASH_MODE.TOTAL_REDEEM:
          default:
            if (!Int32.TryParse(GeneralParam.Value("Cashier.TotalRedeem", "CancelAllPromotions"), out _iter))
            {
              _iter = 1; // Cancell all playable.
            }
            break;
        }

        // Promotions are affected when a deposit is returned or the param is nonzero, and never
        // for chips purchase with cash out.
        _is_promo = (_is_promo || _iter != 0) && !IsChipsPurchaseWithCashOut;

        // Runs inside the transaction opened above. A failure returns false and leaves the out
        // balances as set so far.
        if (!CardData.GetPromotionsToBeCancelledDueToRedeem(CardData.AccountId, _cancel_all_promotions_status
                                                           , CardData.Cancellable.Operations, _is_promo
                                                           , false, out _lost_balance, out _lost_promotions
                                                           , _db_trx.SqlTransaction, false))
        {
          return false;
        }

        if (_taxBase > 0)
        {
          // Taxes of Cash_In are calculated for the Cash_In concept, not promo_redeemable
          MultiPromos.AccountBalance _promo_redeemable_balance = new MultiPromos.AccountBalance(0, (Decimal)_cancelled_promo_redeemable, 0);

          AccountPromotion _prize_coupon_promo;
          if (!Promotion.ReadPromotionData(_db_trx.SqlTransaction, Promotion.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_PRIZE_COUPON, out _prize_coupon_promo))
          {
            // A failed read of the prize-coupon promotion ends the calculation with false.
            return false;
          }

          DataRow _dr_prize_coupon = _lost_promotions.NewRow();
          _dr_prize_coupon["ACP_UNIQUE_ID"] = -1;
          _dr_prize_coupon["ACP_ACCOUNT_ID"] = CardData.AccountId;
          _dr_prize_coupon["ACP_BALANCE"] = _promo_redeemable_balance.PromoRedeemable;
          _dr_prize_coupon["ACP_CREDIT_TYPE"] = _prize_coupon_promo.credit_type;
          _dr_prize_coupon["ACP_PROMO_NAME"] = _prize_coupon_promo.Name;
          _dr_prize_coupon["ACP_PROMO_TYPE"] = _prize_coupon_promo.type;
          _dr_prize_coupon["ACP_PROMO_ID"] = _prize_coupon_promo.Id;
          _dr_prize_coupon["ACP_ACTIVATION"] = WGDB.Now;

          _lost_promotions.Rows.Add(_dr_prize_coupon);
          // AcceptChanges marks the added row as unchanged in the DataTable's row state.
          _dr_prize_coupon.AcceptChanges();

          // Adding promotions
          _lost_balance.Balance += _promo_redeemable_balance;
        }
      }

      /////////////////////////////
      // 2. Finishing
      /////////////////////////////

      if (Tax.EnableTitoTaxWaiver(IsParamEnabled))
      {
        // Recomputes the parts at the final amount so that every value read below comes from that
        // amount.
        _parts.Compute(_totalDevolutionPrize, _max_devolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut);
      }
      else
      {
        _parts.Compute(_totalDevolutionPrize, _max_devolution, true, IsParamEnabled, IsChipsPurchaseWithCashOut);
      }
      
      // First substract from promo redeemable, then from redeemable.
      _substract = Math.Max(0, Math.Min(_current_balance.PromoRedeemable, _amount_to_substract));
      // The payout is taken from promo redeemable first, then from redeemable: 50 against promo 20
      // and redeemable 100 leaves promo 0, redeemable 70 and nothing over.
      FinBalance.Balance.PromoRedeemable = _current_balance.PromoRedeemable - _substract;
      _amount_to_substract = _amount_to_substract - _substract;

      _substract = Math.Max(0, Math.Min(_current_balance.Redeemable, _amount_to_substract));
      FinBalance.Balance.Redeemable = _current_balance.Redeemable - _substract;
      _amount_to_substract = _amount_to_substract - _substract;

      // Check FINAL PROMO BALANCE
      if (_amount_to_substract != 0)
      {
        // Anything left over means the balance could not cover the amount.
        return false;
      }
      if (KeepNotRedeemable && _parts.IsPromotionWithTaxes)
      {
        // Keeping not-redeemable promo: the lost amount is reported as at least the current
        // amount, yet the final balance keeps all of it.
        _lost_balance.Balance.PromoNotRedeemable = Math.Max(_current_balance.PromoNotRedeemable, _lost_balance.Balance.PromoNotRedeemable);
        FinBalance.Balance.PromoNotRedeemable = _current_balance.PromoNotRedeemable;
      }
      else
      {
        // Otherwise the lost not-redeemable amount is clamped between 0 and the current amount,
        // and the final balance keeps what is left.
        _lost_balance.Balance.PromoNotRedeemable = Math.Max(0, Math.Min(_current_balance.PromoNotRedeemable, _lost_balance.Balance.PromoNotRedeemable));
        FinBalance.Balance.PromoNotRedeemable = _current_balance.PromoNotRedeemable - _lost_balance.Balance.PromoNotRedeemable;
      }

      // Lost promo redeemable is at least the cancelled promo redeemable and otherwise at most the
      // current promo. The final promo adds the cancelled amount back before taking the lost
      // amount off.
      _lost_balance.Balance.PromoRedeemable = Math.Max((Decimal)_cancelled_promo_redeemable, Math.Min(_current_balance.PromoRedeemable, _lost_balance.Balance.PromoRedeemable));
      FinBalance.Balance.PromoRedeemable = (Decimal)_cancelled_promo_redeemable + FinBalance.Balance.PromoRedeemable - _lost_balance.Balance.PromoRedeemable;

      // Lost points are clamped between 0 and the initial points; the final balance keeps the
      // rest.
      _lost_balance.Points = Math.Max(0, Math.Min(IniBalance.Points, _lost_balance.Points));
      FinBalance.Points = IniBalance.Points - _lost_balance.Points;

      //////////////////////////////////////////////
      // 3. Calculate CashCompanyA CashCompanyB
      //////////////////////////////////////////////

      CashCompanyA.total_cash_in = _max_devolution;
      // Company A takes the cancellation, the devolution allowance as total cash in and the whole
      // prize.
      CashCompanyA.cancellation = _cancellation;
      // A's devolution is the company A percentage of the parts' devolution, rounded to cents.
      // 88.89 at 60% gives 53.33, and B later takes the rest (35.56), so the two always add up to
      // the parts' devolution.
      CashCompanyA.devolution = (Currency)Math.Round((decimal)(_parts.Devolution * (Currency)Splits.company_a.devolution_pct) / 100, 2, MidpointRounding.AwayFromZero);
      CashCompanyA.prize = _parts.Prize;

      // Tax names are always copied, while percentages and return details are filled only when
      // taxes are not waived or are applied. Amounts are zeroed when a general waiver exists and
      // taxes are not applied. A percentage is 0 whenever its amount from the parts is 0.
      if (!Tax.EnableTitoTaxWaiver(IsParamEnabled) || IsApplyTaxes)
      {
        CashCompanyA.tax1_name = _parts.Tax1.TaxName;
        CashCompanyA.tax2_name = _parts.Tax2.TaxName;
        CashCompanyA.tax3_name = _parts.Tax3.TaxName;
        if (IsApplyTaxes || (!Tax.EnableTitoTaxWaiver(true)))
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

        CashCompanyA.tax_return_enabled = (_parts.TaxReturnMode != 0);
        CashCompanyA.tax_return = _parts.TaxReturn;
      }
      else
      {
        // Waived and taxes not applied: only the names remain and every amount, percentage and
        // tax-return value is zero.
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

      // Custody from the accepted cancellation takes priority; otherwise the parts' own devolution
      // custody is used.
      if (_devolution_custody_temp > 0)
      {
        CashCompanyA.DevolutionCustody = _devolution_custody_temp;
      }
      else
      {
        CashCompanyA.DevolutionCustody = _parts.DevolutionCustody;
      }

      CashCompanyA.lost_balance = _lost_balance;

      CashCompanyA.lost_promotions = _lost_promotions;

      CashCompanyA.cancelled_promo_redeemable = _cancelled_promo_redeemable;

      CashCompanyB.total_cash_in = 0;
      // Company B reports the cancelled promo redeemable as its cancellation and the devolution
      // left after A's share. It also carries the cancellable operations and the service charges.
      CashCompanyB.cancellation = _cancelled_promo_redeemable;
      CashCompanyB.devolution = (_parts.Devolution - CashCompanyA.devolution);
      CashCompanyB.cancellable_operations = CardData.Cancellable.Operations;
      CashCompanyB.not_played_recharge = CardData.Cancellable.TotalNotPlayedRecharge;
      CashCompanyB.service_charge = _parts.ServiceCharge;
      CashCompanyB.service_charge_on_refund = _parts.ServiceChargeOnRefund;
      CashCompanyB.service_charge_on_prize = _parts.ServiceChargeOnPrize;

      /////////////////////////////////////////////////////
      // 4. Collapse companyA and company B  for AMOUNT_IN
      ////////////////////////////////////////////////////

      CashRedeemAB = CashCompanyA;
      // The combined result starts from A's values, including names, rounding, custody and lost
      // balances. The deposit is taken from whichever company flagged it, A first.
      CashRedeemAB.is_deposit = CashCompanyA.is_deposit || CashCompanyB.is_deposit;
      CashRedeemAB.card_deposit = CashCompanyA.is_deposit ? CashCompanyA.card_deposit : CashCompanyB.card_deposit;

      // Amounts are summed over A and B, service charges come only from B, and every tax field
      // comes from A.
      CashRedeemAB.total_cash_in = CashCompanyA.total_cash_in + CashCompanyB.total_cash_in;
      CashRedeemAB.cancellation = CashCompanyA.cancellation + CashCompanyB.cancellation;
      CashRedeemAB.devolution = CashCompanyA.devolution + CashCompanyB.devolution;
      CashRedeemAB.service_charge = CashCompanyB.service_charge;
      CashRedeemAB.service_charge_on_refund = CashCompanyB.service_charge_on_refund;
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
      CashRedeemAB.tax_return_enabled = CashCompanyA.tax_return_enabled;
      CashRedeemAB.tax_return = CashCompanyA.tax_return;

      // Reached only after every output has been filled.
      return true;
    }

    /// <summary>
    /// Ticket-payment entry: passes IsTicketPayment through, which on the waived path removes the
    /// devolution allowance in the final Compute. No parts object is given and KeepNotRedeemable is
    /// false.
    /// </summary>
    public Boolean CalculateCashAmountTicketPayment(CASH_MODE CashMode
                                                  , TYPE_SPLITS Splits
                                                  , MultiPromos.PromoBalance IniBalance
                                                  , Currency AmountToPay
                                                  , Boolean IsChipsPurchaseWithCashOut
                                                  , Boolean IsApplyTaxes
                                                  , Boolean IsParamEnabled
                                                  , Boolean IsTicketPayment
                                                  , CardData CardData
                                                  , out MultiPromos.PromoBalance FinBalance
                                                  , out TYPE_CASH_REDEEM CashRedeemAB
                                                  , out TYPE_CASH_REDEEM CashCompanyA
                                                  , out TYPE_CASH_REDEEM CashCompanyB)
    {
      return CalculateCashAmountWork(CashMode
                                      , Splits
                                      , IniBalance
                                      , AmountToPay
                                      , IsChipsPurchaseWithCashOut
                                      , IsApplyTaxes
                                      , IsParamEnabled
                                      , IsTicketPayment
                                      , CardData
                                      , null
                                      , false
                                      , out FinBalance
                                      , out CashRedeemAB
                                      , out CashCompanyA
                                      , out CashCompanyB);
    }

  }//CashAmount
}
