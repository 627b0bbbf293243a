/*
 * Reads the tax-custody settings from general parameters once, in the constructor, and turns the
 * mode into a factor that converts an amount to its taxable base. ComputeForSplitA multiplies that
 * factor by the amount and the custody percentage. ComputeForDevolution inverts the same relation
 * to recover the recharge behind a refund, then reuses ComputeForSplitA. The static helpers reread
 * the parameters on every call.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Class to be used to store Tax Custody paramerters as
  /// well as to provide usefull methods to apply Tax Custody calculations.
  /// </summary>
  public class TaxCustody
  {
    #region Enums

    public enum TaxCustodyMode
    {
      None = 0,
      TaxOnSplit1 = 1,
      TaxOnDeposit = 2
    }

    public enum TaxCustodyType
    {
      Both = 0,
      OnlyMachines = 1,
      OnlyGamingTables = 2,
    }

    #endregion Enums

    #region Properties

    public TaxCustodyMode CustodyMode
    {
      get
      {
        Int32 _mode;

        _mode = m_tax_custody_mode;
        // Raw values 3 to 5 are variants of deposit taxation and report as TaxOnDeposit, and only
        // values above 5 become None; for example, 4 gives TaxOnDeposit and 6 gives None.
        if (_mode > (Int32)TaxCustodyMode.TaxOnDeposit && _mode <= (Int32)TaxCustodyMode.TaxOnDeposit + 3)
        {
          _mode = (Int32)TaxCustodyMode.TaxOnDeposit;
        }

        if (_mode > (Int32)TaxCustodyMode.TaxOnDeposit + 3)
        {
          _mode = (Int32)TaxCustodyMode.None;
        }

        return (TaxCustodyMode)_mode;
      }

    }

    #endregion Properties

    #region Members

    private readonly Int32 m_tax_custody_mode;
    private readonly Boolean m_is_tax_custody_enabled;
    private readonly Int32 m_tax_custody_type;
    private readonly Int32 m_show_tax_recharge_voucher;
    private readonly Decimal m_tax_custody_pct;
    private readonly String m_tax_custody_name;
    private readonly String m_tax_custody_concept;
    private readonly String m_tax_custody_refund_name;
    private readonly String m_tax_custody_series;
    private readonly Boolean m_tax_custody_voucher_show_sequence;
    private readonly Decimal m_tax_ieps_pct;
    private readonly Boolean m_tax_return;

    private readonly Decimal m_to_base_factor;

    #endregion Members

    #region Constructor

    public TaxCustody(Boolean isChips)
    {
      m_tax_custody_mode = GeneralParam.GetInt32("Cashier.TaxCustody", "Mode", (Int32)TaxCustodyMode.None);
      // This must follow the assignment of m_tax_custody_mode, since CustodyMode reads it; a raw 6
      // therefore counts as disabled.
      m_is_tax_custody_enabled = (CustodyMode > TaxCustodyMode.None);
      m_tax_custody_type = GeneralParam.GetInt32("Cashier.TaxCustody", "Type", 0);
      m_show_tax_recharge_voucher = GeneralParam.GetInt32("Cashier.TaxCustody", "Voucher.ShowTaxRechargeVoucher", 0);
      // For chips the fallback is m_tax_custody_pct itself, which is still zero at this point.
      m_tax_custody_pct = isChips ? GeneralParam.GetDecimal("GamingTables.TaxCustody", "Pct", m_tax_custody_pct) : GeneralParam.GetDecimal("Cashier.TaxCustody", "Pct");
      m_tax_custody_name = GeneralParam.GetString("Cashier.TaxCustody", "Voucher.Title", Resource.String("STR_VOUCHER_TAX_CUSTODY_CONCEPT"));
      m_tax_custody_concept = GeneralParam.GetString("Cashier.TaxCustody", "Voucher.Name", Resource.String("STR_CUSTODY_TAX_NAME"));
      m_tax_custody_refund_name = GeneralParam.GetString("Cashier.TaxCustody", "Voucher.RefundName", Resource.String("STR_VOUCHER_TAX_DEV_CUSTODY_TITLE"));
      m_tax_custody_series = GeneralParam.Value("Cashier.TaxCustody", "Series");
      m_tax_custody_voucher_show_sequence = GeneralParam.GetBoolean("Cashier.TaxCustody", "Voucher.ShowSequence", false);
      m_tax_ieps_pct = GeneralParam.GetDecimal("Cashier", "Split.A.Tax.Pct", 0);
      m_tax_return = GeneralParam.GetBoolean("Cashier.TaxCustody", "Return", true);

      switch (m_tax_custody_mode)
      {
        case (Int32)TaxCustodyMode.None:
          m_to_base_factor = 0;
          break;

        // Tax on Split 1
        case (Int32)TaxCustodyMode.TaxOnSplit1:
          m_to_base_factor = 0.1M;
          break;

        // Tax on Recharge
        case (Int32)TaxCustodyMode.TaxOnDeposit:
          // For example, a Pct of 16 gives 0.1 / 1.16, about 0.0862.
          m_to_base_factor = 0.1M / (1 + m_tax_custody_pct * 0.01M);
          break;

        case (Int32)TaxCustodyMode.TaxOnDeposit + 1:
          // Both the Split.A percentage and the custody percentage are divided out; for example, 8
          // and 16 give 0.1 / 1.08 / 1.16, about 0.0798.
          m_to_base_factor = 0.1M / (1 + m_tax_ieps_pct * 0.01M) / (1 + m_tax_custody_pct * 0.01M);
          break;

        case (Int32)TaxCustodyMode.TaxOnDeposit + 2:
          const Decimal _to_base = 0.1M;
          Decimal _tax_iva = 0;
          Decimal _tax_ieps = 1M;
          // With _tax_iva at zero the custody term equals 1, so only the Split.A percentage is
          // divided out; 8 gives 0.1 / 1.08, about 0.0926.
          m_to_base_factor = _to_base / (1 + m_tax_ieps_pct * 0.01M * _tax_ieps) / (1 + m_tax_custody_pct * 0.01M * _tax_iva);
          break;

        case (Int32)TaxCustodyMode.TaxOnDeposit + 3:
          // The factor is a configured percentage of the amount; for example, a BasePct of 10
          // gives 0.1.
          m_to_base_factor = 0.01M * (isChips ? GeneralParam.GetDecimal("GamingTables.TaxCustody", "BasePct", 0) : GeneralParam.GetDecimal("Cashier.TaxCustody", "BasePct"));
          break;

        // Negative modes and modes above 5 land here and yield a zero factor, so every computed
        // tax is zero.
        default:
          Log.Warning("Wrong Configuration: CustodyMode not valid.");
          m_to_base_factor = 0;
          break;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Compute the Custody Tax amount to be deducted from Devolution Amount.
    /// If the Tax Custody Return is active, a base amount is calculated and used to compute the Tax. The provided
    /// is substracted to Devolution if MaxDevCustody > Tax Amount. 
    /// 
    /// parameter "Cashier.TaxCustody" "Return" must be checked.
    /// </summary>
    public Decimal ComputeForDevolution(Decimal Devolution, Decimal MaxDevCustody)
    {
      if (!m_tax_return)
      {
        return 0;
      }

      // Recharge amount based on Devolution.
      Decimal _tax_deduct = (1 - m_to_base_factor * m_tax_custody_pct * 0.01M);
      // This inverts refund = recharge - tax: with factor 0.1 and Pct 10, _tax_deduct is 0.99, so
      // a 990 refund implies a 1000 recharge whose tax is 10.00, which is then clamped to between
      // 0 and MaxDevCustody.
      Decimal _tax_recharge = Devolution / _tax_deduct;

      // Tax amount based on Recharge amount devolved
      Decimal _tax = ComputeForSplitA(_tax_recharge);

      // checks not to exceed Maximum devolution amount
      _tax = Math.Max(0, Math.Min(_tax, MaxDevCustody));

      return _tax;
    }

    /// <summary>
    /// Compute the Custody Tax amount to be applied on a given SplitA.
    /// </summary>
    public Decimal ComputeForSplitA(Decimal SplitA)
    {
      // Rounds to cents with Math.Round's default to-even midpoint rule; for example, factor 0.1,
      // Pct 10 and SplitA 1000 give 10.00.
      return Math.Round(m_to_base_factor * SplitA * m_tax_custody_pct * 0.01M, 2);
    }

    public static Int32 Type()
    {
      return GeneralParam.GetInt32("Cashier.TaxCustody", "Type", 0);
    }

    public static Boolean IsEnabled()
    {
      // This tests the raw parameter, not the remapped CustodyMode.
      return GeneralParam.GetInt32("Cashier.TaxCustody", "Mode", (Int32)TaxCustodyMode.None) > (Int32)TaxCustodyMode.None;
    }

    public static TaxCustodyMode ApplyCustodyConfigurationCalculateRatio(Boolean IsChipsOperation)
    {
      // Type 0 applies to every operation, 2 only to chips and 1 only to non-chips; when custody
      // applies, a new instance is built just to read its remapped mode.
      if (IsEnabled() && (Type() == (Int32)TaxCustodyType.Both ||
                          (Type() == (Int32)TaxCustodyType.OnlyGamingTables && IsChipsOperation) ||
                          (Type() == (Int32)TaxCustodyType.OnlyMachines && !IsChipsOperation)))
        return new TaxCustody(IsChipsOperation).CustodyMode;

      return TaxCustodyMode.None;
    }

    #endregion
  }
}
