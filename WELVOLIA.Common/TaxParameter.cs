/*
 * Holds the settings and computed amounts for prize taxes, and builds the tax lists used for each
 * kind of operation. Every TaxParameters reader returns three TaxParameter entries, numbered 1 to
 * 3. Their names, rates and thresholds come from general parameters picked by tax type. For the
 * 1042S type with a country, the rates come from the TAX_BY_COUNTRY table instead. Rates are
 * stored as fractions, so a configured 15 becomes 0.15. A TaxParameter with SplitedAmounts reports
 * TaxAmount and TaxBase as totals of its parts, and RoundValue turns amounts into whole units.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using WELVOLIA.Common.TITA;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// One tax line: its configuration (name, rate, threshold, rounding) plus the amounts computed
  /// for a single operation.
  /// </summary>
  public class TaxParameter
  {
    public CashierSessionInfo Cashier { get; set; }
    public DateTime Date { get; set; }

    /// <summary>
    /// Backing values used only while SplitedAmounts is null; once parts exist, the getters report
    /// totals of the parts instead.
    /// </summary>
    private Currency _tax_amount;
    private Currency _tax_base;

    public string TaxName;
    /// <summary>
    /// Stored as a fraction, not a percent; zero means the tax is off, as TaxEnabled shows.
    /// </summary>
    public Percentage TaxPct = (Percentage)0;
    public eRoundMode TaxRoundingMode;
    public Currency PrizeThreshold;
    public Currency TaxAmountApplied;
    public Currency NetAmount;                    // Only for reporting!!
    public TaxType Type;
    public long OperationId =0;
    /// <summary>
    /// When set, this entry becomes a total of its parts: TaxAmount and TaxBase ignore their own
    /// backing fields.
    /// </summary>
    public List<TaxParameter> SplitedAmounts = null;
    public long ValidationNumber = 0;
    public Currency TaxAmountB;

    // Common methods to both paradigms

    public TaxParameter()
    {
      // Starts with a fresh cashier session object so Cashier is never null on a new instance.
      this.Cashier = new CashierSessionInfo();
    }

    /// <summary>
    /// A rate of exactly zero disables the tax, as for tournament prizes; a negative rate still
    /// counts as enabled.
    /// </summary>
    public Boolean TaxEnabled { get { return TaxPct != 0; } }

    // PROPERTIES
    public Currency TaxAmountRounded { get; set; }
    public Currency BaseTaxAmountRounded { get; set; }

    /// <summary>
    /// Recursive total: each part's TaxAmount is read through this same getter, so parts that are
    /// split again are summed down to their leaves.
    /// </summary>
    public Currency TaxAmount
    {
      get
      {
        Currency _t = 0;

        // An empty but non-null list yields 0, not the stored amount.
        if (SplitedAmounts != null)
        {
          foreach (TaxParameter p in SplitedAmounts)
          {
            _t += p.TaxAmount;
          }

          return _t;
        }
        else
        {
          return _tax_amount;
        }
      }
      set { _tax_amount = value; }
    }

    /// <summary>
    /// Unlike TaxAmount, this reads each part's stored base directly, so a part's own split list
    /// does not take part in the sum.
    /// </summary>
    public Currency TaxBase
    {
      get
      {
        Currency _b = 0;

        if (SplitedAmounts != null)
        {
          foreach (TaxParameter p in SplitedAmounts)
          {
            _b += p._tax_base;
          }

          return _b;
        }
        else
        {
          return _tax_base;
        }
      }
      set { _tax_base = value; }
    }

    // FUNCTIONS

    public TaxParameter Clone()
    {
      // The copy gets the current getter values of TaxAmount and TaxBase, so split totals become
      // plain stored amounts and the copy has no SplitedAmounts. Cashier is shared, not
      // duplicated. The rounded amounts, ValidationNumber and TaxAmountB are not copied.
      TaxParameter _n;

      _n = new TaxParameter();

      _n.TaxName = TaxName;
      _n.TaxPct = TaxPct;
      _n.PrizeThreshold = PrizeThreshold;
      _n.TaxRoundingMode = TaxRoundingMode;
      _n.TaxAmount = TaxAmount;
      _n.TaxAmountApplied = TaxAmountApplied;
      _n.TaxBase = TaxBase;
      _n.NetAmount = NetAmount;
      _n.Type = Type;
      _n.OperationId = OperationId;
      _n.Cashier = Cashier;
      _n.Date = Date;

      return _n;
    }

    /// <summary>
    /// Gets rounding mode for taxes in jackpots and manual awards
    /// </summary>
    /// <returns></returns>
    public static eRoundMode RoundingMode()
    {
      // The stored integer is cast directly to eRoundMode; a missing parameter gives mode 0.
      return (eRoundMode)GeneralParam.GetInt32("JackpotTax", "1042S.DecimalRounding.Mode", 0);
    } // RoundingMode

  } // Tax_Paramater

  /// <summary>
  /// A list of taxes that can only be built by the static readers below, because the constructor is
  /// private.
  /// </summary>
  public class TaxParameters : List<TaxParameter>
  {
    /// <summary>
    /// Slot count; the parameter keys use the indexes 1 to NUM_TAXES.
    /// </summary>
    private const int NUM_TAXES = 3;
    private TaxParameters()
    { }

    internal static TaxParameters Read()

    {
      // With no type given, the plain cashier taxes are used.
      return Read(ENUM_TAX_TYPE.CASHIER_TAX);
    }

    /// <summary>
    /// Only the 1042S type depends on the country; every other type ignores Country.
    /// </summary>
    internal static TaxParameters Read(ENUM_TAX_TYPE TaxType, Int32 Country)
    {
      if (TaxType == ENUM_TAX_TYPE.TAX_1042S)
      {
        return GetCountryTaxes(Country);
      }

      return Read(TaxType);
    }
    /// <summary>
    /// Reads the three rates for a country from the database. If there is no row, or any error
    /// occurs (such as a failed cast of a null column), it falls back to the 1042S rates in general
    /// parameters.
    /// </summary>
    internal static TaxParameters GetCountryTaxes(Int32 CountryId)
    {
      StringBuilder _sb;
      TaxParameters _tax_paremeters;
      TaxParameter _tax_1;
      TaxParameter _tax_2;
      TaxParameter _tax_3;

      _sb = new StringBuilder();

      _sb.AppendLine("          SELECT   TBC_TAX1_PERCENTAGE                ");
      _sb.AppendLine("                 , TBC_TAX2_PERCENTAGE                ");
      _sb.AppendLine("                 , TBC_TAX3_PERCENTAGE                ");
      _sb.AppendLine("            FROM   TAX_BY_COUNTRY                     ");
      _sb.AppendLine("           WHERE   TBC_COUNTRY_ID  = @CountryId       ");
      _sb.AppendLine("           AND     TBC_TAX_TYPE    = @TaxType         ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@CountryId", SqlDbType.Int).Value = CountryId;
            // The table row must match both the country and the 1042S type.
            _cmd.Parameters.Add("@TaxType", SqlDbType.Int).Value = (Int32)ENUM_TAX_TYPE.TAX_1042S;

            using (DataTable _dt_tax = new DataTable())
            {
              _dt_tax.Load(_cmd.ExecuteReader());

              // Only the first row is used if the table holds several for the same country and
              // type.
              if (_dt_tax.Rows.Count > 0)
              {
                // Example: a stored TBC_TAX1_PERCENTAGE of 30 becomes TaxPct 0.30, with the name
                // taken from the Tax.OnPrize.1.Name parameter.
                _tax_1 = FillCountryTaxParameter(1, (decimal)_dt_tax.Rows[0]["TBC_TAX1_PERCENTAGE"], TaxParameter.RoundingMode());
                _tax_2 = FillCountryTaxParameter(2, (decimal)_dt_tax.Rows[0]["TBC_TAX2_PERCENTAGE"], TaxParameter.RoundingMode());
                _tax_3 = FillCountryTaxParameter(3, (decimal)_dt_tax.Rows[0]["TBC_TAX3_PERCENTAGE"], TaxParameter.RoundingMode());

                _tax_paremeters = new TaxParameters();

                _tax_paremeters.Add(_tax_1);
                _tax_paremeters.Add(_tax_2);
                _tax_paremeters.Add(_tax_3);

                return _tax_paremeters;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached both when no row matched and after a logged exception.
      return Read(ENUM_TAX_TYPE.TAX_1042S);
    }
    /// <summary>
    /// Thresholds are always zero for country taxes, so the tax applies from the first unit of the
    /// prize.
    /// </summary>
    internal static TaxParameter FillCountryTaxParameter(Int32 TaxId, Decimal taxValue, eRoundMode TaxRoundigMode)
    {
      return new TaxParameter
      {
        TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", TaxId)),
        TaxPct = (Percentage)(taxValue / 100),
        PrizeThreshold = (Currency)0,
        TaxRoundingMode = TaxRoundigMode,
      };
    }

    /// <summary>
    /// Builds the NUM_TAXES entries for the given type. All types share the cashier tax names; the
    /// rate and threshold keys differ by type.
    /// </summary>
    internal static TaxParameters Read(ENUM_TAX_TYPE TaxType)
    {
      TaxParameters _tax_parameters;
      TaxParameter _tax;
      Decimal _pct;

      _tax_parameters = new TaxParameters();

      for (int _i = 1; _i <= NUM_TAXES; _i++)
      {
        _tax = new TaxParameter();

        switch (TaxType)
        {
          case ENUM_TAX_TYPE.GAMING_TABLES_TAX:
            {
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _i));
              _pct = GeneralParam.GetDecimal("GamingTables", String.Format("Tax.OnPrize.{0}.Pct", _i));
              _tax.TaxPct = (Percentage)(_pct / 100);
              _tax.PrizeThreshold = (Currency)GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Threshold", _i));
            }
            break;

          case ENUM_TAX_TYPE.DRAW_RECHARGE_TAX:
            {
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _i));
              // The default -1 marks a missing draw-specific rate. Example: if Draw.CashPrize has
              // no Tax.OnPrize.2.Pct, the cashier's Tax.OnPrize.2.Pct is used. A rate configured
              // as exactly -1 is treated the same way.
              _pct = GeneralParam.GetDecimal("Draw.CashPrize", String.Format("Tax.OnPrize.{0}.Pct", _i), -1);
              if (_pct == -1)
              {
                _pct = GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Pct", _i));
              }
              _tax.TaxPct = (Percentage)(_pct / 100);
              _tax.PrizeThreshold = (Currency)GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Threshold", _i));
            }
            break;

          case ENUM_TAX_TYPE.REEDEMABLE_PROMOTIONS_TAX:
            {
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _i));
              _pct = GeneralParam.GetDecimal("Cashier", String.Format("Promotions.RE.Tax.{0}.Pct", _i));
              _tax.TaxPct = (Percentage)(_pct / 100);
              _tax.PrizeThreshold = (Currency)GeneralParam.GetDecimal("Cashier", String.Format("Promotions.RE.Tax.{0}.Threshold", _i));
            }
            break;

          case ENUM_TAX_TYPE.W2G_TAX:
            {
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _i));
              _pct = GeneralParam.GetDecimal("JackpotTax", String.Format("W2G.Tax{0}.Pct", _i));
              _tax.TaxPct = (Percentage)(_pct / 100);
              _tax.PrizeThreshold = (Currency)0;
            }
            break;

          case ENUM_TAX_TYPE.TAX_1042S:
            {
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _i));
              _pct = GeneralParam.GetDecimal("JackpotTax", String.Format("1042S.Tax{0}.Pct", _i));
              _tax.TaxPct = (Percentage)(_pct / 100);
              _tax.PrizeThreshold = (Currency)0;
            }
            break;

          case ENUM_TAX_TYPE.TAX_ON_TOURNAMENTS_PRIZES:
            {
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _i));
              // Zero rate makes TaxEnabled false for all three tournament taxes.
              _tax.TaxPct = 0;
              _tax.PrizeThreshold = (Currency)0;
            }
            break;

          // Any unlisted type falls through to the cashier rates and thresholds.
          case ENUM_TAX_TYPE.CASHIER_TAX:
          default:
            {
              _tax.TaxName = GeneralParam.GetString("Cashier", String.Format("Tax.OnPrize.{0}.Name", _i));
              _pct = GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Pct", _i));
              _tax.TaxPct = (Percentage)(_pct / 100);
              _tax.PrizeThreshold = (Currency)GeneralParam.GetDecimal("Cashier", String.Format("Tax.OnPrize.{0}.Threshold", _i));
            }
            break;
        }

        _tax_parameters.Add(_tax);
      }

      return _tax_parameters;
    }

    // Get Tax parameters according to chips operation (export/import)
    internal static TaxParameters Read(Boolean IsChipsOperation)
    {
      // Chip import/export operations use the gaming-table rates; everything else uses the cashier
      // rates.
      return Read(IsChipsOperation ? ENUM_TAX_TYPE.GAMING_TABLES_TAX : ENUM_TAX_TYPE.CASHIER_TAX);
    }

    internal static TaxParameters ReadReedemablePromotionTaxes()
    {
      return Read(ENUM_TAX_TYPE.REEDEMABLE_PROMOTIONS_TAX);
    }

    /// <summary>
    /// Get the tax parameters for a tournament prize.
    /// </summary>
    /// <returns></returns>
    internal static TaxParameters ReadTournamentPrizeTaxes()
    {
      return Read(ENUM_TAX_TYPE.TAX_ON_TOURNAMENTS_PRIZES);
    }

    /// <summary>
    /// Stores the result in TaxAmountRounded and leaves TaxAmount unchanged.
    /// </summary>
    public static void RoundTax(ref TaxParameter ApplyTax)
    {
      // Save value in TaxAmountRounded
      ApplyTax.TaxAmountRounded = RoundValue(ApplyTax.TaxAmount, ApplyTax.TaxRoundingMode);
    }

    // Rounding amounts without presentation mode
    public static Currency RoundValue(Currency Amount, eRoundMode RoundingMode)
    {
      // Rounds to whole units with no decimals kept.
      switch(RoundingMode)
      {
        case eRoundMode.ROUND_NEAREST:
          // Math.Round defaults to round-half-to-even, so 2.5 gives 2 and 3.5 gives 4.
          return Math.Round(Amount);

        case eRoundMode.ROUND_UP:
          // Always rounds toward the larger value: 2.1 gives 3, and -2.1 gives -2.
          return Math.Ceiling(Amount);

        case eRoundMode.DO_NOT_ROUND:
        default:
          return Amount;
      }
    }
  } // TaxParameters

  /// <summary>
  /// Define basic structures for EN/DIS TaxProviders
  /// </summary>
  public class Split_Tax_Amount
  {
    public Split_Tax_Amount()
    {
      m_tax = 0.0m;
      m_gross_amount = 0.0m;
    }
    /// <summary>
    /// Derived on every read and never stored. Example: GrossAmount 100 with Tax 15 gives Base 85.
    /// </summary>
    public Currency Base
    {
      get
      {
        return m_gross_amount - m_tax;
      }
    }
    public Currency Tax
    {
      get
      {
        return m_tax;
      }
      set
      {
        m_tax = value;
      }
    }
    public Currency GrossAmount
    {
      get
      {
        return m_gross_amount;
      }
      set
      {
        m_gross_amount = value;
      }
    }

    private Currency m_tax;
    private Currency m_gross_amount;
  }


} // WELVOLIA.Common
