using System;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Reads every setting once in the constructor, so a changed general parameter only takes effect
  /// on a new instance.
  /// </summary>
  public partial class TaxCustody
  {
    private readonly Int32 m_tax_custody_mode;                        // Mode
    private readonly Boolean m_is_tax_custody_enabled;                // Mode != 0
    private readonly Int32 m_tax_custody_type;
    private readonly Int32 m_show_tax_recharge_voucher;
    private readonly decimal m_tax_custody_pct;                       // Pct
    private readonly decimal m_tax_custody_devolution_pct;            // DevolutionPct
    private readonly String m_tax_custody_name;                       // Voucher.Name
    private readonly String m_tax_custody_concept;                    // Voucher.Title
    private readonly String m_tax_custody_refund_name;                // Voucher.RefundName
    private readonly String m_tax_custody_series;                     // Series
    private readonly Boolean m_tax_custody_voucher_show_sequence;
    private readonly decimal m_tax_ieps_pct;                          // Cashier Tax Pct
    private readonly Int32 m_tax_return;                              // Change for buggy plays / return only winner / etc..
    private readonly decimal m_to_base_factor;

    public enum TaxCustodyType
    {
      Both = 0,
      OnlyMachines = 1,
      OnlyGamingTables = 2
    }

    // Enumerates the different tax custody types of operation.
    public enum TaxCustodyMode
    {
      None = 0,
      TaxOnSplit1 = 1,        // Calc @tax_custody = PlayedWonAmount * SPLIT1 * Pct
      TaxOnDeposit = 2,       // Calc @tax_custody = Amount * Pct / (1 + Pct)
    }

    public enum TaxCustodyReturn
    {
      None = 0,               // Not return custody at all.
      ReturnAll = 1,          // Return custody always.
      ReturnOnlyWinner = 2,   // Return custody only if is winner.
      ReturnOnlyLoser = 3,    // Return custody only if is player.
    }

    public TaxCustodyMode CustodyMode
    {
      get
      {
        Int32 _tax_custody_mode;

        // Stored modes 3, 4 and 5 (deposit variants in the constructor switch, which still uses
        // the raw stored value for the base factor) are reported as TaxOnDeposit, and values above
        // 5 as None.
        _tax_custody_mode = m_tax_custody_mode >= 3 && m_tax_custody_mode <= 5 ? 2 : m_tax_custody_mode;   // 3..5->2 : TaxOnPrize is not used anymore, TaxOnDeposit is used instead
        _tax_custody_mode = _tax_custody_mode > 5 ? 0 : _tax_custody_mode;       // Values above 5 are treated as None

        return (TaxCustodyMode)_tax_custody_mode;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: TaxCustody Constructor.
    //
    //  PARAMS:
    //      - INPUT: Boolean IsChips
    //
    //      - OUTPUT: none
    //
    // RETURNS:  Class TaxCustody
    public TaxCustody(bool isChips)
    {
      m_tax_custody_mode = GeneralParam.GetInt32("Cashier.TaxCustody", "Mode", 0);
      // Enabled is derived from the mapped mode, so a stored mode above 5 gives false here while
      // IsEnabled, which reads the raw value, gives true.
      m_is_tax_custody_enabled = (CustodyMode > 0);
      m_tax_custody_type = GeneralParam.GetInt32("Cashier.TaxCustody", "Type", (Int32)TaxCustodyType.Both);
      m_show_tax_recharge_voucher = GeneralParam.GetInt32("Cashier.TaxCustody", "Voucher.ShowTaxRechargeVoucher", 0);

      // Percentages are whole numbers and are scaled by 0.01 wherever they are used; for example 5
      // means 5%.
      m_tax_custody_pct = isChips ? GeneralParam.GetDecimal("GamingTables.TaxCustody", "Pct", m_tax_custody_pct) :
                                    GeneralParam.GetDecimal("Cashier.TaxCustody", "Pct");      // 0.05 (5%): Prize Gross * IEPS * TOTAL

      m_tax_custody_name = GeneralParam.GetString("Cashier.TaxCustody", "Voucher.Title", Resource.String("STR_VOUCHER_TAX_CUSTODY_CONCEPT"));
      m_tax_custody_concept = GeneralParam.GetString("Cashier.TaxCustody", "Voucher.Name", Resource.String("STR_CUSTODY_TAX_NAME"));
      m_tax_custody_refund_name = GeneralParam.GetString("Cashier.TaxCustody", "Voucher.RefundName", Resource.String("STR_VOUCHER_TAX_DEV_CUSTODY_TITLE"));
      m_tax_custody_series = GeneralParam.Value("Cashier.TaxCustody", "Series");
      m_tax_custody_voucher_show_sequence = GeneralParam.GetBoolean("Cashier.TaxCustody", "Voucher.ShowSequence", false);

      m_tax_ieps_pct = GeneralParam.GetDecimal("Cashier", "Split.A.Tax.Pct", 0);                   // 0.16 (16%): Prize Gross * IEPS
      m_tax_custody_devolution_pct = isChips ? GeneralParam.GetDecimal("GamingTables.TaxCustody", "DevolutionPct", m_tax_custody_pct) :
                                               GeneralParam.GetDecimal("Cashier.TaxCustody", "DevolutionPct", m_tax_custody_pct);     // 0.0 (0%)
      m_tax_return = GeneralParam.GetInt32("Cashier.TaxCustody", "Return", (Int32)TaxCustodyReturn.ReturnAll);

      switch (m_tax_custody_mode)
      {
        //               
        // @tax_custody = 0
        // RE           = @gross_amount - @net_amount + @tax_custody 
        // Reserve      = RE - @tax_custody
        //

        case (Int32)TaxCustodyMode.None:
          m_to_base_factor = 0;
          break;

        //
        // @tax_custody = PlayedWonAmount * SPLIT1 * Pct
        // RE           = @gross_amount - (@net_amount+@tax_custody)
        // Reserve      = RE - @tax_custody
        //

        case (Int32)TaxCustodyMode.TaxOnSplit1: // Tax on split A

          m_to_base_factor = (decimal)0.1;
          break;

        //
        // @tax_custody = (@gross_amount - @net_amount) / (1 + Pct)
        // RE           = (@gross_amount - @net_amount) - @iva = (@gross_amount - @net_amount) * (Pct * (1 + Pct)) = (@gross_amount - @net_amount) * Pct / 1 + Pct
        // Reserve      = RE - @tax_custody
        //

        case (Int32)TaxCustodyMode.TaxOnDeposit: // Tax on recharge or Tax on prize for all PRIZES

          // Example: with Pct 5 the factor is 0.1 / 1.05, about 0.095238.
          m_to_base_factor = (decimal)0.1 / (1 + m_tax_custody_pct * (decimal)0.01);
          break;

        //
        // @tax_custody  = PlayedWonAmount * SPLIT1 * Pct / (1 + IEPS) / (1 + Pct)
        // RE            = PlayedWonAmount * SPLIT1 * Pct = @tax_custody * (1 + IEPS) * (1 + Pct) - @tax_custody
        // Cashier_tax   = RE * IEPS / (1 + IEPS)
        // Reserve       = RE - Cashier_tax - @tax_custody = RE - RE * IEPS / (1 + IEPS) - @tax_custody =
        //               = PlayedWonAmount * SPLIT1 * Pct - PlayedWonAmount * SPLIT1 * Pct / (1 + IEPS) - PlayedWonAmount * SPLIT1 * Pct / (1 + IEPS) / (1 + Pct) =
        //               = PlayedWonAmount * SPLIT1 * Pct / (1 + IEPS) / (1 + Pct)
        //

        case 3: // Tax on prize IEPS
          // Example: with IEPS 16 and Pct 5 the factor is 0.1 / 1.16 / 1.05, about 0.082102.
          m_to_base_factor = (decimal)0.1 / (1 + m_tax_ieps_pct * (decimal)0.01) / (1 + m_tax_custody_pct * (decimal)0.01);
          break;

        //
        // @isr_tax_custody = TOTAL * TxPct
        // Reserve = RE = @isr_tax_custody
        //
        case 4: // Tax on payment
          decimal _iepsFactor;
          decimal _custodyFactor;
          _custodyFactor = 0;
          // With the custody factor at 0 the custody divisor is 1, so only IEPS reduces the base:
          // 0.1 / (1 + IEPS * 0.01).
          _iepsFactor = 1;

          m_to_base_factor = ((decimal)0.1) / (1 + m_tax_ieps_pct * (decimal)0.01 * _iepsFactor)
                               / (1 + m_tax_custody_pct * (decimal)0.01 * _custodyFactor);
          break;

        // @tax_custody = Amount * TxPct
        // @base_from_amount = Amount * TxBasePct
        // Reserve = RE = @tax_custody
        //
        case 5: // Percentage on amount
          // For mode 5 the factor is the configured BasePct as a fraction; for example BasePct 30
          // gives 0.3.
          m_to_base_factor = (isChips ? GeneralParam.GetDecimal("GamingTables.TaxCustody", "BasePct", 0) :
                                        GeneralParam.GetDecimal("Cashier.TaxCustody", "BasePct")) * (decimal)0.01;
          break;

        //
        // ERROR
        //  

        default:
          // Unknown modes fall back to a zero factor, so ComputeForSplitA returns 0 for every
          // amount.
          Log.Warning("Wrong Configuration: CustodyMode not valid.");
          m_to_base_factor = 0;
          break;
      }

    } // TaxCustody

    //------------------------------------------------------------------------------
    // PURPOSE: Compute the custody to return for a devolution.
    //
    //  PARAMS:
    //      - INPUT: decimal Devolution, decimal Prize, decimal MaxDevCustody, decimal MaxDevolution
    //
    //      - OUTPUT: none
    //
    // RETURNS:  Computted Devolution for custody
    public decimal ComputeForDevolution(decimal Devolution, decimal Prize, decimal MaxDevCustody, decimal MaxDevolution)
    {

      // Depending on *ReturnParam* configuration
      switch ((TaxCustodyReturn)m_tax_return)
      {
        case TaxCustodyReturn.None:

          return 0;

        case TaxCustodyReturn.ReturnOnlyWinner:

          if (Prize <= 0)
          {
            return 0;
          }

          break;

        case TaxCustodyReturn.ReturnOnlyLoser:

          if (Prize > 0)
          {
            return 0;
          }

          break;
      }

      // Allowed to devolute custody.
      if (m_tax_custody_pct == 0)
      {
        return 0;
      }

      decimal _factor;
      decimal _prize_taxed;
      decimal _maxRE;
      decimal _maxDevolutionBaseTax;
      decimal _cashier_tax;

      // Applying custody to a devolution, the Custody can be bigger than devolution itself
      _factor = 1 - m_to_base_factor * m_tax_custody_pct * (decimal)0.01;
      _prize_taxed = Devolution / _factor;

      // Compute custody for the devolution
      _cashier_tax = ComputeForSplitA(_prize_taxed);
      // Apply devolution percentage
      _cashier_tax = _cashier_tax * m_tax_custody_devolution_pct / m_tax_custody_pct;

      // Also apply limit to devolution set by max_redeem
      _maxRE = MaxDevolution / _factor;
      _maxDevolutionBaseTax = ComputeForSplitA(_maxRE);
      _maxDevolutionBaseTax = _maxDevolutionBaseTax * m_tax_custody_devolution_pct / m_tax_custody_pct;

      // Do not exceed max devolution per session / games.
      _cashier_tax = Math.Min(_cashier_tax, _maxDevolutionBaseTax);

      // Do not exceed limit
      _cashier_tax = Math.Max(0, Math.Min(_cashier_tax, MaxDevCustody));

      // Round to two decimals to eliminate rounding problems at calling point.
      _cashier_tax = Math.Round(_cashier_tax, 2);

      return _cashier_tax;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Compute Split A tax
    //
    //  PARAMS:
    //      - INPUT: decimal SplitA
    //
    //      - OUTPUT: none
    //
    // RETURNS:  decimal @tax_custody_amount
    public decimal ComputeForSplitA(decimal SplitA)
    {
      return Math.Round(m_to_base_factor * SplitA * m_tax_custody_pct * (decimal)0.01, 2);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get Tax Custody Type
    //
    //  PARAMS:
    //      - INPUT: 
    //      - OUTPUT: 
    // RETURNS:  Int32 Result
    //      OnlyMachines = 1        for Machines
    //      OnlyGamingTables = 2      for Gambling Tables
    //      Both = 0                for Both Mode
    public static Int32 Type()
    {
      return GeneralParam.GetInt32("Cashier.TaxCustody", "Type", (Int32)TaxCustodyType.Both);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Check if Tax Custody is Enabled
    //
    //  PARAMS:
    //      - INPUT: 
    //      - OUTPUT: 
    // RETURNS:  Boolean Result
    public static Boolean IsEnabled()
    {
      return GeneralParam.GetInt32("Cashier.TaxCustody", "Mode", 0) > 0;
    }

    /// <summary>
    /// Returns None when custody is disabled or the configured Type excludes this kind of operation
    /// (chips or machines); otherwise returns the mapped mode of a fresh instance.
    /// </summary>
    public static TaxCustodyMode ApplyCustodyConfigurationCalculateRatio(bool IsChipsOperation)
    {
      if (IsEnabled())
      {
        // Type() reads the general parameter again on each comparison.
        if (Type() == (Int32)TaxCustodyType.Both ||
            ((Type() == (Int32)TaxCustodyType.OnlyGamingTables) && IsChipsOperation) ||
            ((Type() == (Int32)TaxCustodyType.OnlyMachines) && !IsChipsOperation))
        {
          TaxCustody _tax_custody;

          _tax_custody = new TaxCustody(IsChipsOperation);

          return _tax_custody.CustodyMode;
        }
      }

      return TaxCustodyMode.None;
    }
  }
}
