/*
 * Splits a redeemable amount paid out at a cashier into a devolution part and a prize part. It
 * then derives the withholding taxes, an optional tax return on prize coupons, service charges,
 * tax custody and cash rounding, which together give TotalPayable. A constructor calls Init, which
 * reads three taxes through TaxParameters.Read plus the split percentages and general parameters,
 * setting RechargeRatio, PrizeCouponRatio, the tax return mode, the rounding step and the service
 * charge fractions. Compute uses those fields to fill Devolution, Prize, each
 * TaxParameter.TaxAmount, TaxReturn, ServiceCharge and DecimalRounding, which the TotalPayable
 * properties add up. The tax list is shared state: Compute and TaxesHtml both write into the same
 * TaxParameter objects, so TotalTaxesAmount reports whatever the last caller wrote.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WELVOLIA.Common.Jackpot;

namespace WELVOLIA.Common
{
  public class DevolutionPrizeParts
  {
    #region Public Properties

    /// <summary>
    /// Chosen in Init from the Cashier ReturnTaxesOnPrizeCoupon parameter, and only when a positive
    /// PrizeCouponRatio was derived; Compute uses it to pick how much withheld tax goes back into
    /// TaxReturn.
    /// </summary>
    public TaxReturnMode TaxReturnMode;

    /// <summary>
    /// Compute sets it to the smaller of the remaining redeemable and the non-negative
    /// MaxDevolution, or to zero for promotions with taxes.
    /// </summary>
    public Currency Devolution = 0;
    /// <summary>
    /// Remainder after Devolution is taken; it is the base on which each tax is computed.
    /// </summary>
    public Currency Prize = 0;
    /// <summary>
    /// Only read in the on-recharge service charge mode, where it is subtracted from Devolution
    /// before the recharge is rebuilt; nothing in this class sets it.
    /// </summary>
    public Currency DevolutionOnlyCancellable = 0;
    /// <summary>
    /// Added to the prize coupon amount before the tax return is computed; Init sets it from a
    /// cents parameter, so 5 cents gives 0.05.
    /// </summary>
    public decimal TaxReturnTolerance = (decimal)0.0;
    /// <summary>
    /// Factor that turns a devolution back into the recharge behind it; an 80 percent company A
    /// share gives 100 / 80 = 1.25.
    /// </summary>
    public decimal RechargeRatio = (decimal)1.0;

    /// <summary>
    /// Withheld tax given back to the customer and added to TotalPayable; reset to zero on every
    /// Compute pass.
    /// </summary>
    public Currency TaxReturn = 0;

    // Prize coupon variables
    public bool PrizeCouponEnabled;
    /// <summary>
    /// Company B share per unit of company A share, e.g. 20 / 80 = 0.25, used to size the prize
    /// coupon from Devolution.
    /// </summary>
    public decimal PrizeCouponRatio;

    public bool DecimalRoundingEnabled;
    /// <summary>
    /// Signed adjustment from Compute that moves TotalPayable onto a multiple of RoundToCents.
    /// </summary>
    public Currency DecimalRounding = 0;
    /// <summary>
    /// Cash step in cents read from MinCashableCents; Init forces values at or below zero to 1.
    /// </summary>
    public Int64 RoundToCents;

    // Service charge variables 
    public ServiceChargeMode ServiceChargeMode;
    /// <summary>
    /// Sum of ServiceChargeOnRefund and ServiceChargeOnPrize, subtracted from both payable totals.
    /// </summary>
    public decimal ServiceCharge;

    // Preserved taxes
    private TaxParameters m_taxes;
    /// <summary>
    /// Set only by the operation-code constructor; when true, Compute gives no devolution unless
    /// the tax waiver branch applies first.
    /// </summary>
    private bool m_promotion_with_taxes;

    //Taxes on prize
    private int m_service_charge_tax_custody_decimals = 2;
    /// <summary>
    /// The service charge fractions here are stored as the parameter percent times 0.01, rounded to
    /// four places and never negative.
    /// </summary>
    private decimal m_service_charge_on_winner_prize;
    private decimal m_service_charge_on_winner_refund;
    private decimal m_service_charge_on_loser_refund;
    /// <summary>
    /// Share of the rebuilt recharge used as the base in the on-recharge mode; its parameter
    /// defaults to 100, giving 1.0.
    /// </summary>
    private decimal m_service_charge_recharge_ratio;
    /// <summary>
    /// Kept as a percent, not a fraction; Compute multiplies it by 0.01 when applying it.
    /// </summary>
    private decimal m_service_charge_tax_custody_pct;

    /// <summary>
    /// Results of the last Compute that ran with a service charge mode; they are not reset when the
    /// mode is None.
    /// </summary>
    public decimal ServiceChargeOnRefund;
    public decimal ServiceChargeOnPrize;

    /// <summary>
    /// Set together with m_tax_custody_pct and m_tax_custody_type in Init, only when tax custody is
    /// enabled and the split parameters were read.
    /// </summary>
    private bool m_tax_custody_enabled;
    private decimal m_tax_custody_pct;
    /// <summary>
    /// Cap handed to TaxCustody.ComputeForDevolution; it defaults to zero and is not set inside
    /// this class.
    /// </summary>
    public Currency MaxDevolutionCustody = 0;
    /// <summary>
    /// Custody amount from the last Compute pass, added to TotalPayable and used as the base for
    /// the service charge on custody.
    /// </summary>
    public Currency DevolutionCustody;
    private TaxCustody.TaxCustodyType m_tax_custody_type;
    /// <summary>
    /// Set by Init from the tax type, so it is true only for TAX_CHIPS; passed to every TaxCustody
    /// created here.
    /// </summary>
    private bool IsChipsOperation;

    private OperationCode OperationCode;
    private CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType;

    #endregion // Public Properties

    #region Public

    /// <summary>
    /// Taxes public accessors
    /// </summary>
    public TaxParameters Taxes
    {
      get
      {
        return m_taxes;
      } // Get
    } // Taxes

    public bool IsPromotionWithTaxes
    {
      get
      {
        return m_promotion_with_taxes;
      }
    }

    /// <summary>
    /// TaxOnPrize On Cashier
    /// </summary>
    /// <returns></returns>
    public static Boolean CashierTaxOnPrizeMode()
    {
      // Reads the Cashier Tax.OnPrizeMode flag, false when the parameter is unset.
      return GeneralParam.GetBoolean("Cashier", "Tax.OnPrizeMode", false);
    }

    /// <summary>
    /// Calculate Devolution In Kind 
    /// </summary>
    /// <param name="Balance"></param>
    /// <param name="MaxDevolution"></param>
    /// <param name="IsChipsPurchaseWithCashOut"></param>
    /// <returns></returns>
    public decimal CalculateDevolutionCustody(Currency Balance, Currency MaxDevolution, Boolean IsChipsPurchaseWithCashOut)
    {
      // Returns the custody part of the current Devolution field, capped through
      // MaxDevolutionCustody, or zero when custody is off or the operation does not match the
      // configured custody type.
      decimal _custody_devolution;
      _custody_devolution = 0;

      try
      {
        if (!m_tax_custody_enabled)
        {
          return _custody_devolution;
        }

        switch (m_tax_custody_type)
        {
          // Machine-only custody skips chips purchases; anything else falls through to the shared
          // computation in the Both case.
          case TaxCustody.TaxCustodyType.OnlyMachines:
            if (IsChipsPurchaseWithCashOut)
            {
              return _custody_devolution;
            }
            goto case TaxCustody.TaxCustodyType.Both;

          // Gaming-table custody is the mirror case: only chips purchases reach the computation.
          case TaxCustody.TaxCustodyType.OnlyGamingTables:

            if (!IsChipsPurchaseWithCashOut)
            {
              return _custody_devolution;
            }
            goto case TaxCustody.TaxCustodyType.Both;

          case TaxCustody.TaxCustodyType.Both:

            TaxCustody _tax_custody = new TaxCustody(IsChipsOperation);
            _custody_devolution = _tax_custody.ComputeForDevolution(Devolution, MaxDevolutionCustody);
            Balance = Balance - Devolution;

            break;

          default:
            break;
        }

      }
      catch (System.Exception _exc)
      {
        // A failure is only written to the console, and the method still returns the value held at
        // that point.
        System.Console.Out.WriteLine(_exc.Message);
      }

      return _custody_devolution;
    }

    /// <summary>
    /// Applies taxes onto the Base. This is used to compute the correct Stacker money 
    /// that will be recognized as Base and will apply the Cash in tax.
    /// </summary>
    /// <returns>Money to be applied onto the Stacker</returns>
    public static Decimal InflateDueToCashInTax(Decimal Base)
    {
      // Divides Base by one minus the product of the two cash-in percentages; both are percents,
      // hence the 10000 scale. With BasePct 50 and Pct 10, 100 becomes 10000 * 100 / 9500 =
      // 105.263. When the tax is disabled, Base comes back unchanged.
      Decimal _inflated_base;

      _inflated_base = Base;

      if (GeneralParam.GetBoolean("Cashier", "CashInTax.Enabled"))
      {
        Decimal _cash_in_base_pct;
        Decimal _cash_in_pct;

        _cash_in_base_pct = GeneralParam.GetDecimal("Cashier", "CashInTax.BasePct");
        _cash_in_pct = GeneralParam.GetDecimal("Cashier", "CashInTax.Pct");

        _inflated_base = (10000 * Base) / (10000 - _cash_in_base_pct * _cash_in_pct);
      }

      return _inflated_base;

    } // InflateDueToCashInTax

    #endregion

    #region Constructors

    /// <summary>
    /// Default instance uses the non-chips default tax set.
    /// </summary>
    public DevolutionPrizeParts()
      : this(false)
    { }

    /// <summary>
    /// Chips operations always use TAX_CHIPS, whatever TaxType is passed.
    /// </summary>
    public DevolutionPrizeParts(bool IsChipsOperation, CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
    {
      Init(IsChipsOperation ? CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_CHIPS : TaxType);
    }

    public DevolutionPrizeParts(bool IsChipsOperation)
    {
      Init(IsChipsOperation ? CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_CHIPS : CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT);
    }

    public DevolutionPrizeParts(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
    {
      Init(TaxType);
    }

    public void Init(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
    {
      // Taxes are loaded first, so Taxes is filled even if reading the split parameters fails and
      // the method returns early. In that case the ratios, tax return mode, rounding and service
      // charge keep their field defaults, and Compute still works because it treats a zero
      // RoundToCents as a step of 1.
      TYPE_SPLITS _splits;
      bool _is_chips_sale;
      bool _company_b_enabled;
      bool _concept_enabled;
      Decimal _splits_concept;
      TaxCustody.TaxCustodyMode _tax_custody_mode;

      _is_chips_sale = TaxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_CHIPS;
      IsChipsOperation = _is_chips_sale;
      m_taxes = TaxParameters.Read(TaxType);

      _company_b_enabled = CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(CashDeskDrawBusinessLogic.CashDeskDrawsType.DRAW);
      _concept_enabled = Misc.ApplySplitConcept(-1, OperationCode.NOT_SET, CASHIER_MOVEMENT.NOT_ASSIGNED);

      _splits_concept = 0;

      // The custody mode chosen here decides which of the three ratio formulas below is used.
      _tax_custody_mode = TaxCustody.ApplyCustodyConfigurationCalculateRatio(_is_chips_sale);

      if (!Split.ReadSplitParameters(out _splits))
      {
        return;
      }

      // Chips sales take the gaming tables custody percent and other sales the cashier one; both
      // are percents, divided by 100 in the formulas.
      if (TaxCustody.IsEnabled())
      {
        m_tax_custody_enabled = true;
        if (_is_chips_sale)
        {
          // Chips sale
          m_tax_custody_pct = Misc.GamingTablesTaxCustodyPct();
        }
        else
        {
          // cashdesk
          m_tax_custody_pct = Misc.TaxCustodyPct();
        }
        m_tax_custody_type = (TaxCustody.TaxCustodyType)TaxCustody.Type();
      }

      // These defaults are applied on every Init, so a re-run starts from one recharge per unit
      // and no coupon.
      this.RechargeRatio = (decimal)1.0;
      this.PrizeCouponRatio = 0;
      this.PrizeCouponEnabled = false;

      this.TaxReturnMode = TaxReturnMode.None;

      // Apply split concept defined by the machine
      if (_splits.prize_coupon && (!_company_b_enabled || !Misc.IsVoucherModeTV()))
      {
        // Defines ratio if cash in split is != 0
        if (_splits.company_a.cashin_pct > 0)
        {
          // Only reached when the split defines a prize coupon, either company B draws are off or
          // voucher mode is not TV, and the company A cash-in share is positive.
          PrizeCouponEnabled = true;

          //Apply tax parameters if needed to cash-in or charge splits
          if (!ComputeTaxConcepts(_tax_custody_mode, _is_chips_sale, _concept_enabled, ref _splits_concept, ref _splits))
          {
            // A failure is only logged; the ratios below are then computed from whatever split
            // values ComputeTaxConcepts left.
            Log.Error(String.Format("DevolutionPrizeParts > Init: Error during calculation of TaxConcepts. Parameters Splits_concept: {0}, Splits_company_a: {1}, Splits_company_b: {2}",
                                    _splits.split_concept.cashin_pct,
                                    String.Format("Chips:{0}, CashIn:{1}", _splits.company_a.chips_sale_pct, _splits.company_a.cashin_pct),
                                    String.Format("Chips:{0}, CashIn:{1}", _splits.company_b.chips_sale_pct, _splits.company_b.cashin_pct)));
          }

          // With company A at 80 and company B at 20: None gives RechargeRatio 1.25 and
          // PrizeCouponRatio 0.25. TaxOnSplit1 with custody 10 divides by 80 - 8 = 72, giving
          // 1.3889 and 0.2778. TaxOnDeposit with custody 10 and no concept divides by 80 / 1.1 =
          // 72.73, giving 1.375 and 0.275.
          switch (_tax_custody_mode)
          {
            case TaxCustody.TaxCustodyMode.TaxOnSplit1:
              //first: quantity operated but not yet returned to prize coupon.
              //2nd:   qty operated and returned to prize coupon.
              // first + 2nd = qty_operated which is meant to grant prize_coupon
              //prize coupon ratio = prize coupon/qty_operated
              if (_is_chips_sale)
              {
                // Split shares here may already include the concept shift made by
                // ComputeTaxConcepts.
                RechargeRatio = 100 / (_splits.company_a.chips_sale_pct - _splits.company_a.chips_sale_pct * m_tax_custody_pct / 100);
                PrizeCouponRatio = _splits.company_b.chips_sale_pct / (_splits.company_a.chips_sale_pct - _splits.company_a.chips_sale_pct * m_tax_custody_pct / 100);
              }
              else
              {
                RechargeRatio = 100 / (_splits.company_a.cashin_pct - _splits.company_a.cashin_pct * m_tax_custody_pct / 100);
                PrizeCouponRatio = _splits.company_b.cashin_pct / (_splits.company_a.cashin_pct - _splits.company_a.cashin_pct * m_tax_custody_pct / 100);
              }
              break;

            case TaxCustody.TaxCustodyMode.TaxOnDeposit:
              if (_is_chips_sale)
              {
                // Custody and concept percents are added before becoming a divisor, so 10 and 5
                // make company A count as its share / 1.15.
                RechargeRatio = 100.00M / (_splits.company_a.chips_sale_pct / (1 + (m_tax_custody_pct + _splits_concept) / 100));
                PrizeCouponRatio = _splits.company_b.chips_sale_pct / (_splits.company_a.chips_sale_pct / (1 + (m_tax_custody_pct + _splits_concept) / 100));
              }
              else
              {
                RechargeRatio = 100.00M / (_splits.company_a.cashin_pct / (1 + (m_tax_custody_pct + _splits_concept) / 100));
                PrizeCouponRatio = _splits.company_b.cashin_pct / (_splits.company_a.cashin_pct / (1 + (m_tax_custody_pct + _splits_concept) / 100));
              }
              break;

            case TaxCustody.TaxCustodyMode.None:
            default:
              if (_is_chips_sale)
              {
                RechargeRatio = 100.00M / _splits.company_a.chips_sale_pct; // Recharge = Wager / (100.00M / Pct)
                PrizeCouponRatio = _splits.company_b.chips_sale_pct / _splits.company_a.chips_sale_pct;
              }
              else
              {
                RechargeRatio = 100.00M / _splits.company_a.cashin_pct;
                PrizeCouponRatio = _splits.company_b.cashin_pct / _splits.company_a.cashin_pct;
              }
              break;
          }

          // Tax return settings are read only when a coupon exists; a failing parameter is logged
          // and leaves whatever was assigned before it.
          if (PrizeCouponRatio > 0)
          {
            try
            {
              this.TaxReturnMode = (TaxReturnMode)GeneralParam.GetInt32("Cashier", "ReturnTaxesOnPrizeCoupon", 0);
              if (this.TaxReturnMode != TaxReturnMode.None)
              {
                this.TaxReturnTolerance = (decimal)0.01 * GeneralParam.GetInt32("Cashier", "ReturnTaxesOnPrizeCoupon.ToleranceCents", 0);
              }
            }
            catch (System.Exception _ex)
            {
              Log.Exception(_ex);
            }
          }
        }
      }


      this.DecimalRoundingEnabled = false;
      // Values above 1 also read DecimalRoundingEnabled; a step of exactly 1 keeps rounding off,
      // and any cent amount already fits it.
      this.RoundToCents = GeneralParam.GetInt64("Cashier", "MinCashableCents", 1L);
      if (this.RoundToCents <= 0)
      {
        this.RoundToCents = 1L;
      }
      else if (this.RoundToCents > 1L)
      {
        this.DecimalRoundingEnabled = GeneralParam.GetBoolean("Cashier", "DecimalRoundingEnabled");
      }

      // Service charge settings are cleared before GetServiceCharge may refill them, so an Init
      // with the service charge disabled leaves the mode at None.
      this.ServiceChargeMode = ServiceChargeMode.None;
      this.m_service_charge_on_winner_prize = 0;
      this.m_service_charge_on_winner_refund = 0;
      this.m_service_charge_on_loser_refund = 0;
      this.m_service_charge_recharge_ratio = 0;

      if (IsServiceChargeEnabled(_is_chips_sale))
      {
        GetServiceCharge(_is_chips_sale);
      }
    }

    public Boolean IsServiceChargeEnabled(Boolean IsChipsOperation)
    {
      // Chips operations read the GamingTables.ServiceCharge group; others read
      // Cashier.ServiceCharge.
      String _pGroup = "Cashier.ServiceCharge";

      if (IsChipsOperation)
      {
        _pGroup = "GamingTables.ServiceCharge";
      }

      return (GeneralParam.GetBoolean(_pGroup, "Enabled"));
    }
    /// <summary>
    /// Loads the service charge mode and fractions from the same group IsServiceChargeEnabled
    /// checks; any exception is swallowed, leaving the fields assigned before it.
    /// </summary>
    public void GetServiceCharge(Boolean IsChipsOperation)
    {
      //BRALAVIA-4308 -- Charge service concept for HandPay-Jackpot
      String _pGroup = "Cashier.ServiceCharge";

      if (IsChipsOperation)
      {
        _pGroup = "GamingTables.ServiceCharge";
      }

      try
      {
        this.ServiceChargeMode = (ServiceChargeMode)GeneralParam.GetInt32(_pGroup, "Mode", 0);
        // RechargeRatio is inflated only in a non-None mode, and this must follow the ratio set by
        // Init; each extra call of this method inflates it again.
        if (this.ServiceChargeMode != ServiceChargeMode.None)
        {
          // A 12.5 percent parameter becomes 0.125; negative parameters clamp to 0.
          this.m_service_charge_on_loser_refund = Math.Max(0, Math.Round((0.01M) * GeneralParam.GetDecimal(_pGroup, "OnLoser.RefundPct"), 4, MidpointRounding.AwayFromZero));
          this.m_service_charge_on_winner_refund = Math.Max(0, Math.Round((0.01M) * GeneralParam.GetDecimal(_pGroup, "OnWinner.RefundPct"), 4, MidpointRounding.AwayFromZero));
          this.m_service_charge_on_winner_prize = Math.Max(0, Math.Round((0.01M) * GeneralParam.GetDecimal(_pGroup, "OnWinner.PrizePct"), 4, MidpointRounding.AwayFromZero));
          this.m_service_charge_recharge_ratio = Math.Max(0, Math.Round((0.01M) * GeneralParam.GetDecimal(_pGroup, "OnRecharge.BasePct", 100), 4, MidpointRounding.AwayFromZero));

          //Tax Custody for Service Charge
          this.m_service_charge_tax_custody_pct = GeneralParam.GetDecimal(_pGroup, "ChargeTaxCustodyPct", 0);
          // Capped at 2 places; a configured negative count is kept and selects truncation in
          // Compute.
          this.m_service_charge_tax_custody_decimals = Math.Min(GeneralParam.GetInt32(_pGroup, "ChargeTaxCustodyDecimals", 2), 2);

          // Inflate recharge due to the Cash In tax
          this.RechargeRatio = InflateDueToCashInTax(this.RechargeRatio);
        }
      }
      catch
      {
      }
    }

    public DevolutionPrizeParts(bool IsChipsOperation, OperationCode OpCode)
      : this(IsChipsOperation)
    {
      // These operation codes replace the taxes read by the base constructor with the redeemable
      // promotion set and turn off devolution in Compute.
      if (OpCode == OperationCode.PROMOTION_WITH_TAXES || OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
      {
        m_promotion_with_taxes = true;
        // Always taxify Promotions Redeemable or prize payments
        m_taxes = TaxParameters.ReadReedemablePromotionTaxes();
      }
    }

    #endregion

    #region Public

    /// <summary>
    /// Same as the full overload with IsChipsPurchaseWithCashOut false.
    /// </summary>
    public void Compute(Currency TotalRedeemable, Currency MaxDevolution, Boolean IsApplyTaxes, Boolean IsParamEnabled)
    {
      Compute(TotalRedeemable, MaxDevolution, IsApplyTaxes, IsParamEnabled, false);
    }

    public void Compute(Currency TotalRedeemable, Currency MaxDevolution, Boolean IsApplyTaxes, Boolean IsParamEnabled,
      Boolean IsChipsPurchaseWithCashOut)
    {
      // Searches downward from TotalRedeemable one cent per pass until TotalPayable in cents is a
      // multiple of RoundToCents, or until the amount reaches zero. With decimal rounding enabled,
      // it keeps the first pass instead and records the adjustment in DecimalRounding. Every
      // result field is rewritten on each pass, so the values left are those of the last pass.
      Currency _redeemable;
      Currency _excess;
      Int64 _remainder;
      Int64 _loop;
      Int64 _loop_retry;
      Int64 _multiple;
      Boolean MaxDevolutionLowerThan1;
      MaxDevolutionLowerThan1 = Misc.PrizeComputationWithoutDevolution();

      _excess = TotalRedeemable;                                                // Init with the original Total Amount
      // Pass limit: 12.34 gives 100 + 1234 = 1334 passes, enough to reach zero one cent at a time;
      // amounts at or below zero still allow 100.
      _loop_retry = Math.Max(100, 100 + (Int64)(TotalRedeemable * 100)); // Max is number of cents of the total amount + 100
      _multiple = Math.Max(1, this.RoundToCents);

      // If committed no devolution occurs.
      if (TITO.Utils.IsTitoMode() && IsApplyTaxes)
      {
        // With MaxDevolution zeroed, every branch below yields zero devolution, so the whole
        // redeemable becomes Prize.
        MaxDevolution = 0.00m;
      }

      for (_loop = 0; _loop < _loop_retry; _loop++)
      {
        // A negative starting amount is treated as zero.
        _redeemable = Math.Max(0, _excess);                                     // Force use of post adjusted redeemable

        // Branch order matters: the tax waiver with IsParamEnabled wins over the no-devolution
        // rule for promotions with taxes.
        if (Tax.EnableTitoTaxWaiver(true) && IsParamEnabled)
        {
          this.Devolution = Math.Min(_redeemable, Math.Max(0, MaxDevolution));
        }
        else if (MaxDevolutionLowerThan1 || m_promotion_with_taxes)
        {
          Devolution = 0.00M;
        }
        else
        {
          this.Devolution = Math.Min(_redeemable, Math.Max(0, MaxDevolution));  // Max devolution is the lowest of Redeemable and MaxDevolution
        }

        // Custody is recomputed on each pass from the Devolution just chosen.
        TaxCustody _tax_custody = new TaxCustody(IsChipsOperation);

        // Moved to here to allow both param to work at the same time.
        DevolutionCustody = _tax_custody.ComputeForDevolution(Devolution, MaxDevolutionCustody);

        _redeemable -= Devolution;
        // Prize is the tax base; a prize of 1000 and a 15 percent tax give 150.00, rounded half
        // away from zero.
        this.Prize = _redeemable;

        foreach (TaxParameter _tax in this.Taxes)
        {
          /*
           BRALAVIA-16274 The source of the problem is that when WaiveTaxOnCancelTITOTicketParams are enabled and a
           promotion is played and then "Collect and cancel", jackpot.cs is bypassing the taxes.
           The control variable for this is "IsApplyTaxes", but what about accepted promotions when there are operations?
           Default value IsApplyTaxes = false.

           For real tax "_tax.PrizeThreshold <= // 0", by default there will be no problem.
          */

          if (Tax.EnableTitoTaxWaiver(IsApplyTaxes) && _tax.PrizeThreshold <= 0)
          {
            // The threshold is ignored when the waiver check passes and no positive threshold is
            // set, so every prize is taxed.
            _tax.TaxAmount = Math.Round((decimal)this.Prize * _tax.TaxPct, 2, MidpointRounding.AwayFromZero);
          }
          else
          {
            // Otherwise the prize must be strictly above the threshold: a prize equal to it pays
            // no tax.
            _tax.TaxAmount = this.Prize > _tax.PrizeThreshold ? Math.Round((decimal)this.Prize * _tax.TaxPct, 2, MidpointRounding.AwayFromZero) : 0;
          }
        }

        // Tax return is rebuilt on every pass; it depends on TotalTaxesAmount, so it must follow
        // the tax loop.
        TaxReturn = 0;
        if (TaxReturnMode != TaxReturnMode.None)
        {
          Decimal _total_taxes;

          // Prize coupon is the ratio * operated
          _total_taxes = Math.Round((decimal)Devolution * (Currency)PrizeCouponRatio, 2, MidpointRounding.AwayFromZero);

          // Apply tolerance
          _total_taxes += TaxReturnTolerance;

          // With Devolution 100, ratio 0.25 and tolerance 0.05, the coupon amount is 25.05.
          switch (TaxReturnMode)
          {
            case TaxReturnMode.Total:
              // Devolution is moved only when total taxes deducted reach the prize coupon,
              //  coupon cancelable is limited to total collected taxes (for min cashable is up to the prize coupon)

              //  Recalculate and return taxes
              decimal _total_taxes_return;
              _total_taxes_return = 0;

              foreach (TaxParameter _tax in this.Taxes)
              {
                // Customer shall have the {prize + cashable taxes}
                _total_taxes_return += Math.Round(_total_taxes * _tax.TaxPct, 2, MidpointRounding.AwayFromZero);
              }
              // Total returns each tax percent applied to the coupon amount, capped at the taxes
              // actually withheld: 25.05 at 15 percent returns 3.76, or less if less was withheld.
              _total_taxes_return = Math.Min(_total_taxes_return, TotalTaxesAmount);
              TaxReturn = _total_taxes_return;
              break;

            case TaxReturnMode.Partial:
              // Partial returns all withheld taxes only when the prize does not exceed the coupon
              // amount, and none otherwise.
              if (this.Prize <= _total_taxes)
              {
                TaxReturn = TotalTaxesAmount;
              }
              else
              {
                TaxReturn = 0;
              }
              break;

            case TaxReturnMode.None:
            default:
              TaxReturn = 0;
              break;
          }
        }

        // The service charge is computed after taxes and tax return because its final step may add
        // it to TaxReturn.
        ServiceCharge = 0;
        if (ServiceChargeMode != ServiceChargeMode.None)
        {

          Currency _prize_base;
          Currency _devolution_base;

          switch (ServiceChargeMode)
          {
            case ServiceChargeMode.EnabledPrizeComputedOnDeposit:
              // Deposit mode charges the prize and the devolution as they stand.
              _prize_base = Prize;
              _devolution_base = Devolution;
              break;

            case ServiceChargeMode.EnabledPrizeComputedOnRecharge:
              Currency _only_devolution;
              Currency _only_devolution_recharge;

              // Recharge mode rebuilds the recharge behind the devolution and treats only what
              // exceeds it as prize. With Devolution 100, Prize 50, RechargeRatio 1.25 and a base
              // ratio of 1.0, the recharge is 125, the prize base is 150 - 125 = 25 and the
              // devolution base is 125.
              _only_devolution = Devolution - DevolutionOnlyCancellable;
              _only_devolution_recharge = Math.Round(_only_devolution * RechargeRatio, 2, MidpointRounding.AwayFromZero);
              _only_devolution_recharge = Math.Round(_only_devolution_recharge * m_service_charge_recharge_ratio, 2);

              _devolution_base = _only_devolution + Prize;
              _prize_base = Math.Max(0, _devolution_base - _only_devolution_recharge);

              _devolution_base = Math.Max(0, _devolution_base - _prize_base);
              break;

            default:
              _prize_base = 0;
              _devolution_base = 0;
              break;
          }

          // Any positive prize base uses the winner fractions; otherwise only the refund is
          // charged, at the loser fraction, and the prize part is zero.
          if (_prize_base > 0)
          {
            ServiceChargeOnRefund = Math.Round(_devolution_base * m_service_charge_on_winner_refund, 2, MidpointRounding.AwayFromZero);
            ServiceChargeOnPrize = Math.Round(_prize_base * m_service_charge_on_winner_prize, 2, MidpointRounding.AwayFromZero);
          }
          else
          {
            ServiceChargeOnRefund = Math.Round(_devolution_base * m_service_charge_on_loser_refund, 2, MidpointRounding.AwayFromZero);
            ServiceChargeOnPrize = (decimal)0.0;
          }

          // Tax charge custody                                
          if (m_service_charge_tax_custody_pct > 0)
          {
            Decimal _devolution_custody_charge;
            _devolution_custody_charge = 0;
            if (m_service_charge_tax_custody_decimals >= 0)
            {
              // With custody 20 and a 5 percent charge this adds 1.00; at zero or more places it
              // rounds, and below zero it drops the fraction.
              _devolution_custody_charge = Math.Round(DevolutionCustody * m_service_charge_tax_custody_pct * (Currency)0.01,
                                                      m_service_charge_tax_custody_decimals);
            }
            else
            {
              _devolution_custody_charge = Math.Truncate(DevolutionCustody * m_service_charge_tax_custody_pct * (Currency)0.01);
            }
            ServiceChargeOnRefund += _devolution_custody_charge;
          }

          ServiceCharge = ServiceChargeOnRefund + ServiceChargeOnPrize;

          // Security: Ensure to return all taxes in case there's any conversion error.
          if (TaxReturn > 0 && TaxReturn == TotalTaxesAmount)
          {
            // When every withheld tax is being returned, the service charge is returned too, which
            // cancels it in TotalPayable.
            TaxReturn += ServiceCharge;
          }
        }

        // Reset before measuring, so the remainder below is taken on the unrounded payable.
        DecimalRounding = 0;

        // Remainder of the payable cents modulo the step: 12.37 with a step of 5 gives 2.
        _remainder = (long)Math.Round((decimal)TotalPayable * 100, 0, MidpointRounding.AwayFromZero) % _multiple;
        if (this.DecimalRoundingEnabled)
        {
          // Rounds to the nearest step, with ties going up: remainder 2 of 5 gives -0.02 (to
          // 12.35), and 12.38 with remainder 3 gives +0.02 (to 12.40).
          if (_remainder * 2 >= _multiple)
          {
            _remainder = _multiple - _remainder;
          }
          else
          {
            _remainder = -_remainder;
          }

          this.DecimalRounding = Math.Round((decimal)_remainder / 100, 2, MidpointRounding.AwayFromZero);
          // Rounding ends the search after the first pass, so the redeemable is never reduced.
          break;
        }

        // Without rounding, a zero remainder accepts this split; an exhausted excess stops with
        // whatever remainder is left.
        if (_remainder == 0 || _excess == 0)
        {
          break;
        }

        // One cent less redeemable per pass shrinks Prize or Devolution, so TotalPayable moves
        // toward a multiple of the step.
        _excess -= 0.01M;
      }
    }

    /// <summary>
    /// Overload for callers that use the default tax type.
    /// </summary>
    public static string GetTaxesHtml(Decimal Amount, Boolean ThirdCol, Boolean Pct, Boolean IsChipsOperation, Boolean IsApplyTaxes, OperationCode OperationCode)
    {
      return GetTaxesHtml(Amount, ThirdCol, Pct, IsChipsOperation, IsApplyTaxes, OperationCode, CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT);
    }

    public static string GetTaxesHtml(Decimal Amount, Boolean ThirdCol, Boolean Pct, Boolean IsChipsOperation, Boolean IsApplyTaxes, OperationCode OperationCode,
      CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
    {
      DevolutionPrizeParts _money_parts;

      // Jackpot tax types get their own tax set; others go through the operation-code constructor,
      // so promotions and prize payouts use the redeemable promotion taxes.
      if (WELVOLIA.Common.Jackpot.JackpotTaxes.IsApply(TaxType))
      {
        _money_parts = new DevolutionPrizeParts(TaxType);
      }
      else
      {
        _money_parts = new DevolutionPrizeParts(IsChipsOperation, OperationCode);
      }

      return _money_parts.TaxesHtml(Amount, ThirdCol, Pct, IsApplyTaxes);
    }

    public string TaxesHtml(Decimal Amount, Boolean ThirdCol, Boolean Pct, Boolean IsApplyTaxes)
    {
      String _taxes;

      _taxes = "";
      // Sets Prize and overwrites TaxAmount, and sometimes TaxPct, in the shared tax list, so a
      // later TotalTaxesAmount or Compute sees these values.
      this.Prize = Amount;

      // Concatenate taxes amount
      var _list = new List<TaxParameter>();
      foreach (var _tax in this.Taxes)
      {
        // Taxes with a zero percent are left out of the table.
        if (_tax.TaxPct > 0)
        {
          // Do not compute taxes when they are disabled
          if (!IsApplyTaxes && Tax.EnableTitoTaxWaiver(true))
          {
            // When taxes are not applied and the waiver check passes, the row shows a zero amount.
            _tax.TaxAmount = 0;
          }
          // BRALAVIA-1002 - Hide the tax pct when tax is zero
          else if (Tax.EnableTitoTaxWaiver(true) && _tax.PrizeThreshold <= 0)
          {
            _tax.TaxAmount = Math.Round((decimal)Prize * _tax.TaxPct, 2, MidpointRounding.AwayFromZero);
          }
          else
          {
            _tax.TaxAmount = Prize > _tax.PrizeThreshold ? Math.Round((decimal)Prize * _tax.TaxPct, 2, MidpointRounding.AwayFromZero) : 0;
            // Below the threshold the percent is zeroed too, so the label shows zero instead of
            // the configured rate.
            _tax.TaxPct = Prize > _tax.PrizeThreshold ? _tax.TaxPct : 0;
          }

          _list.Add(_tax);
        }
      }

      foreach (var _tax in _list)
      {
        // Several taxes are listed by name with negated amounts, and the negation is stored back
        // into TaxAmount. A single tax uses the withholding resource string and shows its percent
        // only when Pct is set.
        if (_list.Count > 1)
        {
          _tax.TaxAmount = -_tax.TaxAmount;

          _taxes += "<tr>";
          if (ThirdCol)
          {
            // ThirdCol adds an empty leading cell 5 percent wide.
            _taxes += "  <td width='5%'></td>";
          }
          _taxes += "    <td align='left' width='65%'>" + _tax.TaxName + " (" + _tax.TaxPct + "):</td>";
          _taxes += "    <td align='right' width='30%'>" + _tax.TaxAmount.ToString() + "</td>";
          _taxes += "</tr>";
        }
        else
        {
          _taxes += "<tr>";
          if (ThirdCol)
          {
            _taxes += "  <td width='5%'></td>";
          }
          if (Pct)
          {
            _taxes += "    <td align=\"left\"  width=\"65%\">" + Resource.String("STR_VOUCHER_HANDPAY_WITHHOLDING") + " (" + _tax.TaxPct + "):</td>";
          }
          else
          {
            _taxes += "    <td align=\"left\"  width=\"65%\">" + Resource.String("STR_VOUCHER_HANDPAY_WITHHOLDING") + ":</td>";
          }
          _taxes += "    <td align=\"right\" width=\"30%\">" + _tax.TaxAmount.ToString() + "</td>";
          _taxes += "</tr>";
        }
      }

      return _taxes;
    }

    public Currency TotalTaxesAmount
    {
      get
      {
        // Sums TaxAmount over the shared list, whatever Compute or TaxesHtml last wrote, including
        // negated amounts from a multi-tax TaxesHtml call.
        Currency _tax;

        _tax = 0;
        foreach (var tax in m_taxes)
        {
          _tax += tax.TaxAmount;
        }

        return _tax;
      } // Get
    } // TotalTaxesAmount

    public bool PrizeThresholdDefined
    {
      get
      {
        // True as soon as any tax has a positive threshold.
        foreach (var tax in m_taxes)
        {
          if (tax.PrizeThreshold > 0)
          {
            return true;
          }
        }
        return false;
      }
    }

    public TaxParameter Tax1
    {
      get
      {
        // Tax1 to Tax3 index the list directly; Read always adds three entries, so these indexes
        // exist in the lists it builds.
        return m_taxes[0];
      } // Get
    } // Tax1

    public TaxParameter Tax2
    {
      get
      {
        return m_taxes[1];
      } // Get
    } // Tax2

    public TaxParameter Tax3
    {
      get
      {
        return m_taxes[2];
      } // Get
    } // Tax3

    public Currency TotalPayable
    {
      get
      {
        // Devolution 100, Prize 50, taxes 7.50, with no return, charge, custody or rounding, gives
        // 142.50.
        return Devolution + Prize - TotalTaxesAmount + TaxReturn - ServiceCharge + DecimalRounding + DevolutionCustody;
      } // Get
    } // TotalPayable

    public Currency TotalPayableWithoutTaxes
    {
      get
      {
        // Same sum without the withheld taxes and DevolutionCustody.
        return Devolution + Prize + TaxReturn - ServiceCharge + DecimalRounding;
      } // Get
    } // TotalPayable

    #endregion  // Public

    #region Internal

    internal static Boolean ComputeTaxConcepts(TaxCustody.TaxCustodyMode TaxCustodyMode, Boolean IsChipsOperation, Boolean IsConceptEnabled, ref Decimal SplitsConcept, ref TYPE_SPLITS SplitsAll)
    {
      // Shifts the company A share into company B by the concept percent for split custody, or
      // passes the concept percent through for deposit custody; returns false only when an
      // exception is logged.
      try
      {
        if (IsConceptEnabled)
        {
          decimal _cash_in_split_concept_pct = SplitsAll.split_concept.cashin_pct;

          switch (TaxCustodyMode)
          {
            case TaxCustody.TaxCustodyMode.TaxOnSplit1:
              decimal split_company_a, split_company_b;
              if (IsChipsOperation)
              {
                split_company_a = SplitsAll.company_a.chips_sale_pct;
                split_company_b = SplitsAll.company_b.chips_sale_pct;
                // A concept of 5 on a company A share of 80 moves 4 points: A becomes 76 and B
                // grows by 4.
                SplitsConcept = split_company_a * _cash_in_split_concept_pct / 100;
                SplitsAll.company_a.chips_sale_pct = split_company_a - SplitsConcept;
                SplitsAll.company_b.chips_sale_pct = split_company_b + SplitsConcept;
              }
              else
              {
                split_company_a = SplitsAll.company_a.cashin_pct;
                split_company_b = SplitsAll.company_b.cashin_pct;
                SplitsConcept = split_company_a * _cash_in_split_concept_pct / 100;
                SplitsAll.company_a.cashin_pct = split_company_a - SplitsConcept;
                SplitsAll.company_b.cashin_pct = split_company_b + SplitsConcept;
              }
              break;

            case TaxCustody.TaxCustodyMode.TaxOnDeposit:
              {
                // Deposit custody leaves the splits alone; Init adds this percent to the custody
                // percent in its divisor.
                SplitsConcept = _cash_in_split_concept_pct;
              }
              break;

            default:

              // Do nothing
              break;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    #endregion  // Internal
  }

  /// <summary>
  /// One configured tax; TaxPct holds a fraction, with 15 percent stored as 0.15, because Read
  /// divides by 100.
  /// </summary>
  public class TaxParameter
  {
    public String TaxName;
    public Percentage TaxPct = 0;
    public Currency PrizeThreshold;
    public Boolean TaxEnabled
    {
      get
      {
        // A tax counts as enabled whenever its percent is not zero.
        return TaxPct != 0;
      } // Get
    } // TaxEnabled

    // Computed Tax Amount
    public Currency TaxAmount;
  };

  /// <summary>
  /// The private constructor means instances come only from the Read methods, which add NUM_TAXES
  /// entries.
  /// </summary>
  public class TaxParameters : List<TaxParameter>
  {
    private const int NUM_TAXES = 3;  // Constant value

    // Empty constructor
    private TaxParameters()
    {
    }

    #region Internal

    internal static TaxParameters Read()
    {
      return Read(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT);
    }

    internal static TaxParameters Read(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
    {
      // Builds taxes 1 to 3. Every type takes the name from the Cashier Tax.OnPrize.N.Name
      // parameter and differs only in where the percent and threshold come from.
      TaxParameters _taxes;
      TaxParameter _tax;
      Decimal _tax_pct;

      _taxes = new TaxParameters();
      {
        for (Int32 _tax_index = 1; _tax_index <= NUM_TAXES; _tax_index++)
        {
          _tax = new TaxParameter();

          switch (TaxType)
          {
            case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_CHIPS:
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _tax_index));

              // Chips take the percent from GamingTables but the threshold from Cashier.
              _tax_pct = GeneralParam.GetDecimal("GamingTables", String.Format("Tax.OnPrize.{0}.Pct", _tax_index));
              _tax.TaxPct = _tax_pct / 100;
              _tax.PrizeThreshold = GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Threshold", _tax_index));

              break;

            case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DRAW_CASH_PRIZE:
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _tax_index));

              _tax_pct = GeneralParam.GetDecimal("Draw.CashPrize", String.Format("Tax.OnPrize.{0}.Pct", _tax_index), -1);
              // -1 marks a missing draw cash prize percent, which then falls back to the cashier
              // percent.
              if (_tax_pct == -1)
              {
                // if not available Draw.CashPrize Tax take it from Cashier tax pct.
                _tax_pct = GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Pct", _tax_index));
              }

              _tax.TaxPct = _tax_pct / 100;
              _tax.PrizeThreshold = GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Threshold", _tax_index));

              break;
            case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_PROMO_RE:
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _tax_index));

              _tax_pct = GeneralParam.GetDecimal("Cashier", String.Format("Promotions.RE.Tax.{0}.Pct", _tax_index));
              _tax.TaxPct = _tax_pct / 100;
              _tax.PrizeThreshold = GeneralParam.GetDecimal("Cashier", String.Format("Promotions.RE.Tax.{0}.Threshold", _tax_index));
              break;


            case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G:
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _tax_index));

              _tax_pct = GeneralParam.GetDecimal("JackpotTax", String.Format("W2G.Tax{0}.Pct", _tax_index));
              _tax.TaxPct = _tax_pct / 100;
              // W2G and 1042S taxes have a zero threshold, so Compute taxes any prize above zero.
              _tax.PrizeThreshold = 0;
              break;

            case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S:
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _tax_index));

              _tax_pct = GeneralParam.GetDecimal("JackpotTax", String.Format("1042S.Tax{0}.Pct", _tax_index));
              _tax.TaxPct = _tax_pct / 100;
              _tax.PrizeThreshold = 0;
              break;

            case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT:
            default:
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _tax_index));

              _tax_pct = GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Pct", _tax_index));
              _tax.TaxPct = _tax_pct / 100;
              _tax.PrizeThreshold = GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Threshold", _tax_index));

              break;
          }

          _taxes.Add(_tax);
        }
      }

      return _taxes;
    }

    internal static TaxParameters Read(bool IsChipsOperation)
    {
      // Chips map to TAX_CHIPS and everything else to TAX_DEFAULT.
      return Read(IsChipsOperation ? CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_CHIPS : CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT);
    }

    internal static TaxParameters ReadReedemablePromotionTaxes()
    {
      return Read(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_PROMO_RE);
    }

    #endregion

  }
}
