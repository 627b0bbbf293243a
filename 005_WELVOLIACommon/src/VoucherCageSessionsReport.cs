/*
 * Builds the HTML content of a cage session report voucher from the tables of a
 * CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT. The constructor loads the template, fills the
 * label strings and then renders each section into a template parameter. Several sections share
 * state through instance accumulators, so the order of the section calls matters. CageStockHtml
 * fills the national-currency, chip and foreign-currency totals that CageSummaryHtml later prints.
 * CageTransactions fills the per-currency deposit, withdrawal and result dictionaries that
 * CageDepositsWithdrawsHtml later prints. The other sections read only their own table.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using WELVOLIA.Common;

#endregion // Using

namespace WELVOLIA.Common
{
  /// <summary>
  /// A Voucher whose constructor does all the work. The finished report lives in the base class's
  /// parameters and strings, set through SetParameterValue, AddString, AddMultipleLineString and
  /// AddCurrency. Each instance renders one report, because the accumulator fields are filled once
  /// during construction and are never reset.
  /// </summary>
  public class VoucherCageSessionsReport : Voucher
  {
    /// <summary>
    /// Caller options for the report. In this class only BackColor is read, by
    /// LoadVoucherResources, to build the page background style.
    /// </summary>
    public class ParametersCageSessionsReport
    {
      public String CageSessionId;
      public Color BackColor;
      public GU_USER_TYPE UserType;

      /// <summary>
      /// BackColor is not set here, so it keeps the default Color value unless the caller assigns
      /// it.
      /// </summary>
      public ParametersCageSessionsReport()
      {
        this.CageSessionId = String.Empty;
        this.UserType = GU_USER_TYPE.NOT_ASSIGNED;
      } // ParametersCageSessionReport
    }
    /// <summary>
    /// Sort key for one cage meter row in the transactions section. Order holds the row's position
    /// in the filtered, ORDEN-sorted selection. The remaining fields carry the row's currency,
    /// source target and concept, which the HTML builder reads back.
    /// </summary>
    public class CageTransactionsKey
    {
      public long Order;
      public String IsoCode;
      public CageCurrencyType CageCurrencyType;
      public String SourceTargetName;
      public String ConceptDescription;
      public long ConceptId;
      public long SourceTargetId;
      public CageTransactionsKey()
      {
        this.Order = 0;
        this.IsoCode = String.Empty;
        this.CageCurrencyType = CageCurrencyType.Bill;
        this.SourceTargetName = String.Empty;
        this.ConceptDescription = String.Empty;
        this.ConceptId = 0;
        // The default source target is the cashiers id, cast from the CAGE_SOURCE_TARGETS enum.
        // CageTransactionsHtml always overwrites it from the row.
        this.SourceTargetId = (Int32)CageSessionReport.CAGE_SOURCE_TARGETS.CASHIERS;
      } //CageTransactionsKey
      /// <summary>
      /// Compares keys by Order first, then by source target name, concept description, ISO code,
      /// currency type, source target id and concept id. CageTransactionsHtml gives every row a
      /// different Order, so for its keys the first test decides. For example, keys with Order 3
      /// and Order 5 compare as less-than whatever their names. The string comparisons use
      /// String.CompareTo, which is culture-sensitive.
      /// </summary>
      public class SortComparer : IComparer<CageTransactionsKey>
      {
        public int Compare(CageTransactionsKey x, CageTransactionsKey y)
        {
          if (x.Order == y.Order)
          {
            if (x.SourceTargetName == y.SourceTargetName)
            {
              if (x.ConceptDescription == y.ConceptDescription)
              {
                if (x.IsoCode == y.IsoCode)
                {
                  if(x.CageCurrencyType == y.CageCurrencyType)
                  {
                    if (x.SourceTargetId == y.SourceTargetId)
                    {
                      return x.ConceptId.CompareTo(y.ConceptId);
                    }
                    else
                    {
                      return x.SourceTargetId.CompareTo(y.SourceTargetId);
                    }                     
                  }
                  else
                  {
                    return x.CageCurrencyType.CompareTo(y.CageCurrencyType);
                  }                                   
                }
                else
                {
                  return x.IsoCode.CompareTo(y.IsoCode);
                }                               
              }
              else
              {
                return x.ConceptDescription.CompareTo(y.ConceptDescription);
              }
            }
            else
            {
              return x.SourceTargetName.CompareTo(y.SourceTargetName);
            }            
          }
          else
          {
            return x.Order.CompareTo(y.Order);
          }
        }
      }

      /// <summary>
      /// Equality over every field except Order. SortedDictionary uses the comparer above and not
      /// this method, so it does not affect lookups in CageTransactionsHtml. A null argument throws
      /// NullReferenceException, and an argument of another type throws InvalidCastException from
      /// the direct cast.
      /// </summary>
      public override bool Equals(object obj)
      {
        return (this.SourceTargetName == ((CageTransactionsKey)obj).SourceTargetName)
          && (this.ConceptDescription == ((CageTransactionsKey)obj).ConceptDescription)
          && (this.IsoCode == ((CageTransactionsKey)obj).IsoCode)
          && (this.CageCurrencyType == ((CageTransactionsKey)obj).CageCurrencyType)
          && (this.ConceptId == ((CageTransactionsKey)obj).ConceptId)
          && (this.SourceTargetId == ((CageTransactionsKey)obj).SourceTargetId);
      }

      /// <summary>
      /// XORs the hashes of the same fields that Equals compares, so keys that are equal under
      /// Equals hash alike. If any of the three strings is null it returns 0, which keeps the call
      /// from dereferencing null.
      /// </summary>
      public override int GetHashCode()
      {
        if (this.SourceTargetName == null || this.ConceptDescription == null || this.IsoCode == null)
        {
          return 0;
        }
        else
        {
          return this.SourceTargetName.GetHashCode()
            ^ this.ConceptDescription.GetHashCode()
            ^ this.IsoCode.GetHashCode()
            ^ this.CageCurrencyType.GetHashCode()
            ^ this.ConceptId.GetHashCode()
            ^ this.SourceTargetId.GetHashCode();
        }
      }
    }
    /// <summary>
    /// Sort key for a currency summary line, identified by ISO code, cage currency type and a
    /// display description, with Order as the primary sort position.
    /// </summary>
    public class CageSummaryKey
    {
      public int Order;
      public String IsoCode;
      public CageCurrencyType CageCurrencyType;
      public String CurrencyTypeDescription;
      


      public CageSummaryKey()
      {
        this.Order = 0;
        this.IsoCode = String.Empty;
        this.CageCurrencyType = CageCurrencyType.Bill;
        this.CurrencyTypeDescription = String.Empty;
      } //CageSummaryKey
      /// <summary>
      /// Orders by Order, then ISO code, then currency type, then description.
      /// CurrencyTypeDescription.CompareTo is reached only when the first three fields are equal.
      /// </summary>
      public class SortComparer : IComparer<CageSummaryKey>
      {
        public int Compare(CageSummaryKey x, CageSummaryKey y)
        {
          if (x.Order == y.Order)
          {
            if (x.IsoCode == y.IsoCode)
            {
              if(x.CageCurrencyType == y.CageCurrencyType)
              {
                return x.CurrencyTypeDescription.CompareTo(y.CurrencyTypeDescription);
              }
              else
              {
                return x.CageCurrencyType.CompareTo(y.CageCurrencyType);
              }
            }
            else
            {
              return x.IsoCode.CompareTo(y.IsoCode);
            }            
          }
          else
          {
            return x.Order.CompareTo(y.Order);
          }
        }

        
      }

      /// <summary>
      /// Equality over ISO code, currency type and description, ignoring Order. It casts obj
      /// directly, so null or a foreign type throws.
      /// </summary>
      public override bool Equals(object obj)
      {
        return (this.IsoCode == ((CageSummaryKey)obj).IsoCode)
          && (this.CageCurrencyType == ((CageSummaryKey)obj).CageCurrencyType)
          && (this.CurrencyTypeDescription == ((CageSummaryKey)obj).CurrencyTypeDescription);
      }

      /// <summary>
      /// Returns 0 when either string is null; otherwise it XORs the hashes of the three fields
      /// that Equals uses.
      /// </summary>
      public override int GetHashCode()
      {
        if (this.CurrencyTypeDescription == null || this.IsoCode == null)
        {
          return 0;
        }
        else
        {
          return this.CurrencyTypeDescription.GetHashCode()
            ^ this.IsoCode.GetHashCode()
            ^ this.CageCurrencyType.GetHashCode();
        }
      }
    }
    /// <summary>
    /// Input and output amounts for one transaction key. Difference is recomputed as input minus
    /// output on every assignment to either side. For example, setting Inputs to 100 and then
    /// Outputs to 30 leaves Difference at 70, and the same result comes from setting them in the
    /// reverse order.
    /// </summary>
    public class CageTransactionsClass
    {
      private Decimal m_input;
      private Decimal m_output;
      private Decimal m_difference;

      public Decimal Inputs
      {
        get { return m_input; }
        set
        {
          this.m_input = value;
          this.m_difference = m_input - m_output;
        }
      }

      public Decimal Outputs
      {
        get { return m_output; }
        set
        {
          this.m_output = value;
          this.m_difference = m_input - m_output;
        }
      }
      /// <summary>
      /// Read-only. It changes only through the Inputs and Outputs setters, so it cannot drift from
      /// them.
      /// </summary>
      public Decimal Difference
      {
        get { return m_difference; }
      }
      public CageTransactionsClass()
      {
        this.m_input = 0;
        this.m_output = 0;
        this.m_difference = 0;
      } // CageTransactionsClass
    }

    /// <summary>
    /// Negative pseudo-ids for non-denomination items. They are matched against ORIGIN in the
    /// session summary and against the integer part of cgs_denomination in stock rows. For example,
    /// a stock row whose denomination is -200 is skipped as tickets, while -100 is shown as coins.
    /// </summary>
    private const Int32 CAGE_CONCEPT_BANK_CARD = -1;
    private const Int32 CAGE_CONCEPT_CHECKS = -2;
    private const Int32 CAGE_CONCEPT_CREDIT_CARD = -6;
    private const Int32 CAGE_CONCEPT_COINS = -100;
    private const Int32 CAGE_CONCEPT_TICKETS = -200;
    /// <summary>
    /// Liability concept id whose stored name is replaced by Misc.GetCardPlayerConceptName in the
    /// liabilities section.
    /// </summary>
    private const Int64 CARD_PLAYER_CONCEPT_ID = 5;

    /// <summary>
    /// Per-currency totals built by UpdateDepositsWithdrwas from concept-0 transaction entries and
    /// printed by CageDepositsWithdrawsHtml. They are keyed by CurrencyIsoType, so grouping follows
    /// that type's equality.
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_total_deposits;
    private Dictionary<CurrencyIsoType, Decimal> m_total_withdraws;
    private Dictionary<CurrencyIsoType, Decimal> m_total_result;
    /// <summary>
    /// National-currency stock totals set by CageStockHtml and read by CageSummaryHtml for the
    /// summary strings and the overall total. Cash accumulates across rows, while checks, bank
    /// cards, Card2Go and coins are assigned from a single row each.
    /// </summary>
    private Decimal m_cash_summary;
    private Decimal m_checks_summary;
    private Decimal m_bank_cards_summary;
    /// <summary>
    /// Not initialised in the constructor; as a decimal field it starts at 0 until CageStockHtml
    /// finds a national Card2Go stock row.
    /// </summary>
    private Decimal m_card2go_summary;
    /// <summary>
    /// Chip stock totals per chip currency type, filled through UpdateChipsSummary. Color-chip
    /// entries hold counts, and other chip entries hold denomination times quantity.
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_chips_summary;
    private Decimal m_coins_summary;
    /// <summary>
    /// Stock totals for currencies other than the national one, excluding chips and the X01 code,
    /// filled through UpdateCurrenciesSummary and listed by CageSummaryHtml.
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_currencies_summary;
    
    /// <summary>
    /// The accumulators are created before any section is rendered because the section builders
    /// write into them. LoadVoucher must come first so that the template exists when resources and
    /// parameters are assigned to it.
    /// </summary>
    public VoucherCageSessionsReport(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport,
                                     PrintMode Mode,
                                     ParametersCageSessionsReport ParametersOverview,
                                     SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      this.m_total_deposits = new Dictionary<CurrencyIsoType, decimal>();
      this.m_total_withdraws = new Dictionary<CurrencyIsoType, decimal>();
      this.m_total_result = new Dictionary<CurrencyIsoType, decimal>();
      this.m_cash_summary = 0;
      this.m_checks_summary = 0;
      this.m_bank_cards_summary = 0;
      this.m_chips_summary = new Dictionary<CurrencyIsoType, decimal>();
      this.m_coins_summary = 0;
      this.m_currencies_summary = new Dictionary<CurrencyIsoType, decimal>();

      this.LoadVoucher("VoucherCageGlobalSessionsReport");

      this.LoadVoucherResources(CageSessionReport, ParametersOverview);

      this.LoadSpecificVoucherData(CageSessionReport, ParametersOverview);

    } // VoucherCageSessionsReport

    /// <summary>
    /// Renders each section into its template parameter. The order is required: the stock section
    /// fills the summary totals before CageSummaryHtml reads them, and the transactions section
    /// fills the deposit and withdrawal dictionaries before CageDepositsWithdrawsHtml reads them.
    /// Moving a reader ahead of its writer would print zeros or empty tables.
    /// </summary>
    private void LoadSpecificVoucherData(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {
      this.SetParameterValue("@VOUCHER_STOCK_ROWS", this.CageStockHtml(CageSessionReport, ParametersOverview));
      this.SetParameterValue("@VOUCHER_ORIGIN_DESTIN_ROWS", this.CageTransactions(CageSessionReport, ParametersOverview));
      this.SetParameterValue("@VOUCHER_CUSTOM_LIABILITIES", this.CageCustomLiabilitiesHtml(CageSessionReport));
      this.SetParameterValue("@VOUCHER_DEPOSITS_WITHDRAWS", this.CageDepositsWithdrawsHtml());
      this.SetParameterValue("@VOUCHER_CURRENCIES_SUMMARY", this.CageSummaryHtml());
      this.SetParameterValue("@VOUCHER_SESSION_SUMMARY", this.SessionSummaryHtml(CageSessionReport));
      this.SetParameterValue("@VOUCHER_OTHER_SYSTEM_CONCEPTS", this.OtherConceptsHtml(CageSessionReport));
    } // LoadSpecificVoucherData

    /// <summary>
    /// Concatenates one transactions block per source-target group in a fixed order: cashiers,
    /// gaming tables (only when GamingTableBusinessLogic reports them enabled), terminals, and last
    /// the CUSTOM block. The CUSTOM block takes every other source target id. Each block also feeds
    /// the deposit and withdrawal totals, so a skipped block contributes nothing to them.
    /// </summary>
    private String CageTransactions(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {

      StringBuilder _str_out;
      _str_out = new StringBuilder();

      _str_out.AppendLine(this.CageTransactionsHtml(CageSessionReport, WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.CASHIERS));
      if (GamingTableBusinessLogic.IsGamingTablesEnabled())
      {
        _str_out.AppendLine(this.CageTransactionsHtml(CageSessionReport, WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.GAMING_TABLES));
      }
      _str_out.AppendLine(this.CageTransactionsHtml(CageSessionReport, WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.TERMINALS));
      _str_out.AppendLine(this.CageTransactionsHtml(CageSessionReport, WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.CUSTOM));

      return _str_out.ToString();
    } // CageTransactions

    /// <summary>
    /// Selects the meter rows for one source-target group from CageDtTransactions, sorted by the
    /// ORDEN column, and turns each into a keyed entry before rendering. A row is kept only when it
    /// has a non-zero input or output or is a concept-0 row; concept-0 rows are kept even with zero
    /// amounts because the renderer treats them as group total lines.
    /// </summary>
    private String CageTransactionsHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, CageSessionReport.CAGE_SOURCE_TARGETS SourceTarget)
    {
      StringBuilder _str_out;
      SortedDictionary<CageTransactionsKey, CageTransactionsClass> _dictionary;

      _str_out = new StringBuilder();
      _dictionary = new SortedDictionary<CageTransactionsKey, CageTransactionsClass>(new CageTransactionsKey.SortComparer());
      String _currency_iso_code;
      CageCurrencyType _cage_currency_type;
      String _source_target_name;
      String _concept_description;
      Int64 _concept_id;
      Int64 _source_target_id;
      DataRow[] _cage_meters;
      String _query;
      Int64 _order;
      _order = 0;
      GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      // For a named group the filter matches that one id. The CUSTOM group instead excludes the
      // cashiers, gaming tables and terminals ids, so any id outside those three lands here.
      if (SourceTarget != WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.CUSTOM)
      {
        _query = String.Format("CM_SOURCE_TARGET_ID IN({0}) AND (CM_VALUE_IN <> 0 OR CM_VALUE_OUT <> 0 OR CM_CONCEPT_ID = 0)", (Int32)SourceTarget);
        _cage_meters = CageSessionReport.CageDtTransactions.Select(_query, "ORDEN");
      }
      else
      {
        _query = String.Format("CM_SOURCE_TARGET_ID NOT IN({0}, {1}, {2}) AND (CM_VALUE_IN <> 0 OR CM_VALUE_OUT <> 0 OR CM_CONCEPT_ID = 0)", (Int32)WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.CASHIERS,
                                                                                                                                           (Int32)WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.GAMING_TABLES,
                                                                                                                                           (Int32)WELVOLIA.Common.CageSessionReport.CAGE_SOURCE_TARGETS.TERMINALS);
        _cage_meters = CageSessionReport.CageDtTransactions.Select(_query, "ORDEN");
      }
      
      foreach (DataRow _row in _cage_meters)
      {
        
        // The casts are direct, so each of these columns must hold a non-null value of exactly the
        // cast type. Only CST_SOURCE_TARGET_NAME tolerates DBNull and becomes an empty string.
        _currency_iso_code = (String)_row["CM_ISO_CODE"];
        _cage_currency_type = (CageCurrencyType)_row["CAGE_CURRENCY_TYPE"];
        _source_target_name = _row.IsNull("CST_SOURCE_TARGET_NAME") ? String.Empty : (String)_row["CST_SOURCE_TARGET_NAME"];
        _concept_id = (Int64)_row["CM_CONCEPT_ID"];
        _source_target_id = (Int64)_row["CM_SOURCE_TARGET_ID"];

        // Concept-0 rows get an empty description, and CC_DESCRIPTION is read only for other
        // concepts, so that column may be null on concept-0 rows.
        if (_concept_id != 0)
        {
          _concept_description = (String)_row["CC_DESCRIPTION"];
        }
        else
        {
          _concept_description = String.Empty;
        }

        // _order grows by one per row, so the comparer places entries in the same sequence as the
        // ORDEN-sorted selection, and no two rows share a key.
        var _key = new CageTransactionsKey();

        _key.Order = _order;
        _key.IsoCode = _currency_iso_code;
        _key.CageCurrencyType = _cage_currency_type;
        _key.SourceTargetName = _source_target_name;
        _key.ConceptDescription = _concept_description;
        _key.ConceptId = _concept_id;
        _key.SourceTargetId = _source_target_id;


        // With a distinct Order on every key this lookup finds nothing, so every row becomes its
        // own entry. The assignments below replace the amounts rather than add to them.
        if (!_dictionary.ContainsKey(_key))
        {
          _dictionary.Add(_key, new CageTransactionsClass());
        }

        _dictionary[_key].Outputs = (Decimal)_row["CM_VALUE_OUT"];
        _dictionary[_key].Inputs = (Decimal)_row["CM_VALUE_IN"];
        _order++;
      }

      _str_out.AppendLine(GetHtmlTransactionsFromDictionary(_dictionary));
      return _str_out.ToString();
    } // CageTransactionsHtml

    /// <summary>
    /// Walks the entries in comparer order, which is the selection order, and emits five-column
    /// rows: label, currency, inputs, outputs and their difference. The first entry of each new
    /// source target id is a bold header carrying the group name. A later entry with a new concept
    /// id shows the concept description, and a further entry with the same concept shows a blank
    /// label, in bold when the concept is 0. Every concept-0 entry is also added to the deposit and
    /// withdrawal totals, whether or not it is printed.
    /// </summary>
    private String GetHtmlTransactionsFromDictionary(SortedDictionary<CageTransactionsKey, VoucherCageSessionsReport.CageTransactionsClass> CageTransaction)
    {
      StringBuilder _res;
      Int64 _prev_source_target_id;
      Int64 _source_target_id;
      Int64 _prev_concept_id;
      Int64 _concept_id;
      String _currency_iso;
      CurrencyIsoType _currency;
      Boolean _show_zero;
      String _national_currency;
      _res = new StringBuilder();
      _prev_source_target_id = -1;
      _prev_concept_id = -1;
      _source_target_id = -1;
      _concept_id = -1;
      // When ShowItemsWithZeroAmount is false, only rows with positive inputs or outputs are
      // printed, plus header and concept-0 rows in the national currency. Negative amounts alone
      // do not make a row visible.
      _show_zero = GeneralParam.GetBoolean("Cage", "Meters.Report.ShowItemsWithZeroAmount", true);
      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      Boolean _show_same_source_target = false;
      Boolean _show_same_concept = false;
      // An empty first row whose cells carry the column widths for the table.
      _res.AppendLine("<tr><td style=\"width:18%\">" + "&nbsp;" + "</td><td>" + "&nbsp;" + "</td><td style=\"width:18%\">" + "&nbsp;" + "</td><td style=\"width:18%\">" + "&nbsp;" + "</td><td style=\"width:18%\">" + "&nbsp;" + "</td></tr>");
      foreach (var _key_value_pair in CageTransaction)
       {
        _show_same_source_target = false;
        _show_same_concept = false;
        _source_target_id = _key_value_pair.Key.SourceTargetId;
        _concept_id = _key_value_pair.Key.ConceptId;
        _currency = new CurrencyIsoType();

        // Cashiers, gaming tables and terminals get a localized group name written back onto the
        // key. The position of the entry does not change, because Order is compared before the
        // name. Custom source targets keep the name read from the row.
        switch (_key_value_pair.Key.SourceTargetId)
        {
          case (Int32)CageSessionReport.CAGE_SOURCE_TARGETS.CASHIERS:
            _key_value_pair.Key.SourceTargetName = Resource.String("STR_VOUCHER_CASHIERS");
            break;

          case (Int32)CageSessionReport.CAGE_SOURCE_TARGETS.GAMING_TABLES:
            _key_value_pair.Key.SourceTargetName = Resource.String("STR_VOUCHER_GAMING_TABLES");
            break;

          case (Int32)CageSessionReport.CAGE_SOURCE_TARGETS.TERMINALS:
            _key_value_pair.Key.SourceTargetName = Resource.String("STR_VOUCHER_STACKERS");
            break;
        }

        // The currency cell shows the ISO code, or the chip type description for chip types.
        // Because the national-currency visibility tests compare this label, chip rows never pass
        // them through that test.
        _currency_iso = _key_value_pair.Key.IsoCode;
        _currency.IsoCode = _key_value_pair.Key.IsoCode;
        _currency.Type = FeatureChips.ConvertToCurrencyExchangeType(_key_value_pair.Key.CageCurrencyType);

        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency.Type)) //If types are defined, need to set the Type from Cage_Types
        {
          _currency_iso = FeatureChips.GetChipTypeDescription(_currency);
        }

        // Concept 0 marks the totals line of a source target, and these are the only amounts that
        // reach the deposits, withdrawals and result dictionaries.
        if (_concept_id == 0)
        {
          UpdateDepositsWithdrwas(_currency, _key_value_pair.Value.Inputs, _key_value_pair.Value.Outputs);
        }

        // Both flags compare against the previous processed entry. Rows that belong together must
        // therefore be adjacent in ORDEN order, or they start new headers and new concepts.
        if (_source_target_id == _prev_source_target_id)
        {
          _show_same_source_target = true;
        }
        else
        {
          _show_same_source_target = false;
        }

        if (_concept_id == _prev_concept_id)
        {
          _show_same_concept = true;
        }
        else
        {
          _show_same_concept = false;
        }

        // A change of source target id opens a new group with a spacer row and a bold header. If
        // the header is hidden, the previous id is still updated below, so the group's following
        // rows print without a name header.
        if (!_show_same_source_target)
        {
          
          if (_show_zero || _currency_iso == _national_currency || _key_value_pair.Value.Inputs > 0 || _key_value_pair.Value.Outputs > 0)
          {
            _res.AppendLine("<tr><td colspan=\"5\">" + "&nbsp;" + "</td></tr>");
            _res.AppendLine(string.Format("<tr><td><strong>{0}</strong></td>", _key_value_pair.Key.SourceTargetName));
            _res.AppendLine(string.Format("<td style=\"text-align:left\"><strong>{0}</strong></td>", _currency_iso));
            // Color chips are counts rather than money, so they are printed as integers.
            // Convert.ToInt32 rounds a decimal to the nearest integer and sends halves to the even
            // value; for example, 2.5 prints as 2.
            if (_currency.Type != CurrencyExchangeType.CASINO_CHIP_COLOR)
            {
              _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", new Currency(_key_value_pair.Value.Inputs).ToString(false)));
              _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", new Currency(_key_value_pair.Value.Outputs).ToString(false)));
              _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", new Currency(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString(false)));
            }
            else
            {
              _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_key_value_pair.Value.Inputs).ToString()));
              _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_key_value_pair.Value.Outputs).ToString()));
              _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString()));
            }

            _res.AppendLine(string.Format("</tr>", "&nbsp;"));
          }
        }
        else
        {
          // Same source target but a new concept: this prints the concept description as the
          // label.
          if (!_show_same_concept)
          {
            if (_show_zero || _key_value_pair.Value.Inputs > 0 || _key_value_pair.Value.Outputs > 0)
            {
              _res.AppendLine(string.Format("<tr><td>{0}</td>", _key_value_pair.Key.ConceptDescription));
              _res.AppendLine(string.Format("<td style=\"text-align:left\">{0}</td>", _currency_iso));
              if (_currency.Type != CurrencyExchangeType.CASINO_CHIP_COLOR)
              {
                _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", new Currency(_key_value_pair.Value.Inputs).ToString(false)));
                _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", new Currency(_key_value_pair.Value.Outputs).ToString(false)));
                _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", new Currency(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString(false)));
              }
              else
              {
                _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_key_value_pair.Value.Inputs).ToString()));
                _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_key_value_pair.Value.Outputs).ToString()));
                _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString()));
              }
              _res.AppendLine(string.Format("</tr>", "&nbsp;"));
            }
            else
            {
              // A hidden first row of a concept resets _concept_id to the previous concept. The
              // next row of that same concept then still counts as new and carries the
              // description. For example, if concept 7's first row is hidden and its second is
              // shown, the second row gets the label.
              _concept_id = _prev_concept_id;
            }               
          }
          else
          {
            // A repeated concept-0 entry is another currency line of the group total. It stays
            // bold and follows the same national-currency visibility rule as the header.
            if (_concept_id == 0)
            {
              if (_show_zero || _currency_iso == _national_currency || _key_value_pair.Value.Inputs > 0 || _key_value_pair.Value.Outputs > 0)
              {
                _res.AppendLine(string.Format("<tr><td><strong>{0}</strong></td>", "&nbsp;"));
                _res.AppendLine(string.Format("<td style=\"text-align:left\"><strong>{0}</strong></td>", _currency_iso));
                if (_currency.Type != CurrencyExchangeType.CASINO_CHIP_COLOR)
                {
                  _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", new Currency(_key_value_pair.Value.Inputs).ToString(false)));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", new Currency(_key_value_pair.Value.Outputs).ToString(false)));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", new Currency(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString(false)));
                }
                else
                {
                  _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_key_value_pair.Value.Inputs).ToString()));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_key_value_pair.Value.Outputs).ToString()));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString()));
                }
                _res.AppendLine(string.Format("</tr>", "&nbsp;"));
              }
            }
            else
            {
              if (_show_zero || _key_value_pair.Value.Inputs > 0 || _key_value_pair.Value.Outputs > 0)
              {
                _res.AppendLine(string.Format("<tr><td>{0}</td>", "&nbsp;"));
                _res.AppendLine(string.Format("<td style=\"text-align:left\">{0}</td>", _currency_iso));
                if (_currency.Type != CurrencyExchangeType.CASINO_CHIP_COLOR)
                {
                  _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", new Currency(_key_value_pair.Value.Inputs).ToString(false)));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", new Currency(_key_value_pair.Value.Outputs).ToString(false)));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", new Currency(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString(false)));
                }
                else
                {
                  _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_key_value_pair.Value.Inputs).ToString()));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_key_value_pair.Value.Outputs).ToString()));
                  _res.AppendLine(string.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_key_value_pair.Value.Inputs - _key_value_pair.Value.Outputs).ToString()));
                }
                _res.AppendLine(string.Format("</tr>", "&nbsp;"));
              }
              else
              {
                _concept_id = _prev_concept_id;
              }
            }                                        
          }
        }
        // Both trackers are updated for every entry, including hidden ones, which is why the
        // hidden-row branches adjust _concept_id before this point.
        _prev_source_target_id = _source_target_id;
        _prev_concept_id = _concept_id;
      
      }
      return _res.ToString();
    }

    private String SessionSummaryHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport)
    {
      StringBuilder _str_out;
      _str_out = new StringBuilder();
      Int32 _origin;
      CurrencyIsoType _currency_iso;
      String _currency_name;
      String _currency_name_aux = String.Empty;
      String _currency_iso_aux = String.Empty;
      CurrencyExchangeType _cage_currency_type_aux = CurrencyExchangeType.CURRENCY;
      _currency_iso_aux = String.Empty;
      _currency_name = String.Empty;
      String _amount_text;
      String _label_amount_text;
      Decimal _label_amount;
      Decimal _totalCurrency;
      Decimal _totalTips;
      _totalTips = 0;
      _label_amount = 0;
      _totalCurrency = 0;
      foreach (System.Data.DataRow _row in CageSessionReport.CageDtSessionSummary.Rows)
      {
        _currency_iso = new CurrencyIsoType();
        _currency_iso.IsoCode = _row["ISO_CODE"].ToString();
        _currency_iso.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]);

        _currency_name = _currency_iso.IsoCode;

        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso.Type)) //If types are defined, need to set the Type from Cage_Types
        {
          _currency_name = FeatureChips.GetChipTypeDescription(_currency_iso);
        }

        Decimal _deposits;
        Decimal _withdraws;

        _deposits = (Decimal)_row["DEPOSITS"];
        _withdraws = (Decimal)_row["WITHDRAWALS"];

        // Direct cast, so ORIGIN must be a non-null Int32 column. Values that are not one of the
        // pseudo-concept constants fall to the default label of chips or cash.
        _origin = (Int32)_row["ORIGIN"];
        String _source_name;
        switch (_origin)
        {
          case CAGE_CONCEPT_COINS:
            _source_name = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_CAGE_COINS");
            break;
          case CAGE_CONCEPT_TICKETS:
            _source_name = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_FRM_TITO_HANDPAYS_TICKETS");
            break;
          case CAGE_CONCEPT_BANK_CARD:
            _source_name = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_CAGESESSIONREPORT_BANC_CARD");
            break;
          case CAGE_CONCEPT_CHECKS:
            _source_name = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CHECK");
            break;
          case CAGE_CONCEPT_CREDIT_CARD:
            _source_name = "&nbsp;&nbsp;&nbsp;" + GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
            break;

          default:
            if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso.Type))
            {
              _source_name = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_CAGE_CASINO_CHIPS");
            }
            else
            {
              _source_name = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_REFUND_CASH");
            }
            break;
        }

        _label_amount = 0;
        _totalTips = 0;

        // The filter is built by concatenating the row's values, for example "ORIGIN = -100 AND
        // ISO_CODE = 'EUR' AND CAGE_CURRENCY_TYPE = 0". The Select check comes first because
        // Compute's SUM over no matching rows returns DBNull, and the decimal cast would then
        // throw.
        if (CageSessionReport.CageDtCounts.Select("ORIGIN = " + _row["ORIGIN"] + " AND ISO_CODE = '" + _row["ISO_CODE"] + "' AND CAGE_CURRENCY_TYPE = " + _row["CAGE_CURRENCY_TYPE"]).Length != 0)
        {
          _label_amount = (Decimal)CageSessionReport.CageDtCounts.Compute("SUM(DEPOSITS)", "ORIGIN = " + _row["ORIGIN"] + " AND ISO_CODE = '" + _row["ISO_CODE"] + "' AND CAGE_CURRENCY_TYPE = " + _row["CAGE_CURRENCY_TYPE"]);
        }

        // A new group starts when either the display name or the exchange type differs from the
        // previous row. This also fires on the very first row, because the trackers start empty.
        if (_currency_name != _currency_name_aux || _currency_iso.Type != _cage_currency_type_aux)
        {
          Decimal _amount = 0;
          _amount = _deposits - _withdraws;
          // The previous group's total is written only if a previous group exists; on the first
          // row there is nothing to close.
          if (_currency_name_aux != string.Empty)
          {
            _totalTips = 0;
            // Tips for the closing group are looked up with the remembered ISO code and type of
            // that group, not those of the current row.
            if (CageSessionReport.CageDtCounts.Select("ORIGIN IS NULL AND ISO_CODE = '" + _currency_iso_aux + "' AND CAGE_CURRENCY_TYPE = " + (Int32)_cage_currency_type_aux + " ").Length != 0)
            {
              _totalTips = (Decimal)CageSessionReport.CageDtCounts.Compute("SUM(DEPOSITS)", "ORIGIN IS NULL AND ISO_CODE = '" + _currency_iso_aux + "' AND CAGE_CURRENCY_TYPE = " + (Int32)_cage_currency_type_aux + " ");
            }
            // The closing group's total is formatted according to that group's type, so a
            // color-chip group shows integer counts.
            if (_cage_currency_type_aux != CurrencyExchangeType.CASINO_CHIP_COLOR)
            {
              _amount_text = new Currency(_totalCurrency).ToString(false);
              _label_amount_text = new Currency(_totalTips).ToString(false);
            }
            else
            {
              _amount_text = Convert.ToInt32(_totalCurrency).ToString();
              _label_amount_text = Convert.ToInt32(_totalTips).ToString();
            }
            
            _str_out.AppendLine(
              String.Format("<tr><td><strong>{0}</strong></td><td style=\"text-align:right\"><strong>{1}</strong></td><td style=\"text-align:right\"><strong>{2}</strong></td></tr>",
                          "&nbsp;&nbsp;&nbsp;Total", _amount_text, _label_amount_text));
            _str_out.AppendLine("<tr><td>" + "&nbsp;" + "</td><td>" + "&nbsp;" + "</td></tr>");
            // The running total is cleared here and then restarted with the current row's amount
            // just below.
            _totalCurrency = 0;
          }

          _totalCurrency = _totalCurrency + _amount;


          _str_out.AppendLine(String.Format("<tr><td><strong>{0}</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>", _currency_name));
          
          if (_currency_iso.Type != CurrencyExchangeType.CASINO_CHIP_COLOR)
          {
            _amount_text = new Currency(_amount).ToString(false);
            _label_amount_text = new Currency(_label_amount).ToString(false);
          }
          else
          {
            _amount_text = Convert.ToInt32(_amount).ToString();
            _label_amount_text = Convert.ToInt32(_label_amount).ToString();
          }

          _str_out.AppendLine(String.Format("<tr><td>{0}</td><td style=\"text-align:right\">{1}</td><td style=\"text-align:right\">{2}</td></tr>",
                                _source_name, _amount_text, _label_amount_text));

          // The trackers remember the group that has just opened. They are read both by the next
          // group-change test and by the final Total after the loop.
          _currency_iso_aux = _currency_iso.IsoCode;
          _currency_name_aux = _currency_name;
          _cage_currency_type_aux = _currency_iso.Type;
        }
        else
        {
          Decimal _amount = 0;

          _amount = _deposits - _withdraws;
          _totalCurrency = _totalCurrency + _amount;
          if (_currency_iso.Type != CurrencyExchangeType.CASINO_CHIP_COLOR)
          {
            _amount_text = new Currency(_amount).ToString(false);
            _label_amount_text = new Currency(_label_amount).ToString(false);
          }
          else
          {
            _amount_text = Convert.ToInt32(_amount).ToString();
            _label_amount_text = Convert.ToInt32(_label_amount).ToString();
          }

          _str_out.AppendLine(String.Format("<tr><td>{0}</td><td style=\"text-align:right\">{1}</td><td style=\"text-align:right\">{2}</td></tr>",
                                _source_name, _amount_text, _label_amount_text));
        }
        
      }
      // The loop only closes a group when the next one begins, so the last group's Total is
      // written here.
      _totalTips = 0;

      if (CageSessionReport.CageDtCounts.Select("ORIGIN IS NULL AND ISO_CODE = '" + _currency_iso_aux + "' AND CAGE_CURRENCY_TYPE = " + (Int32)_cage_currency_type_aux + " ").Length != 0)
      {
        // Here the tips value is taken from the fourth column of the first matching counts row,
        // not from a SUM over all matches as inside the loop.
        _totalTips = (Decimal)CageSessionReport.CageDtCounts.Select("ORIGIN IS NULL AND ISO_CODE = '" + _currency_iso_aux + "' AND CAGE_CURRENCY_TYPE = " + (Int32)_cage_currency_type_aux + " ")[0].ItemArray[3];
      }

      if (_cage_currency_type_aux != CurrencyExchangeType.CASINO_CHIP_COLOR)
      {
        _amount_text = new Currency(_totalCurrency).ToString(false);
        _label_amount_text = new Currency(_totalTips).ToString(false);
      }
      else
      {
        _amount_text = Convert.ToInt32(_totalCurrency).ToString();
        _label_amount_text = Convert.ToInt32(_totalTips).ToString();
      }

      _str_out.AppendLine(String.Format("<tr><td><strong>{0}</strong></td><td style=\"text-align:right\"><strong>{1}</strong></td><td style=\"text-align:right\"><strong>{2}</strong></td></tr>",
                            "&nbsp;&nbsp;&nbsp;Total", _amount_text, _label_amount_text));
      return _str_out.ToString();
    }

    /// <summary>
    /// Renders the stock table from CageDtStock in row order, grouping consecutive rows by ISO code
    /// and, for chips, by cage currency type. It prints a Total line when a group ends and once
    /// more after the loop. As a side effect it fills the summary accumulators: national non-chip
    /// items go to the scalar fields, other non-chip currencies except X01 go to
    /// m_currencies_summary, and everything else goes to m_chips_summary. For example, EUR 50×2 and
    /// EUR 20×5 give a group total of 200; a following USD row prints that EUR Total 200 and starts
    /// a new sum.
    /// </summary>
    private String CageStockHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {
      StringBuilder _str_out;

      _str_out = new StringBuilder();

      String _prev_currency;
      Decimal _summary;
      Decimal _grand_total;
      Boolean _print_summary;
      decimal _total_count;
      CageCurrencyType _currency_type;
      CageCurrencyType _prev_currency_type;
      String _currency_iso = String.Empty;



      _grand_total = 0;
      _summary = 0;
      _prev_currency = string.Empty;
      _print_summary = false;
      _total_count = 0;
      Decimal _denomination = 0;
      Decimal _quantity = 0;
      string _denomination_personlized = string.Empty;
      string _quantity_personalized = string.Empty;

      _currency_type = CageCurrencyType.Bill;
      string _currency_type_desc = string.Empty;
      _prev_currency_type = CageCurrencyType.Bill;

      string _national_currency;
      string _currency_draw;
      string _currency_draw_desc;
      string _type;
      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      CurrencyIsoType _currency_iso_type;

      foreach (System.Data.DataRow _row in CageSessionReport.CageDtStock.Rows)
      {
        _denomination = (Decimal)_row["cgs_denomination"];
        _quantity = (Decimal)_row["cgs_quantity"];
        _currency_draw = string.Empty;
        _currency_draw_desc = string.Empty;
        _currency_type_desc = string.Empty;

        _currency_iso_type = new CurrencyIsoType();
        _currency_iso_type.IsoCode = _row["cgs_iso_code"].ToString();
        _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["cgs_cage_currency_type"]);

        // The denomination is truncated to an integer to match the pseudo-concept constants.
        // Ordinary denominations never equal these negative values, so they reach the default
        // branch.
        switch ((Int32)_denomination)
        {
          // Ticket rows are skipped entirely: they produce no table row and change no group or
          // summary total.
          case CAGE_CONCEPT_TICKETS:
            continue;

          // For coins the quantity column holds an amount, rounded to two decimals, and the
          // quantity cell is left blank. The national value is assigned, not added, so the last
          // national coins row decides m_coins_summary.
          case CAGE_CONCEPT_COINS:

            _denomination_personlized = Resource.String("STR_CAGE_COINS");
            _quantity_personalized = "&nbsp;";
            _total_count = Math.Round(_quantity, 2);

            if (_currency_iso_type.IsoCode == _national_currency)
            {
              m_coins_summary = _total_count;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _total_count);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination, _quantity);
            }
            break;

          // Bank card, check and Card2Go rows follow the same pattern as coins. The quantity holds
          // the amount, and the national value is assigned to its own summary field.
          case CAGE_CONCEPT_BANK_CARD:
            _denomination_personlized = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_BANK_CARD");
            _quantity_personalized = "&nbsp;";
            _total_count = Math.Round(_quantity, 2);

            if (_currency_iso_type.IsoCode == _national_currency)
            {
              m_bank_cards_summary = _total_count;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _total_count);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination, _quantity);
            }
            break;

          case CAGE_CONCEPT_CHECKS:
            _denomination_personlized = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_CHECK_PAYMENT");
            _quantity_personalized = "&nbsp;";
            _total_count = Math.Round(_quantity, 2);

            if (_currency_iso_type.IsoCode == _national_currency)
            {
              m_checks_summary = _total_count;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _total_count);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination, _quantity);
            }
            break;

          case CAGE_CONCEPT_CREDIT_CARD:
            _denomination_personlized = GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
            _quantity_personalized = "&nbsp;";
            _total_count = Math.Round(_quantity, 2);

            if (_currency_iso_type.IsoCode == _national_currency)
            {
              m_card2go_summary = _total_count;
            }
            else if(_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _total_count);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination, _quantity);
            }
            break;

          // An ordinary denomination row shows the denomination rounded to two places, the
          // quantity rounded to whole units, and the line amount. For example, 50 × 12 gives 600.
          // Color chips have no monetary value, so their line amount is the count itself.
          default:
            _denomination_personlized = Math.Round(_denomination, 2).ToString();
            _quantity_personalized = Math.Round(_quantity, 0).ToString(); ;

            _total_count = _denomination * _quantity;

            if (_currency_iso_type.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
            {
              _total_count = _quantity;
            }

            _currency_type = (CageCurrencyType)_row["cgs_cage_currency_type"];

            // Currency type 0 is labelled as bills, other non-chip types as coins, and chip types
            // get no type label.
            if ((int)_currency_type == 0)
            {
              _type = Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL");
              _currency_type_desc = _type;
            }
            else if (!FeatureChips.IsCageCurrencyTypeChips(_currency_type))
            {
              _type = Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN");
              _currency_type_desc = _type;
            }

            // National non-chip rows add into m_cash_summary, so bills and coins of the national
            // currency sum together.
            if (_currency_iso_type.IsoCode == _national_currency && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              m_cash_summary = m_cash_summary + _total_count;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _total_count);
            }
            else
            {
              _currency_type_desc = string.Empty;
              UpdateChipsSummary(_currency_iso_type, _denomination, _quantity);
            }
            break;
        }

        // The chip name and drawing columns are filled only when _currency_type is a chip type.
        // This variable is set only in the denomination branch, so special-concept rows see the
        // value left by the last denomination row, or Bill before any.
        if (FeatureChips.IsCageCurrencyTypeChips(_currency_type))
        {
          _currency_draw = _row["name"].ToString();
          _currency_draw_desc = _row["drawing"].ToString();
        }

        // A row continues the current group when its ISO code matches and either its type matches
        // or it is not a chip type. Bills and coins of one currency therefore share a group, while
        // chip types split it. Continuation rows blank the currency cell and add to the group sum.
        if ((_currency_iso_type.IsoCode == _prev_currency && _prev_currency_type == (CageCurrencyType)_row["cgs_cage_currency_type"])
          || (_currency_iso_type.IsoCode == _prev_currency && !FeatureChips.IsCageCurrencyTypeChips((CageCurrencyType)_row["cgs_cage_currency_type"])))
        {
          _print_summary = false;
          _currency_iso = "&nbsp;";
          _summary = _summary + _total_count;
        }
        else
        {
          // On a group change, the previous group's total is printed only if a previous group
          // exists, or when the stock table holds exactly one row.
          _print_summary = _prev_currency != string.Empty || CageSessionReport.CageDtStock.Rows.Count == 1;
          _prev_currency = _currency_iso_type.IsoCode;
          _prev_currency_type = (CageCurrencyType)_row["cgs_cage_currency_type"];
          _currency_iso_type.IsoCode = _row["cgs_iso_code"].ToString();
          _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["cgs_cage_currency_type"]);

          if (FeatureChips.IsCurrencyExchangeTypeChips(FeatureChips.ConvertToCurrencyExchangeType(_prev_currency_type)))
          {           
            _currency_iso = FeatureChips.GetChipTypeDescription(_currency_iso_type);
          }
          else
          {
            _currency_iso = _currency_iso_type.IsoCode;
          }

          // The finished group's sum moves to _grand_total for the Total line, and the new group's
          // sum starts from this row's amount.
          _grand_total = _summary;
          _summary = _total_count;
        }

        if (_print_summary)
        {
          _str_out.AppendLine(
            String.Format("<tr style=\"text-align:right\"><td>{0}</td><td><strong>{1}</strong></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td><strong>{6}</strong></td></tr>",
                          "&nbsp;",
                          Resource.String("STR_VOUCHER_TOTAL_AMOUNT"),
                          "&nbsp;",
                          "&nbsp;",
                          "&nbsp;",
                          "&nbsp;",
                          new Currency(_grand_total).ToString(false)));

          _str_out.AppendLine("<tr><td colspan=\"6\">" + "&nbsp;" + "</td></tr>");
        }

        // Color-chip rows use a layout without the amount column, showing name, drawing and count.
        // The X01 code is shown through a localized upper-case label, as in the other layout.
        if (_currency_type == CageCurrencyType.ChipsColor)
        {
          _str_out.AppendLine(
             String.Format("<tr style=\"text-align:right\"><td style=\"text-align:left;\"><strong>{0}</strong></td><td colspan=3>{1}&nbsp;</td><td colspan=2 style=\"text-align:left\">&nbsp;{2}</td><td>{3}&nbsp;&nbsp;</td></tr>",
                            ((_currency_iso == "X01" ? Resource.String("STR_CURRENCY_TYPE_0_ISO_X01").ToUpper() : _currency_iso )),
                            _currency_draw,
                            _currency_draw_desc,
                            _quantity_personalized));
        }
        else
        {
          _str_out.AppendLine(
             String.Format("<tr style=\"text-align:right\"><td style=\"text-align:left\"><strong>{0}</strong></td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td></tr>",
                            ((_currency_iso == "X01" ? Resource.String("STR_CURRENCY_TYPE_0_ISO_X01").ToUpper() : _currency_iso )),
                            _denomination_personlized,
                            _currency_type_desc,
                            _currency_draw,
                            string.Empty,
                            _quantity_personalized,
                            new Currency(_total_count).ToString(false)));
        }

      }

      // The closing Total uses the type of the last row: an integer count for color chips,
      // otherwise a currency amount.
      if (_currency_type == CageCurrencyType.ChipsColor) 
      {
        _str_out.AppendLine(
                             String.Format("<tr style=\"text-align:right\"><td>{0}</td><td><strong>{1}</strong></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td><strong>{6}&nbsp;</strong></td></tr>",
                                           "&nbsp;",
                                           Resource.String("STR_VOUCHER_TOTAL_AMOUNT"),
                                           "&nbsp;",
                                           "&nbsp;",
                                           "&nbsp;",
                                           "&nbsp;",
                                           Convert.ToInt32(_summary).ToString()));
      }
      else
      {
      _str_out.AppendLine(
                             String.Format("<tr style=\"text-align:right\"><td>{0}</td><td><strong>{1}</strong></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td><strong>{6}</strong></td></tr>",
                                           "&nbsp;",
                                           Resource.String("STR_VOUCHER_TOTAL_AMOUNT"),
                                           "&nbsp;",
                                           "&nbsp;",
                                           "&nbsp;",
                                           "&nbsp;",
                                           new Currency(_summary).ToString(false)));
      }


      _str_out.AppendLine("<tr><td colspan=\"6\">" + "&nbsp;" + "</td></tr>");

      return _str_out.ToString();
    }

    /// <summary>
    /// Renders the custom liabilities table from CageDtCustomLiabilities. The liability name
    /// appears only on the first row of each run of equal LIABILITY_CONCEPT_ID values, so rows of
    /// one liability must be adjacent to share a label. Later rows of the run show only their
    /// currency and value.
    /// </summary>
    private String CageCustomLiabilitiesHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport)
    {
      StringBuilder _str_out;
      _str_out = new StringBuilder();
      Int64 _prev_liability_type_id;
      Int64 _liability_type_id;
      Boolean _same_liability_type_id = false;
      CurrencyIsoType _liability_iso_code;
      String _liability_name;
      String _liability_iso_code_name;
      String _liability_value;
      _prev_liability_type_id = -1;
      _liability_type_id = -1;
      String _national_currency;
      _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      foreach (System.Data.DataRow _row in CageSessionReport.CageDtCustomLiabilities.Rows)
      {
        _same_liability_type_id = false;
        _liability_type_id = (Int64)_row["LIABILITY_CONCEPT_ID"];
        _liability_iso_code = new CurrencyIsoType();
        _liability_iso_code.IsoCode = _row["LIABILITY_ISO_CODE"].ToString();
        _liability_iso_code.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["LIABILITY_CAGE_CURRENCY_TYPE"]);

        _liability_iso_code_name = _liability_iso_code.IsoCode;
        if (FeatureChips.IsCurrencyExchangeTypeChips(_liability_iso_code.Type))
        {
          _liability_iso_code_name = FeatureChips.GetChipTypeDescription(_liability_iso_code);
        }

        if (_liability_type_id == _prev_liability_type_id)
        {
          _same_liability_type_id = true;
        }
        else
        {
          _same_liability_type_id = false;
        }

        // Color-chip liabilities are counts and print as rounded integers; other values print as
        // currency without a symbol.
        if (_liability_iso_code.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          _liability_value = Convert.ToInt32((Decimal)_row["LIABILITY_VALUE"]).ToString();
        }
        else
        {
          _liability_value = new Currency((Decimal)_row["LIABILITY_VALUE"]).ToString(false);
        }

        if (!_same_liability_type_id)
        {         
          _liability_name = _row["LIABILITY_NAME"].ToString();
          // Concept 5 replaces the stored name with the name from Misc.GetCardPlayerConceptName.
          if (_liability_type_id == CARD_PLAYER_CONCEPT_ID)
          {
            _liability_name = Misc.GetCardPlayerConceptName();
          }

          _str_out.AppendLine("<tr style=\"text-align:left\">");
          _str_out.AppendLine(String.Format("<td style=\"width:27%\">{0}</td>", _liability_name));
          _str_out.AppendLine(String.Format("<td>{0}</td>", _liability_iso_code_name));
          _str_out.AppendLine(String.Format("<td align=\"right\" style=\"width:29%\">{0}</td>", _liability_value));
         _str_out.AppendLine("</tr>");
        }
        else
        {
          _str_out.AppendLine("<tr style=\"text-align:left\">");
          _str_out.AppendLine(String.Format("<td style=\"width:27%\">{0}</td>","&nbsp;&nbsp;"));
          _str_out.AppendLine(String.Format("<td>{0}</td>", _liability_iso_code_name));
          _str_out.AppendLine(String.Format("<td align=\"right\" style=\"width:29%\">{0}</td>", _liability_value));
          _str_out.AppendLine("</tr>");
        }

        // The previous id is updated on every row, so the run test compares adjacent rows only.
        _prev_liability_type_id = _liability_type_id;
      }
      
      return _str_out.ToString();
    }

    /// <summary>
    /// Prints three blocks from the dictionaries filled while the transactions were rendered:
    /// deposits, withdrawals and then results, with a ruled spacer before the results. In each
    /// block only the first key whose ISO code is the national currency gets the block label, and
    /// that row is bold; every other row has a blank label. If the national currency is absent from
    /// a block, that block has no label. Rows follow the dictionary's enumeration order, which
    /// Dictionary does not promise.
    /// </summary>
    private String CageDepositsWithdrawsHtml()
    {

      StringBuilder _str_out;
      _str_out = new StringBuilder();
      String _hmtl_before_text;
      String _hmtl_end_text;
      String _real_currency;
      String _real_currency_desc;
      String _money_type;
      Boolean _first_round = true;
      _real_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      _str_out.AppendLine("");

      
      foreach (CurrencyIsoType _currency_type in m_total_deposits.Keys)
      {
        _hmtl_before_text = String.Empty;
        _hmtl_end_text = String.Empty;
        _real_currency = "&nbsp;";
        _real_currency_desc = _currency_type.IsoCode;
        // X01 and chip types show the chip type description instead of the raw ISO code.
        if (_currency_type.IsoCode == "X01" || FeatureChips.IsCurrencyExchangeTypeChips(_currency_type.Type))
        {
          _real_currency_desc = FeatureChips.GetChipTypeDescription(_currency_type);
        }
        // The non-short-circuit & evaluates both sides. The result is the same as with &&, because
        // both operands are plain booleans.
        if (_currency_type.IsoCode == GeneralParam.GetString("RegionalOptions", "CurrencyISOCode") & _first_round)
        {
          _real_currency = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_IN");
          _hmtl_before_text = "<strong>";
          _hmtl_end_text = "</strong>";
          _first_round = false;
        }
        
        // Color-chip totals are counts and print as rounded integers.
        if (_currency_type.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          _money_type = Convert.ToInt32(m_total_deposits[_currency_type]).ToString();
        }
        else
        {
          _money_type = new Currency(m_total_deposits[_currency_type]).ToString(false);
        }

        _str_out.AppendLine(String.Format("<tr><td>{3}{0}{4}</td><td style=\"width:30%\">{3}{1}{4}</td><td align=\"right\" style=\"width:30%\">{3}{2}{4}</td></tr>", _real_currency, _real_currency_desc, _money_type, _hmtl_before_text, _hmtl_end_text));
      }
      
      // Each block resets the flag, so the national currency can carry the label once per block.
      _first_round = true;
      foreach (CurrencyIsoType _currency_type in m_total_withdraws.Keys)
      {
        _hmtl_before_text = String.Empty;
        _hmtl_end_text = String.Empty;
        _real_currency = "&nbsp;";
        _real_currency_desc = _currency_type.IsoCode;
        if (_currency_type.IsoCode == "X01" || FeatureChips.IsCurrencyExchangeTypeChips(_currency_type.Type))
        {
          _real_currency_desc = FeatureChips.GetChipTypeDescription(_currency_type);
        }

        if (_currency_type.IsoCode == GeneralParam.GetString("RegionalOptions", "CurrencyISOCode") & _first_round) 
        {
          _real_currency = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_OUT");
          _hmtl_before_text = "<strong>";
          _hmtl_end_text = "</strong>";
          _first_round = false;
        }

        if (_currency_type.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          _money_type = Convert.ToInt32(m_total_withdraws[_currency_type]).ToString();
        }
        else
        {
          _money_type = new Currency(m_total_withdraws[_currency_type]).ToString(false);
        }

        _str_out.AppendLine(String.Format("<tr><td>{3}{0}{4}</td><td style=\"width:30%\">{3}{1}{4}</td><td align=\"right\" style=\"width:30%\">{3}{2}{4}</td></tr>", _real_currency, _real_currency_desc, _money_type, _hmtl_before_text, _hmtl_end_text));
      }

      // The top-bordered spacer separates deposits and withdrawals from the result block.
      _str_out.AppendLine("<tr><td colspan=\"3\" class=\"line_top_td\">" + "&nbsp;" + "</td></tr>");
      _first_round = true;
      foreach (CurrencyIsoType _currency_type in m_total_result.Keys)
      {
        _hmtl_before_text = String.Empty;
        _hmtl_end_text = String.Empty;
        _real_currency = "&nbsp;";
        _real_currency_desc = _currency_type.IsoCode;
        if (_currency_type.IsoCode == "X01" || FeatureChips.IsCurrencyExchangeTypeChips(_currency_type.Type))
        {
          _real_currency_desc = FeatureChips.GetChipTypeDescription(_currency_type);
        }

        if (_currency_type.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          _money_type = Convert.ToInt32(m_total_result[_currency_type]).ToString();
        }
        else
        {
          _money_type = new Currency(m_total_result[_currency_type]).ToString(false);
        }
        if (_currency_type.IsoCode == GeneralParam.GetString("RegionalOptions", "CurrencyISOCode") & _first_round)
        {
          _real_currency = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_INOUT");
          _hmtl_before_text = "<strong>";
          _hmtl_end_text = "</strong>";
          _first_round = false;
        }

        _str_out.AppendLine(String.Format("<tr><td>{3}{0}{4}</td><td style=\"width:30%\">{3}{1}{4}</td><td align=\"right\" style=\"width:30%\">{3}{2}{4}</td></tr>", _real_currency, _real_currency_desc, _money_type, _hmtl_before_text, _hmtl_end_text));
      }
      
      return _str_out.ToString();
    }

    /// <summary>
    /// Renders the other system concepts from CageDtSessionOtherSystemConcepts, one row per table
    /// row. A row gets the bold concept description only if its currency name is the national ISO
    /// code and its concept id differs from the previous row's. A concept whose first row is in
    /// another currency therefore shows no description at all. Because _prev_concept_id starts at
    /// 0, a concept id of 0 on the first row is never labelled.
    /// </summary>
    private String OtherConceptsHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport)
    {
      StringBuilder _str_out;
      _str_out = new StringBuilder();
      CurrencyIsoType _currency_iso;
      String _currency_name;
      Int64 _concept_id;
      Int64 _prev_concept_id;
      String _hmtl_before_text;
      String _hmtl_end_text;
      String _real_system_concept_description;
      String _real_currency;
      _real_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      _currency_name = string.Empty;
      _prev_concept_id = 0;
      String _money_type;
      foreach (System.Data.DataRow _row in CageSessionReport.CageDtSessionOtherSystemConcepts.Rows)
      {
        _currency_iso = new CurrencyIsoType();
        _hmtl_before_text = string.Empty;
        _hmtl_end_text = string.Empty;
        _real_system_concept_description = "&nbsp;";
        _currency_iso.IsoCode = _row["CM_ISO_CODE"].ToString();
        _currency_iso.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]);
        _concept_id = (Int64)_row["CM_CONCEPT_ID"];
        _currency_name = _currency_iso.IsoCode;
        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso.Type))
        {
          _currency_name = FeatureChips.GetChipTypeDescription(_currency_iso);
        }

        if (_currency_name == _real_currency && _concept_id != _prev_concept_id)
        {
          _real_system_concept_description = _row["CM_DESCRIPTION"].ToString();
          _hmtl_before_text = "<strong>";
          _hmtl_end_text = "</strong>";
        }

        // Color-chip values are counts and print as rounded integers; other values print as
        // currency without a symbol.
        if (_currency_iso.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          _money_type = Convert.ToInt32((Decimal)_row["CM_VALUE"]).ToString();
        }
        else 
        {
          _money_type = new Currency((Decimal)_row["CM_VALUE"]).ToString(false);
        }

        _str_out.AppendLine(String.Format("<tr><td>{3}{0}{4}</td><td>{3}{1}{4}</td><td align=\"right\">{3}{2}{4}</td></tr>", _real_system_concept_description, _currency_name, _money_type, _hmtl_before_text, _hmtl_end_text));
        _prev_concept_id = _concept_id;
      }
      
      return _str_out.ToString();
    }

    /// <summary>
    /// Fills the summary strings from the totals that CageStockHtml accumulated, and returns HTML
    /// rows for the other currencies. The chip lines list national-currency chips and every
    /// color-chip entry as multi-line strings. Only non-color national chips add to the overall
    /// value. The total is cash + checks + chip value + coins + bank cards + Card2Go; for example,
    /// 1000 cash, 50 coins and 200 in chips give 1250.
    /// </summary>
    private String CageSummaryHtml()
    {

      StringBuilder _str_out;
      
        _str_out = new StringBuilder();
        Decimal _chips_value;
        String _chips;
        String _chips_amount;
        String _national_currency;
        _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

        this.AddString("STR_VOUCHER_STOCK_SUMMARY",Resource.String("STR_VOUCHER_CAGESESSIONREPORT_STOCK_SUMMARY"));
        this.AddString("STR_VOUCHER_SUMMARY_CASH", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CASH"));
        this.AddString("VOUCHER_SUMMARY_CASH", new Currency(m_cash_summary).ToString(true));
        this.AddString("STR_VOUCHER_SUMMARY_CHECKS", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CHECK"));
        this.AddString("VOUCHER_SUMMARY_CHECKS", new Currency(m_checks_summary).ToString(true));
        this.AddString("STR_VOUCHER_SUMMARY_BANK_CARDS", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CARD_BANK"));
        this.AddString("VOUCHER_SUMMARY_BANK_CARDS", new Currency(m_bank_cards_summary).ToString(true));
        this.AddString("STR_VOUCHER_SUMMARY_COINS", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CURRENCY"));
        this.AddString("VOUCHER_SUMMARY_COINS", new Currency(m_coins_summary).ToString(true));
        this.AddString("STR_VOUCHER_SUMMARY_CARD2GO", Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL") + " " + GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go"));
        this.AddString("VOUCHER_SUMMARY_CARD2GO", new Currency(m_card2go_summary).ToString(true));
        _chips_value = 0;
        _chips = string.Empty;
        _chips_amount = string.Empty;

        foreach (CurrencyIsoType _cage_current_types in m_chips_summary.Keys)
        {
          // Color chips are listed whatever their ISO code; national non-color chips are listed
          // and also add to the value.
          if (_cage_current_types.IsoCode == _national_currency || _cage_current_types.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
          {
            _chips = _chips + FeatureChips.GetChipTypeDescription(_cage_current_types) + "\n";
            if (_cage_current_types.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
            {
              // The cast to Int64 drops any fraction of the color-chip count, so it is shown as a
              // whole number.
              _chips_amount = _chips_amount + (Int64)m_chips_summary[_cage_current_types] + "  \n";
            }
            else
            {
              _chips_amount = _chips_amount + new Currency(m_chips_summary[_cage_current_types]).ToString(false) + "\n";
              _chips_value = _chips_value + (Decimal)new Currency(m_chips_summary[_cage_current_types]);
            }
            
          }

          
        }
        this.AddMultipleLineString("STR_VOUCHER_SUMMARY_CHIPS", _chips);
        this.AddMultipleLineString("VOUCHER_SUMMARY_CHIPS", _chips_amount);
        this.AddString("STR_SUMMARY_TOTAL_VALUE", Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL"));
        // Color-chip counts and foreign currencies are not part of this total; they appear only in
        // their own lines.
        this.AddString("VOUCHER_SUMMARY_TOTAL_VALUE", new Currency(m_cash_summary + m_checks_summary + _chips_value + m_coins_summary + m_bank_cards_summary + m_card2go_summary).ToString(true));
        this.AddString("STR_OTHER_CURRENCIES", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_OTHER_CURRENCYS"));
        
        String _value;
        String _cage_current_types_desc;
        // One row per foreign currency, followed by any chip entries sharing its ISO code and then
        // a blank spacer row.
        foreach (CurrencyIsoType _cage_current_types in m_currencies_summary.Keys)
        {
          _cage_current_types_desc = _cage_current_types.IsoCode;
          if (_cage_current_types.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
          {
            // The count goes through Currency and back to decimal before Convert.ToInt32 rounds it
            // to the nearest integer, with halves going to even.
            _value = Convert.ToInt32((Decimal)(new Currency(m_currencies_summary[_cage_current_types]))).ToString();
          }
          else
          {
            _value = new Currency(m_currencies_summary[_cage_current_types]).ToString(false);
          }
            
          if (FeatureChips.IsCurrencyExchangeTypeChips(_cage_current_types.Type))
          {
            _cage_current_types_desc = FeatureChips.GetChipTypeDescription(_cage_current_types);
          }

          _str_out.AppendLine(String.Format("<tr><td>&nbsp;&nbsp;{0}</td><td>&nbsp;</td><td align=\"right\">{1}</td></tr>", _cage_current_types_desc, _value));


          // The strings are cleared on each pass, so every matching chip entry becomes a separate
          // row rather than accumulating.
          foreach (CurrencyIsoType _cage_current_types_chips in m_chips_summary.Keys)
          {
            _chips = string.Empty;
            _chips_amount = string.Empty;

            if (_cage_current_types_chips.IsoCode == _cage_current_types.IsoCode)
            {
              _chips = _chips + FeatureChips.GetChipTypeDescription(_cage_current_types_chips) + "\n";
              _chips_amount = _chips_amount + new Currency(m_chips_summary[_cage_current_types_chips]).ToString(false) + "\n";
              _str_out.AppendLine(String.Format("<tr><td>&nbsp;&nbsp;{0}</td><td>&nbsp;</td><td align=\"right\">{1}</td></tr>", _chips, _chips_amount));


            }
          }

          _str_out.AppendLine(String.Format("<tr><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td></tr>"));
        }

        return _str_out.ToString();
    }//CageSummaryHtml

    /// <summary>
    /// Sets the page background and every static label of the template. The stock title changes
    /// when the report's stock is a stored one. VALUE_DIFF is the session's deposits minus
    /// withdrawals; for example, 5000 in and 3200 out give 1800.
    /// </summary>
    private void LoadVoucherResources(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {
      this.SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'" + ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");

      this.AddString("STR_VOUCHER_CAGE_SUMMARY", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_SUMMARY"));
      this.AddString("STR_VOUCHER_CAGE_REPORT_NATIONAL_CURRENCY", GeneralParam.GetString("RegionalOptions", "CurrencyISOCode"));
      this.AddString("STR_VOUCHER_CAGE_RESULT", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_RESULT"));
      this.AddString("STR_VOUCHER_CAGE_DEPOSITS_WITHDRAWALS", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_INOUT"));
      this.AddString("STR_VOUCHER_CAGE_COUNTS", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_COUNT"));
      this.AddString("STR_VOUCHER_DEPOSITS", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_DEPOSITS"));
      this.AddString("STR_VOUCHER_WITHDRAWS", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_WITHDRAWS"));
      if (!CageSessionReport.StockIsStored)
      {
        this.AddString("STR_VOUCHER_CAGE_STOCK", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_STOCK"));
      }
      else
      {
        this.AddString("STR_VOUCHER_CAGE_STOCK", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_STORED_CAGE_STOCK"));
      }
      
      this.AddString("STR_VOUCHER_CURRENCY", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CURRENCY"));
      this.AddString("STR_VOUCHER_DENOMINATION", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_DENOMINATION"));
      this.AddString("STR_VOUCHER_TYPE", Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE"));
      this.AddString("STR_VOUCHER_NAME", Resource.String("STR_VOUCHER_CASH_CHIPS_NAME"));
      this.AddString("STR_VOUCHER_DRAW", Resource.String("STR_UC_CARD_BTN_PRIZE_DRAW"));
      this.AddString("STR_VOUCHER_QUANTITY", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_QUANTITY"));
      this.AddString("STR_VOUCHER_STOCK_TOTAL", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL"));
      this.AddString("STR_VOUCHER_TOTAL", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL"));
      this.AddString("STR_VOUCHER_ORIGIN_DESTIN", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_TRANSACTIONS"));
      this.AddString("STR_VOUCHER_CUSTOM", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CUSTOM"));
      this.AddCurrency("VALUE_DIFF", new Currency(CageSessionReport.CageDeposits - CageSessionReport.CageWithdraws));
      this.AddString("STR_VOUCHER_LIABILITIES", Resource.String("STR_VOUCHER_CAGESESSIONREPORT_LIABILITIES"));
    }

    /// <summary>
    /// Adds one concept-0 entry to the three per-currency totals, creating each key on first use.
    /// For example, entries of 100 in and 30 out, then 50 in and 0 out, leave deposits 150,
    /// withdrawals 30 and result 120.
    /// </summary>
    private void UpdateDepositsWithdrwas(CurrencyIsoType CurrencyIsoType, Decimal ValueIn, Decimal ValueOut)
    {
      if (this.m_total_deposits.ContainsKey(CurrencyIsoType))
      {
        this.m_total_deposits[CurrencyIsoType] = this.m_total_deposits[CurrencyIsoType] + ValueIn;
      }
      else
      {
        this.m_total_deposits.Add(CurrencyIsoType, ValueIn);
      }

      if (this.m_total_withdraws.ContainsKey(CurrencyIsoType))
      {
        this.m_total_withdraws[CurrencyIsoType] = this.m_total_withdraws[CurrencyIsoType] + ValueOut;
      }
      else
      {
        this.m_total_withdraws.Add(CurrencyIsoType, ValueOut);
      }

      if (this.m_total_result.ContainsKey(CurrencyIsoType))
      {
        this.m_total_result[CurrencyIsoType] = this.m_total_result[CurrencyIsoType] + ValueIn - ValueOut;
      }
      else
      {
        this.m_total_result.Add(CurrencyIsoType, ValueIn - ValueOut);
      }
    }

    /// <summary>
    /// Adds a foreign-currency stock amount, creating the key with this value on first use.
    /// </summary>
    private void UpdateCurrenciesSummary(CurrencyIsoType CurrencyIsoType, Decimal Value)
    {

      if (this.m_currencies_summary.ContainsKey(CurrencyIsoType))
      {
        this.m_currencies_summary[CurrencyIsoType] = this.m_currencies_summary[CurrencyIsoType] + Value;
      }
      else
      {
        this.m_currencies_summary.Add(CurrencyIsoType, Value);
      }
    }

    /// <summary>
    /// The value is denomination times quantity, for example 25 × 4 = 100. For color chips the
    /// quantity alone is used, so four color chips add 4. The value is added under the chip type's
    /// key, which is created on first use.
    /// </summary>
    private void UpdateChipsSummary(CurrencyIsoType CurrencyIsoType, Decimal Denomination, Decimal Quantity)
    {
      Decimal _value = Denomination * Quantity;

      if (CurrencyIsoType.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
      {
        _value = Quantity;
      }

      if (this.m_chips_summary.ContainsKey(CurrencyIsoType))
      {
        this.m_chips_summary[CurrencyIsoType] = this.m_chips_summary[CurrencyIsoType] + _value;
      }
      else
      {
        this.m_chips_summary.Add(CurrencyIsoType, _value);
      }
    }

    public void CashDeskOverview(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                 ParametersCageSessionsReport ParametersOverview)
    {
    }
  }//VoucherCageSessionsReport
}
