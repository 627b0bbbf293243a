/*
 * Builds a cage session report voucher by turning the report's DataTables into HTML table rows and
 * named strings for a voucher template. The constructor loads the template, sets fixed labels and
 * the background style, then fills each section placeholder in a set order. Section builders walk
 * their rows in the order given and remember the previous row's key to decide where group headers,
 * blank label cells and subtotal lines go. They also fill the instance's summary fields: the stock
 * pass feeds the summary section, and the transaction pass feeds the deposits and withdrawals
 * section, so those passes must run first. Amounts are formatted through Currency, except casino
 * chip values, which are printed as whole counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Data;
using WELVOLIA.CommonA;
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Building the voucher happens entirely inside the constructor. The summary fields below are
  /// shared by all section builders and only accumulate during that run.
  /// </summary>
  public class VoucherCageSessionsReport : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Options passed into the constructor. Of these, LoadVoucherResources reads BackColor, to
    /// build the body background style.
    /// </summary>
    public class ParametersCageSessionsReport
    {
      // PARAMETERS
      public String CageSessionId;
      public Color BackColor;
      public GU_USER_TYPE UserType;

      /// <summary>
      /// BackColor is not assigned here, so it keeps the default Color value unless the caller sets
      /// it.
      /// </summary>
      public ParametersCageSessionsReport()
      {
        this.CageSessionId = String.Empty;
        this.UserType = GU_USER_TYPE.NOT_ASSIGNED;
      }
    }

    /// <summary>
    /// Key for the sorted dictionary built in CageTransactionsHtml. Order holds the row's position
    /// in the filtered result, so the comparer treats every row as its own entry and iteration
    /// follows the source order.
    /// </summary>
    public class CageTransactionsKey
    {
      public Int64 Order;
      public String IsoCode;
      public CageCurrencyType CageCurrencyType;
      public String SourceTargetName;
      public String ConceptDescription;
      public Int64 ConceptId;
      public Int64 SourceTargetId;

      public CageTransactionsKey()
      {
        Order = 0;
        this.IsoCode = String.Empty;
        this.CageCurrencyType = CageCurrencyType.Bill;
        this.SourceTargetName = String.Empty;
        this.ConceptDescription = String.Empty;
        this.ConceptId = 0;
        // The cashier target id is only a starting value. CageTransactionsHtml overwrites every
        // field from the row.
        this.SourceTargetId = (Int64)CAGE_SOURCE_TARGETS.CASHIER;
      }

      /// <summary>
      /// Compares all fields except Order, so two keys from different rows with the same content
      /// are equal here. The comparer still keeps them apart. obj is cast without a type check and
      /// must be a CageTransactionsKey.
      /// </summary>
      public override bool Equals(object obj)
      {
        return this.SourceTargetName == ((CageTransactionsKey)obj).SourceTargetName
            && this.ConceptDescription == ((CageTransactionsKey)obj).ConceptDescription
            && this.IsoCode == ((CageTransactionsKey)obj).IsoCode
            && this.CageCurrencyType == ((CageTransactionsKey)obj).CageCurrencyType
            && this.ConceptId == ((CageTransactionsKey)obj).ConceptId
            && this.SourceTargetId == ((CageTransactionsKey)obj).SourceTargetId;
      }

      /// <summary>
      /// XORs the same fields Equals compares and leaves out Order, so keys that are equal get the
      /// same hash. A null string field short-circuits to 0 before any GetHashCode call on it.
      /// </summary>
      public override int GetHashCode()
      {
        if (this.SourceTargetName == null || this.ConceptDescription == null || this.IsoCode == null) { return 0; }
        return this.SourceTargetName.GetHashCode() ^ this.ConceptDescription.GetHashCode()
            ^ this.IsoCode.GetHashCode() ^ this.CageCurrencyType.GetHashCode()
            ^ this.ConceptId.GetHashCode() ^ this.SourceTargetId.GetHashCode();
      }

      /// <summary>
      /// Orders by Order first, then by target name, concept description, ISO code, currency type,
      /// target id and concept id. Example: keys with Order 3 and 5 give -1 whatever their names,
      /// because the later fields are only reached on a tie.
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
                  if (x.CageCurrencyType == y.CageCurrencyType)
                  {
                    if (x.SourceTargetId == y.SourceTargetId)
                    {
                      return x.ConceptId.CompareTo(y.ConceptId);
                    }
                    return x.SourceTargetId.CompareTo(y.SourceTargetId);
                  }
                  return x.CageCurrencyType.CompareTo(y.CageCurrencyType);
                }
                // String.CompareTo compares with the current culture, so the ties below Order are
                // broken culturally rather than by ordinal value.
                return x.IsoCode.CompareTo(y.IsoCode);
              }
              return x.ConceptDescription.CompareTo(y.ConceptDescription);
            }
            return x.SourceTargetName.CompareTo(y.SourceTargetName);
          }
          return x.Order.CompareTo(y.Order);
        }
      }
    }

    /// <summary>
    /// Key made of an ISO code, a cage currency type and a description. Equality and hashing ignore
    /// Order, while its comparer sorts by Order first.
    /// </summary>
    public class CageSummaryKey
    {
      public Int32 Order;
      public String IsoCode;
      public CageCurrencyType CageCurrencyType;
      public String CurrencyTypeDescription;

      public CageSummaryKey()
      {
        this.Order = 0;
        this.IsoCode = String.Empty;
        this.CageCurrencyType = CageCurrencyType.Bill;
        this.CurrencyTypeDescription = String.Empty;
      }

      /// <summary>
      /// obj is cast directly and must be a CageSummaryKey. Only the three content fields decide
      /// equality.
      /// </summary>
      public override bool Equals(object obj)
      {
        return this.IsoCode == ((CageSummaryKey)obj).IsoCode
            && this.CageCurrencyType == ((CageSummaryKey)obj).CageCurrencyType
            && this.CurrencyTypeDescription == ((CageSummaryKey)obj).CurrencyTypeDescription;
      }

      /// <summary>
      /// A null description or ISO code gives hash 0, so the string GetHashCode calls are never
      /// made on null.
      /// </summary>
      public override int GetHashCode()
      {
        if (this.CurrencyTypeDescription == null || this.IsoCode == null) { return 0; }
        return this.CurrencyTypeDescription.GetHashCode() ^ this.IsoCode.GetHashCode()
          ^ this.CageCurrencyType.GetHashCode();
      }

      /// <summary>
      /// Ties on Order fall through to ISO code, then currency type, then description. For example,
      /// two keys with Order 1 and the same ISO code are ordered by their CageCurrencyType value.
      /// </summary>
      public class SortComparer : IComparer<CageSummaryKey>
      {
        public int Compare(CageSummaryKey x, CageSummaryKey y)
        {
          if (x.Order == y.Order)
          {
            if (x.IsoCode == y.IsoCode)
            {
              if (x.CageCurrencyType == y.CageCurrencyType)
              {
                return x.CurrencyTypeDescription.CompareTo(y.CurrencyTypeDescription);
              }
              return x.CageCurrencyType.CompareTo(y.CageCurrencyType);
            }
            return x.IsoCode.CompareTo(y.IsoCode);
          }
          return x.Order.CompareTo(y.Order);
        }
      }
    }

    /// <summary>
    /// Holds one transaction entry's money in and money out. Difference is refreshed whenever
    /// either side is set.
    /// </summary>
    public class CageTransactionsClass
    {
      private Decimal m_input;
      private Decimal m_output;

      /// <summary>
      /// Derived value kept in step by both setters. It is never written directly.
      /// </summary>
      private Decimal m_difference;

      public Decimal Inputs
      {
        get
        {
          return m_input;
        }
        set
        {
          m_input = value;
          // Recomputing here and in Outputs means the order of the two sets does not matter.
          // Example: Outputs 30 then Inputs 100 leaves Difference 70.
          m_difference = m_input - m_output;
        }
      }

      public Decimal Outputs
      {
        get
        {
          return m_output;
        }
        set
        {
          m_output = value;
          m_difference = m_input - m_output;
        }
      }

      public Decimal Difference
      {
        get
        {
          return m_difference;
        }
      }

      public CageTransactionsClass()
      {
        this.m_input = 0;
        this.m_output = 0;
        this.m_difference = 0;
      }
    }

    /// <summary>
    /// Deposit totals per currency and type, added up by UpdateDepositsWithdrwas while transactions
    /// render. CageDepositsWithdrawsHtml prints them.
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_total_deposits = new Dictionary<CurrencyIsoType, Decimal>();
    /// <summary>
    /// Withdrawal totals, filled in the same calls as the deposits.
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_total_withdraws = new Dictionary<CurrencyIsoType, Decimal>();
    /// <summary>
    /// Net deposits minus withdrawals per currency. It is kept alongside the other two totals
    /// rather than derived from them at print time.
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_total_result = new Dictionary<CurrencyIsoType, Decimal>();
    /// <summary>
    /// National-currency cash from stock rows with a real denomination. CageStockHtml adds every
    /// such row into it.
    /// </summary>
    private Decimal m_cash_summary = 0;
    /// <summary>
    /// National-currency checks amount. CageStockHtml assigns rather than adds, so a later checks
    /// row replaces an earlier one.
    /// </summary>
    private Decimal m_checks_summary = 0;
    /// <summary>
    /// National-currency bank card amount, assigned from a stock row in the same way as checks.
    /// </summary>
    private Decimal m_bank_cards_summary = 0;
    /// <summary>
    /// National-currency Card2Go amount, assigned from a stock row.
    /// </summary>
    private Decimal m_card2go_summary = 0;
    /// <summary>
    /// Chip values per currency and type. Each value is denomination times quantity, or just the
    /// quantity for casino chips (see UpdateChipsSummary).
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_chips_summary = new Dictionary<CurrencyIsoType, Decimal>();
    /// <summary>
    /// National-currency coins amount, assigned from a stock row.
    /// </summary>
    private Decimal m_coins_summary = 0;
    /// <summary>
    /// Stock values in foreign currencies that are not chips, filled through
    /// UpdateCurrenciesSummary.
    /// </summary>
    private Dictionary<CurrencyIsoType, Decimal> m_currencies_summary = new Dictionary<CurrencyIsoType, Decimal>();

    public VoucherCageSessionsReport(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport,
                                      PrintMode Mode,
                                      ParametersCageSessionsReport ParametersOverview,
                                      SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      // The template must be loaded before any parameter or string is set on it. Both calls below
      // write into it.
      LoadVoucher("VoucherCageGlobalSessionsReport");

      // Sets the static labels first. LoadSpecificVoucherData then fills the data-driven
      // placeholders.
      LoadVoucherResources(CageSessionReport, ParametersOverview);

      LoadSpecificVoucherData(CageSessionReport, ParametersOverview);
    } // VoucherCageSessionsReport

    /// <summary>
    /// The order of these calls matters. The stock section fills the summary fields that the
    /// currencies summary reads, and the transactions section fills the deposit and withdrawal
    /// totals that the next section prints. Moving either reader earlier would print zeros or empty
    /// tables.
    /// </summary>
    private void LoadSpecificVoucherData(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {
      //Stock
      base.SetParameterValue("@VOUCHER_STOCK_ROWS", CageStockHtml(CageSessionReport, ParametersOverview));

      //CageTransactions
      base.SetParameterValue("@VOUCHER_ORIGIN_DESTIN_ROWS", CageTransactions(CageSessionReport, ParametersOverview));

      //Custom 
      base.SetParameterValue("@VOUCHER_CUSTOM_LIABILITIES", CageCustomLiabilitiesHtml(CageSessionReport));

      //DepositsWithdraws
      base.SetParameterValue("@VOUCHER_DEPOSITS_WITHDRAWS", CageDepositsWithdrawsHtml());

      //CageSummaryTotal
      base.SetParameterValue("@VOUCHER_CURRENCIES_SUMMARY", CageSummaryHtml());

      //SessioSummary
      base.SetParameterValue("@VOUCHER_SESSION_SUMMARY", SessionSummaryHtml(CageSessionReport));

      //Other Concepts
      base.SetParameterValue("@VOUCHER_OTHER_SYSTEM_CONCEPTS", OtherConceptsHtml(CageSessionReport));
    }

    /// <summary>
    /// Joins the transaction blocks in this order: cashiers, gaming tables, stackers, then every
    /// other target. All blocks add to the same deposit and withdrawal totals.
    /// </summary>
    private String CageTransactions(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {
      StringBuilder _str_buf;

      _str_buf = new StringBuilder();

      _str_buf.AppendLine(CageTransactionsHtml(CageSessionReport, CAGE_SOURCE_TARGETS.CASHIER));

      // The gaming tables block is added only when the gaming tables feature is enabled. Otherwise
      // those rows are left out entirely.
      if (GamingTableBusinessLogic.IsGamingTablesEnabled())
      {
        _str_buf.AppendLine(CageTransactionsHtml(CageSessionReport, CAGE_SOURCE_TARGETS.GAMING_TABLES));
      }
      _str_buf.AppendLine(CageTransactionsHtml(CageSessionReport, CAGE_SOURCE_TARGETS.STACKERS));
      // The ALL block selects every target except the three fixed ones, so no row is listed twice.
      _str_buf.AppendLine(CageTransactionsHtml(CageSessionReport, CAGE_SOURCE_TARGETS.ALL));


      return _str_buf.ToString();
    }

    /// <summary>
    /// Selects the transaction rows for one target group, keys them by row position and hands the
    /// sorted dictionary to the HTML renderer.
    /// </summary>
    private String CageTransactionsHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, CAGE_SOURCE_TARGETS SourceTarget)
    {
      SortedDictionary<CageTransactionsKey, CageTransactionsClass> _cage_dictionary;
      StringBuilder _str_buf;
      String _count_iso_code;
      String _national_iso_code;
      String _source_target_name;
      String _condition;
      Int64 _source_target_id;
      String _concept_description;
      Int64 _concept_id;
      CageCurrencyType _cage_currency_type;
      DataRow[] _rows;
      Int64 _order;

      _str_buf = new StringBuilder();

      // The custom comparer decides key identity inside SortedDictionary. Equals and GetHashCode
      // play no part here.
      _cage_dictionary = new SortedDictionary<CageTransactionsKey, CageTransactionsClass>(new CageTransactionsKey.SortComparer());

      _national_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      // For one target, the filter keeps rows with a non-zero in or out value, plus the concept 0
      // rows, which carry the target's own totals even when they are zero.
      if (SourceTarget != CAGE_SOURCE_TARGETS.ALL)
      {
        _condition = String.Format("CM_SOURCE_TARGET_ID IN({0}) AND " +
                                   "(CM_VALUE_IN <> 0 OR CM_VALUE_OUT <> 0 OR CM_CONCEPT_ID = 0)", (Int32)SourceTarget);

        // Results are sorted by the ORDEN column. That order becomes the print order, because
        // Order is the key's first sort field.
        _rows = CageSessionReport.CageDtTransactions.Select(_condition, "ORDEN");
      }
      else
      {
        _condition = String.Format("CM_SOURCE_TARGET_ID NOT IN({0}, {1}, {2}) AND " +
                                               "(CM_VALUE_IN <> 0 OR CM_VALUE_OUT <> 0 OR CM_CONCEPT_ID = 0)",
                                               (int)CAGE_SOURCE_TARGETS.CASHIER,
                                               (int)CAGE_SOURCE_TARGETS.GAMING_TABLES,
                                               (int)CAGE_SOURCE_TARGETS.STACKERS);

        _rows = CageSessionReport.CageDtTransactions.Select(_condition, "ORDEN");
      }
      // Row counter stored in each key. Because it grows by one for every row, no two keys compare
      // equal.
      _order = 0;
      foreach (DataRow _row in _rows)
      {
        _count_iso_code = (String)_row["CM_ISO_CODE"];
        _cage_currency_type = (CageCurrencyType)_row["CAGE_CURRENCY_TYPE"];
        // A null target name becomes an empty string. The three fixed targets get a localized name
        // later anyway.
        _source_target_name = _row.IsNull("CST_SOURCE_TARGET_NAME") ? String.Empty : (String)_row["CST_SOURCE_TARGET_NAME"];
        _concept_id = (Int64)_row["CM_CONCEPT_ID"];

        _source_target_id = (Int64)_row["CM_SOURCE_TARGET_ID"];

        // Only concept rows have a CC_DESCRIPTION to read. Concept 0 rows, the target totals, get
        // an empty description.
        if (_concept_id != 0)
        {
          _concept_description = (String)_row["CC_DESCRIPTION"];
        }
        else
        {
          _concept_description = String.Empty;
        }

        CageTransactionsKey _key = new CageTransactionsKey();
        _key.Order = _order;
        _key.IsoCode = _count_iso_code;
        _key.CageCurrencyType = _cage_currency_type;
        _key.SourceTargetName = _source_target_name;
        _key.ConceptDescription = _concept_description;
        _key.ConceptId = _concept_id;
        _key.SourceTargetId = _source_target_id;

        // Order differs on every row, so this branch always adds a new entry.
        if (!_cage_dictionary.ContainsKey(_key))
        {
          _cage_dictionary.Add(_key, new CageTransactionsClass());
        }

        // The values are assigned, not added. The Inputs setter runs last, and each setter
        // refreshes Difference.
        _cage_dictionary[_key].Outputs = (Decimal)_row["CM_VALUE_OUT"];
        _cage_dictionary[_key].Inputs = (Decimal)_row["CM_VALUE_IN"];

        _order++;
      }

      _str_buf.AppendLine(GetHtmlTransactionsFromDictionary(_cage_dictionary));

      return _str_buf.ToString();
    }

    /// <summary>
    /// Renders the sorted transaction entries as five-column rows. The first entry for a new target
    /// becomes a bold header row with the target name. A new concept within a target gets a row
    /// showing its description. Further currencies of the same concept or target total get a row
    /// with a blank first cell.
    /// </summary>
    private String GetHtmlTransactionsFromDictionary(SortedDictionary<CageTransactionsKey, CageTransactionsClass> CageTransaction)
    {
      StringBuilder _str_buf;
      Int64 _last_source_target_id;
      Int64 _last_concept_id;
      Int64 _new_source_target_id;
      Int64 _new_concept_id;
      String _iso_code;
      CurrencyIsoType _currency_iso_type;
      Boolean _same_source_target;
      Boolean _same_concept_id;
      Boolean _show_details;

      _str_buf = new StringBuilder();

      // -1 starts the comparison so that the first entry always counts as a new target.
      _last_source_target_id = -1;
      _last_concept_id = -1;
      _new_source_target_id = -1;
      _new_concept_id = -1;

      // When this general parameter is false, rows where neither value is positive are hidden.
      // National-currency rows of target headers and of concept 0 are still shown.
      _show_details = GeneralParam.GetBoolean("Cage", "Meters.Report.ShowItemsWithZeroAmount", true);
      String national_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      // Spacer row that sets the column widths for the whole table.
      _str_buf.AppendLine("<tr><td style=\"width:18%\">&nbsp;</td><td>&nbsp;</td><td style=\"width:18%\">&nbsp;</td><td style=\"width:18%\">&nbsp;</td><td style=\"width:18%\">&nbsp;</td></tr>");

      foreach (KeyValuePair<CageTransactionsKey, CageTransactionsClass> _cage_key_value in CageTransaction)
      {
        _same_source_target = false;
        _same_concept_id = false;

        _new_source_target_id = _cage_key_value.Key.SourceTargetId;
        _new_concept_id = _cage_key_value.Key.ConceptId;

        _currency_iso_type = new CurrencyIsoType();

        // The three fixed targets get a localized label written into the key. Any other target
        // keeps the name read from the database.
        switch ((CAGE_SOURCE_TARGETS)_cage_key_value.Key.SourceTargetId)
        {
          case CAGE_SOURCE_TARGETS.CASHIER:
            _cage_key_value.Key.SourceTargetName = Resource.String("STR_VOUCHER_CASHIERS");
            break;
          case CAGE_SOURCE_TARGETS.GAMING_TABLES:
            _cage_key_value.Key.SourceTargetName = Resource.String("STR_VOUCHER_GAMING_TABLES");
            break;
          case CAGE_SOURCE_TARGETS.STACKERS:
            _cage_key_value.Key.SourceTargetName = Resource.String("STR_VOUCHER_STACKERS");
            break;
        }
        _iso_code = _cage_key_value.Key.IsoCode;

        _currency_iso_type.IsoCode = _cage_key_value.Key.IsoCode;
        _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_key_value.Key.CageCurrencyType);

        // Chip currency types are labelled with the chip type description instead of the ISO code.
        // The national-currency visibility test then compares against that label.
        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
        {
          _iso_code = FeatureChips.GetChipTypeDescription(_currency_iso_type);
        }

        // Deposits and Withdraws are only collected from the values of ConceptId = 0.
        if (_cage_key_value.Key.ConceptId == 0)
        {
          // This runs before any visibility check, so totals include rows that are hidden when
          // zero amounts are suppressed.
          UpdateDepositsWithdrwas(_currency_iso_type, _cage_key_value.Value.Inputs, _cage_key_value.Value.Outputs);
        }

        // The previous entry's target and concept decide which of the four row layouts is used.
        if (_cage_key_value.Key.SourceTargetId == _last_source_target_id)
        {
          _same_source_target = true;
        }
        else
        {
          _same_source_target = false;
        }

        if (_cage_key_value.Key.ConceptId == _last_concept_id)
        {
          _same_concept_id = true;
        }
        else
        {
          _same_concept_id = false;
        }

        // Show always the items with not zero values.
        if (!_same_source_target)
        {
          // Target header row. It shows the localized name in bold with in, out and net amounts.
          if (_show_details || _iso_code == national_iso_code || _cage_key_value.Value.Inputs > 0 || _cage_key_value.Value.Outputs > 0)
          {
            _str_buf.AppendLine("<tr><td colspan=\"5\">&nbsp;</td></tr>");

            _str_buf.AppendLine(String.Format("<tr><td><strong>{0}</strong></td>", _cage_key_value.Key.SourceTargetName));
            _str_buf.AppendLine(String.Format("<td style=\"text-align:left\"><strong>{0}</strong></td>", _iso_code));

            // Casino chip amounts are counts. Convert.ToInt32 rounds a decimal to the nearest
            // integer, with ties going to the even number.
            if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", ((Currency)_cage_key_value.Value.Inputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", ((Currency)_cage_key_value.Value.Outputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", ((Currency)(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs)).ToString(false)));
            }
            else
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_cage_key_value.Value.Inputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_cage_key_value.Value.Outputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs).ToString()));
            }

            _str_buf.AppendLine(String.Format("</tr>", "&nbsp;"));
          }

        }
        else if (!_same_concept_id) // ConceptoID <> 0
        {
          if (_show_details || _cage_key_value.Value.Inputs > 0 || _cage_key_value.Value.Outputs > 0)
          {
            _str_buf.AppendLine(String.Format("<tr><td>{0}</td>", _cage_key_value.Key.ConceptDescription));
            _str_buf.AppendLine(String.Format("<td style=\"text-align:left\">{0}</td>", _iso_code));

            if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", ((Currency)_cage_key_value.Value.Inputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", ((Currency)_cage_key_value.Value.Outputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", ((Currency)(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs)).ToString(false)));
            }
            else
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_cage_key_value.Value.Inputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_cage_key_value.Value.Outputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs).ToString()));
            }

            _str_buf.AppendLine(String.Format("</tr>", "&nbsp;"));
          }
          else
          {
            // A hidden concept row does not become the last concept. Example: concept 7 in MXN is
            // hidden for zero amounts and the next row is concept 7 in USD with value 10; that
            // next row still counts as a new concept and shows the description.
            _new_concept_id = _last_concept_id;
          }
        }
        // Concepto Id == 0
        else if (_cage_key_value.Key.ConceptId == 0)
        {
          if (_show_details || _iso_code == national_iso_code || _cage_key_value.Value.Inputs > 0 || _cage_key_value.Value.Outputs > 0)
          {
            _str_buf.AppendLine(String.Format("<tr><td><strong>{0}</strong></td>", "&nbsp;"));
            _str_buf.AppendLine(String.Format("<td style=\"text-align:left\"><strong>{0}</strong></td>", _iso_code));

            if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", ((Currency)_cage_key_value.Value.Inputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", ((Currency)_cage_key_value.Value.Outputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", ((Currency)(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs)).ToString(false)));
            }
            else
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_cage_key_value.Value.Inputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_cage_key_value.Value.Outputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\"><strong>{0}</strong></td>", Convert.ToInt32(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs).ToString()));
            }

            _str_buf.AppendLine(String.Format("</tr>", "&nbsp;"));
          }
        }
        else // ConceptId <> 0
        {
          // Same concept in another currency: a plain row with a blank label.
          if (_show_details || _cage_key_value.Value.Inputs > 0 || _cage_key_value.Value.Outputs > 0)
          {
            _str_buf.AppendLine(String.Format("<tr><td>{0}</td>", "&nbsp;"));
            _str_buf.AppendLine(String.Format("<td style=\"text-align:left\">{0}</td>", _iso_code));

            if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", ((Currency)_cage_key_value.Value.Inputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", ((Currency)_cage_key_value.Value.Outputs).ToString(false)));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", ((Currency)(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs)).ToString(false)));
            }
            else
            {
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_cage_key_value.Value.Inputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_cage_key_value.Value.Outputs).ToString()));
              _str_buf.AppendLine(String.Format("<td style=\"text-align:right\">{0}</td>", Convert.ToInt32(_cage_key_value.Value.Inputs - _cage_key_value.Value.Outputs).ToString()));
            }

            _str_buf.AppendLine(String.Format("</tr>", "&nbsp;"));
          }
          else
          {
            // Same rule as above: a hidden row leaves the last concept unchanged for the next
            // comparison.
            _new_concept_id = _last_concept_id;
          }
        }

        // The target id always advances, even when the header row was hidden. The concept id may
        // have been held back above.
        _last_source_target_id = _new_source_target_id;
        _last_concept_id = _new_concept_id;
      }

      return _str_buf.ToString();
    }

    /// <summary>
    /// Prints the session summary grouped by currency label and type. Each group has a bold
    /// heading, one row per origin showing the net of deposits minus withdrawals with its counted
    /// amount, and a Total line. The summary rows must arrive grouped by currency, because a group
    /// closes whenever the label or type differs from the previous row.
    /// </summary>
    private String SessionSummaryHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport)
    { 
      StringBuilder _str_buf;
      String _iso_code;
      CurrencyIsoType _currency_iso_type;
      String _iso_code_aux;
      String _iso_type_aux;
      CurrencyExchangeType _currency_exchange_type_aux;
      String _concept_description;

      _str_buf = new StringBuilder();
      _iso_code = String.Empty;
      _iso_code_aux = String.Empty;
      _iso_type_aux = String.Empty;
      _currency_exchange_type_aux = CurrencyExchangeType.CURRENCY;
      _concept_description = String.Empty;
      
      // Example: MXN checks 100 in and 20 out, MXN cards 50 in, then USD 30 in and 10 out. MXN
      // prints 80 and 50, then its Total of 130 when the USD row arrives. USD prints 20, and its
      // Total of 20 comes after the loop.
      Decimal _total_iso;
      Decimal _all_isos_deposits = 0;
      Decimal _counts = 0;
      Decimal _total_counts = 0;
      Decimal _deposits;
      Decimal _withdraws;
      String _amount_formated;
      String _amount_formated_counts;

      foreach (DataRow _row in CageSessionReport.CageDtSessionSummary.Rows)
      {

        _currency_iso_type = new CurrencyIsoType();
        _currency_iso_type.IsoCode = _row["ISO_CODE"].ToString();
        _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]);

        _iso_code = _currency_iso_type.IsoCode;

        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
        {
          _iso_code = FeatureChips.GetChipTypeDescription(_currency_iso_type);
        }

        _deposits = (Decimal)_row["DEPOSITS"];
        _withdraws = (Decimal)_row["WITHDRAWALS"];

        // Maps the ORIGIN code to an indented label. Any origin not listed is labelled as casino
        // chips or as cash, depending on whether the currency is a chip type.
        switch ((Int32)_row["ORIGIN"])
        {
          case (Int32)Cage.CageOrigin.Checks:
            _concept_description = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CHECK");
            break;

          case (Int32)Cage.CageOrigin.Cards:
            _concept_description = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_CAGESESSIONREPORT_BANC_CARD");
            break;

          case (Int32)Cage.CageOrigin.Coins:
            _concept_description = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_CAGE_COINS");
            break;

          case (Int32)Cage.CageOrigin.Tickets:
            _concept_description = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_FRM_TITO_HANDPAYS_TICKETS");
            break;

          case (Int32)Cage.CageOrigin.Cards2GO:
            _concept_description = "&nbsp;&nbsp;&nbsp;" + GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
            break;

          default:
            if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              _concept_description = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_CAGE_CASINO_CHIPS");
            }
            else
            {
              _concept_description = "&nbsp;&nbsp;&nbsp;" + Resource.String("STR_REFUND_CASH");
            }
            break;
        }

        _counts = 0;
        _total_counts = 0;

        // Compute returns DBNull when no row matches, and casting that to Decimal would throw. The
        // Select count check keeps _counts at 0 in that case.
        if (CageSessionReport.CageDtCounts.Select("ORIGIN = " + ((int)_row["ORIGIN"]).ToString() + " AND ISO_CODE = '" + _row["ISO_CODE"].ToString() + "' AND CAGE_CURRENCY_TYPE = " + _row["CAGE_CURRENCY_TYPE"].ToString()).Length > 0)
        {
          _counts = (Decimal)CageSessionReport.CageDtCounts.Compute("SUM(DEPOSITS)", "ORIGIN = " + ((int)_row["ORIGIN"]).ToString() + " AND ISO_CODE = '" + _row["ISO_CODE"].ToString() + "' AND CAGE_CURRENCY_TYPE = " + _row["CAGE_CURRENCY_TYPE"].ToString());
        }

        // A group changes when either the display label or the exchange type differs from the
        // previous row.
        if (_iso_code != _iso_code_aux || _currency_iso_type.Type != _currency_exchange_type_aux)
        {
          _total_iso = _deposits - _withdraws;

          // The previous group's Total line is written only when a group has already been opened,
          // so the first row never closes an empty group.
          if (_iso_code_aux != String.Empty)
          {
            _total_counts = 0;

            // Group count totals come from rows whose ORIGIN is null. They are filtered by the
            // previous group's raw ISO code, not its display label, because chip labels are
            // descriptions.
            if (CageSessionReport.CageDtCounts.Select("ORIGIN IS NULL AND ISO_CODE = '" + _iso_type_aux + "' AND CAGE_CURRENCY_TYPE = " + (int)_currency_exchange_type_aux + " ").Length > 0)
            {
              _total_counts = (Decimal)CageSessionReport.CageDtCounts.Compute("SUM(DEPOSITS)", "ORIGIN IS NULL AND ISO_CODE = '" + _iso_type_aux + "' AND CAGE_CURRENCY_TYPE = " + (int)_currency_exchange_type_aux + " ");
            }


            if (_currency_exchange_type_aux != CurrencyExchangeType.CASINOCHIP)
            {
              _amount_formated = ((Currency)_all_isos_deposits).ToString(false);
              _amount_formated_counts = ((Currency)_total_counts).ToString(false);
            }
            else
            {
              _amount_formated = Convert.ToInt32(_all_isos_deposits).ToString();
              _amount_formated_counts = Convert.ToInt32(_total_counts).ToString();
            }

            _str_buf.AppendLine(String.Format("<tr><td><strong>{0}</strong></td><td style=\"text-align:right\"><strong>{1}</strong></td><td style=\"text-align:right\"><strong>{2}</strong></td></tr>",
              "&nbsp;&nbsp;&nbsp;Total",
              _amount_formated,
              _amount_formated_counts));

            _str_buf.AppendLine("<tr><td>&nbsp;</td><td>&nbsp;</td></tr>");

            // Resets the running net for the new group. The current row's net is added right
            // after.
            _all_isos_deposits = 0;
          }

          _all_isos_deposits += _total_iso;

          _str_buf.AppendLine(String.Format("<tr><td><strong>{0}</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>", _iso_code));
        

          if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
          {
            _amount_formated = ((Currency)_total_iso).ToString(false);
            _amount_formated_counts = ((Currency)_counts).ToString(false);
          }
          else
          {
            _amount_formated = Convert.ToInt32(_total_iso).ToString();
            _amount_formated_counts = Convert.ToInt32(_counts).ToString();
          }

          _str_buf.AppendLine(String.Format("<tr><td>{0}</td><td style=\"text-align:right\">{1}</td><td style=\"text-align:right\">{2}</td></tr>",
              _concept_description,
              _amount_formated,
              _amount_formated_counts));

          // The raw ISO code feeds later filters, while the display label and type detect the next
          // group change.
          _iso_type_aux = _currency_iso_type.IsoCode;
          _iso_code_aux = _iso_code;
          _currency_exchange_type_aux = _currency_iso_type.Type;
        }
        else
        {
          // Same group: the row's net is added to the running group total and an origin row is
          // printed under the current heading.
          _total_iso = _deposits - _withdraws;
          _all_isos_deposits += _total_iso;

          if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
          {
            _amount_formated = ((Currency)_total_iso).ToString(false);
            _amount_formated_counts = ((Currency)_counts).ToString(false);
          }
          else
          {
            _amount_formated = Convert.ToInt32(_total_iso).ToString();
            _amount_formated_counts = Convert.ToInt32(_counts).ToString();
          }

          _str_buf.AppendLine(String.Format("<tr><td>{0}</td><td style=\"text-align:right\">{1}</td><td style=\"text-align:right\">{2}</td></tr>",
            _concept_description,
            _amount_formated,
            _amount_formated_counts));
        }

      }

      // After the loop, the last group still needs its Total line. With no summary rows at all, a
      // Total line is still written with the running total at zero.
      _total_counts = 0;
      if (_iso_code_aux == Resource.String("STR_CAGE_CASINO_CHIPS"))
      {
        _iso_code_aux = "X01";
      }
      // Here the count is read from column index 3 of the first matching ORIGIN-null row, rather
      // than summed with Compute.
      if (CageSessionReport.CageDtCounts.Select("ORIGIN IS NULL AND ISO_CODE = '" + _iso_type_aux + "' AND CAGE_CURRENCY_TYPE = " + (int)_currency_exchange_type_aux + " ").Length > 0)
      {
        _total_counts = (Decimal)CageSessionReport.CageDtCounts.Select("ORIGIN IS NULL AND ISO_CODE = '" + _iso_type_aux + "' AND CAGE_CURRENCY_TYPE = " + (int)_currency_exchange_type_aux + " ")[0].ItemArray[3];
      }

      // The format follows the last group's type, so a casino chip group ends with whole counts.
      if (_currency_exchange_type_aux != CurrencyExchangeType.CASINOCHIP)
      {
        _amount_formated = ((Currency)_all_isos_deposits).ToString(false);
        _amount_formated_counts = ((Currency)_total_counts).ToString(false);
      }
      else
      {
        _amount_formated = Convert.ToInt32(_all_isos_deposits).ToString();
        _amount_formated_counts = Convert.ToInt32(_total_counts).ToString();
      }

      _str_buf.AppendLine(String.Format("<tr><td><strong>{0}</strong></td><td style=\"text-align:right\"><strong>{1}</strong></td><td style=\"text-align:right\"><strong>{2}</strong></td></tr>",
              "&nbsp;&nbsp;&nbsp;Total",
              _amount_formated,
              _amount_formated_counts));

      return _str_buf.ToString();
    }

    /// <summary>
    /// Prints the stock rows, grouped by ISO code and type, with a Total line between groups and
    /// after the last one. The same pass routes every value into the national, foreign-currency or
    /// chip summaries read later by CageSummaryHtml. For coins, cards, checks and Card2Go, the
    /// denomination column holds the origin code, and the quantity column holds the amount itself.
    /// </summary>
    private String CageStockHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {
      StringBuilder _str_buf;
      String _last_iso_code;
      String _order_iso_code;
      Decimal _currency_total;
      bool _different;
      Decimal _currency_value;
      Decimal _denomination_value;
      Decimal _value;
      String _experimental_denominations;
      CageCurrencyType _cage_currency_type;
      CageCurrencyType _last_cage_currency_type;
      String _chips_drawing;
      String _chips_name;
      String _denomination;
      String _type;
      String _national_iso_code;

      _currency_value = 0;
      _currency_total = 0;
      _different = false;
      _denomination_value = 0;
      _value = 0;
      _last_iso_code = String.Empty;
      _order_iso_code = String.Empty;
      _experimental_denominations = String.Empty;
      _cage_currency_type = CageCurrencyType.Bill;
      _last_cage_currency_type = CageCurrencyType.Bill;
      _type = String.Empty;
      _denomination = String.Empty;
      _chips_name = String.Empty;
      _chips_drawing = String.Empty;

      CurrencyIsoType _currency_iso_type;

      _str_buf = new StringBuilder();

      _national_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      // Rows must be ordered so that each currency group is contiguous. A new group starts
      // whenever the ISO code or chip type changes.
      foreach (DataRow _row in CageSessionReport.CageDtStock.Rows)
      {
        _denomination_value = (Decimal)_row["cgs_denomination"];
        _currency_value = (Decimal)_row["cgs_quantity"];
        _chips_name = String.Empty;
        _chips_drawing = String.Empty;
        _denomination = String.Empty;

        _currency_iso_type = new CurrencyIsoType();
        _currency_iso_type.IsoCode = _row["cgs_iso_code"].ToString();
        _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["cgs_cage_currency_type"]);

        // Compares the whole-number part of the denomination against the origin codes. Ticket rows
        // are skipped entirely and affect no totals or grouping.
        switch ((int)_denomination_value)
        {
          case (int)Cage.CageOrigin.Tickets:
            continue;

          case (int)Cage.CageOrigin.Coins:
            _type = Resource.String("STR_CAGE_COINS");
            _experimental_denominations = "&nbsp;";
            _value = Math.Round(_currency_value, 2);

            // National coins go into their own field. Other non-chip currencies go into the
            // currencies summary. X01 or chip rows go into the chips summary.
            if (_currency_iso_type.IsoCode == _national_iso_code)
            {
              m_coins_summary = _value;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _value);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination_value, _currency_value);
            }
            break;

          case (int)Cage.CageOrigin.Cards:
            _type = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_BANK_CARD");
            _experimental_denominations = "&nbsp;";
            _value = Math.Round(_currency_value, 2);

            if (_currency_iso_type.IsoCode == _national_iso_code)
            {
              m_bank_cards_summary = _value;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _value);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination_value, _currency_value);
            }
            break;

          case (int)Cage.CageOrigin.Checks:
            _type = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_CHECK_PAYMENT");
            _experimental_denominations = "&nbsp;";
            _value = Math.Round(_currency_value, 2);

            if (_currency_iso_type.IsoCode == _national_iso_code)
            {
              m_checks_summary = _value;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _value);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination_value, _currency_value);
            }
            break;

          case (int)Cage.CageOrigin.Cards2GO:
            _type = GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
            _experimental_denominations = "&nbsp;";
            _value = Math.Round(_currency_value, 2);

            if (_currency_iso_type.IsoCode == _national_iso_code)
            {
              m_card2go_summary = _value;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _value);
            }
            else
            {
              UpdateChipsSummary(_currency_iso_type, _denomination_value, _currency_value);
            }
            break;

          // A real denomination. The value is denomination times quantity, except casino chips,
          // which count units. Example: denomination 500 with quantity 3 gives 1500 and shows 500
          // with quantity 3.
          default:

            _type = Math.Round(_denomination_value, 2).ToString();
            _experimental_denominations = Math.Round(_currency_value, 0).ToString();
            _value = _denomination_value * _currency_value;

            if (_currency_iso_type.Type == CurrencyExchangeType.CASINOCHIP)
            {
              _value = _currency_value;
            }

            // _cage_currency_type is set only on this path. Rows handled by the cases above reuse
            // the type of the last row that reached here.
            _cage_currency_type = (CageCurrencyType)_row["cgs_cage_currency_type"];

            if (_cage_currency_type == CageCurrencyType.Bill)
            {
              _denomination = Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL");
            }
            else if (!FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
            {
              _denomination = Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN");
            }

            // Only national non-chip rows add into cash. Chips, including national ones, go to the
            // chips summary, and their Bill or Coin label is cleared.
            if (_currency_iso_type.IsoCode == _national_iso_code && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              m_cash_summary += _value;
            }
            else if (_currency_iso_type.IsoCode != "X01" && !FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
            {
              UpdateCurrenciesSummary(_currency_iso_type, _value);
            }
            else
            {
              _denomination = string.Empty;
              UpdateChipsSummary(_currency_iso_type, _denomination_value, _currency_value);
            }
            break;
        }

        // Chip rows also show the chip name and drawing text from the row.
        if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
        {
          _chips_name = _row["name"].ToString();
          _chips_drawing = _row["drawing"].ToString();
        }

        // A row stays in the current group when the ISO code matches and either the type matches
        // or the row is not a chip type. Bills and coins of one currency therefore share a group,
        // while each chip type starts its own.
        if ((_currency_iso_type.IsoCode == _last_iso_code && _last_cage_currency_type == (CageCurrencyType)_row["cgs_cage_currency_type"])
            || (_currency_iso_type.IsoCode == _last_iso_code && !FeatureChips.IsCageCurrencyTypeChips((CageCurrencyType)_row["cgs_cage_currency_type"])))
        {
          _different = false;
          _order_iso_code = "&nbsp;";
          _currency_total += _value;
        }
        else
        {
          // Starting a group prints the previous group's Total, except for the very first group.
          // The exception does not apply when the table has only one row.
          _different = (_last_iso_code != String.Empty || CageSessionReport.CageDtStock.Rows.Count == 1);
          _last_iso_code = _currency_iso_type.IsoCode;
          _last_cage_currency_type = (CageCurrencyType)_row["cgs_cage_currency_type"];
          _currency_iso_type.IsoCode = _row["cgs_iso_code"].ToString();
          _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["cgs_cage_currency_type"]);

          // The group heading uses the chip type description for chip types and the ISO code
          // otherwise.
          if (FeatureChips.IsCurrencyExchangeTypeChips(FeatureChips.ConvertToCurrencyExchangeType(_last_cage_currency_type)))
          {
            _order_iso_code = FeatureChips.GetChipTypeDescription(_currency_iso_type);
          }
          else
          {
            _order_iso_code = _currency_iso_type.IsoCode;
          }

          // _currency_value is reused to carry the finished group's total to the Total line below.
          // Example: MXN 1000 and 200 give 1200, then a USD row of 60 prints Total 1200 and starts
          // the new total at 60.
          _currency_value = _currency_total;
          _currency_total = _value;

        }

        if (_different)
        {
          _str_buf.AppendLine(String.Format("<tr style=\"text-align:right\"><td>{0}</td><td><strong>{1}</strong></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td><strong>{6}</strong></td></tr>",
              "&nbsp;",
              Resource.String("STR_VOUCHER_TOTAL_AMOUNT"),
              "&nbsp;",
              "&nbsp;",
              "&nbsp;",
              "&nbsp;",
              ((Currency)(_currency_value)).ToString(false)));

          _str_buf.AppendLine("<tr><td colspan=\"6\">&nbsp;</td></tr>");
        }

        // Change-type rows use a merged layout showing the name, drawing and quantity, without an
        // amount column.
        if (_cage_currency_type == CageCurrencyType.Change)
        {
          _str_buf.AppendLine(String.Format("<tr style=\"text-align:right\"><td style=\"text-align:left;\"><strong>{0}</strong></td><td colspan=3>{1}&nbsp;</td><td colspan=2 style=\"text-align:left\">&nbsp;{2}</td><td>{3}&nbsp;&nbsp;</td></tr>",
              _order_iso_code == "X01" ? Resource.String("STR_CURRENCY_TYPE_0_ISO_X01").ToUpper() : _order_iso_code,
              _chips_name,
              _chips_drawing,
              _experimental_denominations));
        }
        else
        {
          _str_buf.AppendLine(String.Format("<tr style=\"text-align:right\"><td style=\"text-align:left\"><strong>{0}</strong></td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td></tr>",
              _order_iso_code == "X01" ? Resource.String("STR_CURRENCY_TYPE_0_ISO_X01").ToUpper() : _order_iso_code,
              _type,
              _denomination,
              _chips_name,
              String.Empty,
              _experimental_denominations,
              ((Currency)_value).ToString(false)));
        }
      }

      // The final Total uses the last row's type: Change prints a whole number, anything else a
      // currency amount.
      if (_cage_currency_type == CageCurrencyType.Change)
      {
        _str_buf.AppendLine(String.Format("<tr style=\"text-align:right\"><td>{0}</td><td><strong>{1}</strong></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td><strong>{6}&nbsp;</strong></td></tr>",
            "&nbsp;",
            Resource.String("STR_VOUCHER_TOTAL_AMOUNT"),
            "&nbsp;",
            "&nbsp;",
            "&nbsp;",
            "&nbsp;",
            Convert.ToInt32(_currency_total).ToString()));
      }
      else
      {
        _str_buf.AppendLine(String.Format("<tr style=\"text-align:right\"><td>{0}</td><td><strong>{1}</strong></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td><strong>{6}</strong></td></tr>",
            "&nbsp;",
            Resource.String("STR_VOUCHER_TOTAL_AMOUNT"),
            "&nbsp;",
            "&nbsp;",
            "&nbsp;",
            "&nbsp;",
            ((Currency)(_currency_total)).ToString(false)));
      }
      _str_buf.AppendLine("<tr><td colspan=\"6\">&nbsp;</td></tr>");
     
      return _str_buf.ToString();
    }

    /// <summary>
    /// Lists custom liabilities, one row per entry. The liability name appears only on the first
    /// row of each consecutive run with the same concept id, so rows must be grouped by concept to
    /// get one label per concept.
    /// </summary>
    private String CageCustomLiabilitiesHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport)
    {
      // Include Liabilities to the report
      StringBuilder _str_buf;
      Int64 _last_liability_concept_id;
      Int64 _liability_concept_id;
      String _concept_description;
      String _amount_formatted;
      String _national_iso_code;
      CurrencyIsoType _currency_iso_type;
      bool _repeated_descriptions;

      _last_liability_concept_id = -1;
      _liability_concept_id = -1;
      _repeated_descriptions = false;

      _amount_formatted = String.Empty;
      _concept_description = String.Empty;
      _national_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      _str_buf = new StringBuilder();


      foreach (DataRow _row in CageSessionReport.CageDtCustomLiabilities.Rows)
      {
        _repeated_descriptions = false;
        _liability_concept_id = (Int64)_row["LIABILITY_CONCEPT_ID"];

        _currency_iso_type = new CurrencyIsoType();
        _currency_iso_type.IsoCode = _row["LIABILITY_ISO_CODE"].ToString();
        _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["LIABILITY_CAGE_CURRENCY_TYPE"]);

        // The second column shows the ISO code, or the chip type description for chip currencies.
        _concept_description = _currency_iso_type.IsoCode;

        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
        {
          _concept_description = FeatureChips.GetChipTypeDescription(_currency_iso_type);
        }

        if (_liability_concept_id == _last_liability_concept_id) { _repeated_descriptions = true; }
        else { _repeated_descriptions = false; }

        if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
        {
          _amount_formatted = ((Currency)(Decimal)_row["LIABILITY_VALUE"]).ToString(false);
        }
        else
        {
          _amount_formatted = Convert.ToInt32((Decimal)_row["LIABILITY_VALUE"]).ToString();
        }

        if (!(_repeated_descriptions))
        {
          String _concept_name = _row["LIABILITY_NAME"].ToString();
          // Concept id 5 takes its displayed name from Misc.GetCardPlayerConceptName instead of
          // the LIABILITY_NAME column.
          if (_liability_concept_id == 5)
          {
            _concept_name = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName();
          }

          _str_buf.AppendLine("<tr style=\"text-align:left\">");
          _str_buf.AppendLine(String.Format("<td style=\"width:27%\">{0}</td>", _concept_name));
          _str_buf.AppendLine(String.Format("<td>{0}</td>", _concept_description));
          _str_buf.AppendLine(String.Format("<td align=\"right\" style=\"width:29%\">{0}</td>", _amount_formatted));
          _str_buf.AppendLine("</tr>");
        }
        else
        {
          _str_buf.AppendLine("<tr style=\"text-align:left\">");
          _str_buf.AppendLine(String.Format("<td style=\"width:27%\">{0}</td>", "&nbsp;&nbsp;"));
          _str_buf.AppendLine(String.Format("<td>{0}</td>", _concept_description));
          _str_buf.AppendLine(String.Format("<td align=\"right\" style=\"width:29%\">{0}</td>", _amount_formatted));
          _str_buf.AppendLine("</tr>");
        }

        _last_liability_concept_id = _liability_concept_id;

      }

      return _str_buf.ToString();
    }

    /// <summary>
    /// Writes three blocks, deposits, withdrawals and net totals, from the totals gathered while
    /// the transactions rendered. In each block, only the first national-currency entry gets the
    /// block label and bold text. Other entries have a blank label cell.
    /// </summary>
    private String CageDepositsWithdrawsHtml()
    {
      StringBuilder _str_buf;
      String _national_iso_code;
      String _cage_in;
      String _cage_out;
      String _cage_totals;
      String _taq_cage;
      String _taq_cage_out;
      String _iso_code;

      Boolean _first_pass;
      String _amount_formated;

      _str_buf = new StringBuilder();
      _national_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      // DEPOSITS
      _str_buf.AppendLine("");
      _first_pass = true;

      // The dictionary is empty unless GetHtmlTransactionsFromDictionary has already run for
      // concept 0 entries.
      foreach (CurrencyIsoType _currency_value_key in m_total_deposits.Keys)
      {
        _taq_cage = string.Empty;
        _taq_cage_out = string.Empty;
        _cage_in = "&nbsp;";
        _iso_code = _currency_value_key.IsoCode;

        // X01 and chip types are labelled with the chip type description rather than the ISO code.
        if (_currency_value_key.IsoCode == "X01" || FeatureChips.IsCurrencyExchangeTypeChips(_currency_value_key.Type))
        {
          _iso_code = FeatureChips.GetChipTypeDescription(_currency_value_key);
        }

        // _first_pass limits the label and bold tags to one national-currency row per block.
        if (_currency_value_key.IsoCode == _national_iso_code & _first_pass)
        {
          _cage_in = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_IN");
          _taq_cage = "<strong>";
          _taq_cage_out = "</strong>";
          _first_pass = false;
        }

        // Casino chip totals print as whole counts. All other types print as currency.
        if (_currency_value_key.Type != CurrencyExchangeType.CASINOCHIP)
        {
          _amount_formated = ((Currency)m_total_deposits[_currency_value_key]).ToString(false);
        }
        else
        {
          _amount_formated = Convert.ToInt32(m_total_deposits[_currency_value_key]).ToString();
        }

        _str_buf.AppendLine(string.Format("<tr><td>{3}{0}{4}</td><td style=\"width:30%\">{3}{1}{4}</td><td align=\"right\" style=\"width:30%\">{3}{2}{4}</td></tr>",
          _cage_in,
          _iso_code,
          _amount_formated,
          _taq_cage,
          _taq_cage_out));
      }

      // WITHDRAWS
      _first_pass = true;

      foreach (CurrencyIsoType _currency_value_key in m_total_withdraws.Keys)
      {
        _taq_cage = string.Empty;
        _taq_cage_out = string.Empty;
        _cage_out = "&nbsp;";
        _iso_code = _currency_value_key.IsoCode;

        if (_currency_value_key.IsoCode == "X01" || FeatureChips.IsCurrencyExchangeTypeChips(_currency_value_key.Type))
        {
          _iso_code = FeatureChips.GetChipTypeDescription(_currency_value_key);
        }

        if (_currency_value_key.IsoCode == _national_iso_code & _first_pass)
        {
          _cage_out = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_OUT");
          _taq_cage = "<strong>";
          _taq_cage_out = "</strong>";
          _first_pass = false;
        }

        if (_currency_value_key.Type != CurrencyExchangeType.CASINOCHIP)
        {
          _amount_formated = ((Currency)m_total_withdraws[_currency_value_key]).ToString(false);
        }
        else
        {
          _amount_formated = Convert.ToInt32(m_total_withdraws[_currency_value_key]).ToString();
        }

        _str_buf.AppendLine(string.Format("<tr><td>{3}{0}{4}</td><td style=\"width:30%\">{3}{1}{4}</td><td align=\"right\" style=\"width:30%\">{3}{2}{4}</td></tr>",
          _cage_out,
          _iso_code,
          _amount_formated,
          _taq_cage,
          _taq_cage_out));
      }

      // TOTALS
      _str_buf.AppendLine("<tr><td colspan=\"3\" class=\"line_top_td\">&nbsp;</td></tr>");
      _first_pass = true;

      // The net block reads the running result dictionary, which equals deposits minus withdrawals
      // for each key.
      foreach (CurrencyIsoType _currency_value_key in m_total_result.Keys)
      {
        _taq_cage = string.Empty;
        _taq_cage_out = string.Empty;
        _cage_totals = "&nbsp;";
        _iso_code = _currency_value_key.IsoCode;

        if (_currency_value_key.IsoCode == "X01" || FeatureChips.IsCurrencyExchangeTypeChips(_currency_value_key.Type))
        {
          _iso_code = FeatureChips.GetChipTypeDescription(_currency_value_key);
        }

        if (_currency_value_key.Type != CurrencyExchangeType.CASINOCHIP)
        {
          _amount_formated = ((Currency)m_total_result[_currency_value_key]).ToString(false);
        }
        else
        {
          _amount_formated = Convert.ToInt32(m_total_result[_currency_value_key]).ToString();
        }

        if (_currency_value_key.IsoCode == _national_iso_code & _first_pass)
        {
          _cage_totals = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_INOUT");
          _taq_cage = "<strong>";
          _taq_cage_out = "</strong>";
          _first_pass = false;
        }

        _str_buf.AppendLine(string.Format("<tr><td>{3}{0}{4}</td><td style=\"width:30%\">{3}{1}{4}</td><td align=\"right\" style=\"width:30%\">{3}{2}{4}</td></tr>",
          _cage_totals,
          _iso_code,
          _amount_formated,
          _taq_cage,
          _taq_cage_out));
      }

      return _str_buf.ToString();
    }

    /// <summary>
    /// Lists other system concepts per currency. The description and bold tags appear when the
    /// displayed code equals the national ISO code and the concept id differs from the previous
    /// row.
    /// </summary>
    private String OtherConceptsHtml(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport)
    {
      StringBuilder _str_buf;
      CurrencyIsoType _currency_iso_type;
      String _iso_code;
      Int64 _concept_id;
      Int64 _last_concept_id;
      String _taq_open;
      String _taq_close;
      String _description;
      String _amount_formated;
      String _national_iso_code;

      _str_buf = new StringBuilder();
      _national_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      _iso_code = String.Empty;
      // Starting at 0 means a first row with concept id 0 never shows its description.
      _last_concept_id = 0;

      foreach (DataRow _row in CageSessionReport.CageDtSessionOtherSystemConcepts.Rows)
      {
        _currency_iso_type = new CurrencyIsoType();
        _taq_open = String.Empty;
        _taq_close = String.Empty;
        _description = "&nbsp;";

        _currency_iso_type.IsoCode = _row["CM_ISO_CODE"].ToString();
        _currency_iso_type.Type = FeatureChips.ConvertToCurrencyExchangeType((CageCurrencyType)_row["CAGE_CURRENCY_TYPE"]);
        _concept_id = (Int64)_row["CM_CONCEPT_ID"];

        _iso_code = _currency_iso_type.IsoCode;

        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_iso_type.Type))
        {
          _iso_code = FeatureChips.GetChipTypeDescription(_currency_iso_type);
        }

        // The description is shown only in the first row of each concept
        if (_iso_code == _national_iso_code && _concept_id != _last_concept_id)
        {
          _description = _row["CM_DESCRIPTION"].ToString();
          _taq_open = "<strong>";
          _taq_close = "</strong>";
        }

        if (_currency_iso_type.Type != CurrencyExchangeType.CASINOCHIP)
        {
          _amount_formated = ((Currency)(Decimal)_row["CM_VALUE"]).ToString(false);
        }
        else
        {
          _amount_formated = Convert.ToInt32((Decimal)_row["CM_VALUE"]).ToString();
        }

        _str_buf.AppendLine(String.Format("<tr><td>{3}{0}{4}</td><td>{3}{1}{4}</td><td align=\"right\">{3}{2}{4}</td></tr>",
          _description,
          _iso_code,
          _amount_formated,
          _taq_open,
          _taq_close));

        _last_concept_id = _concept_id;
      }

      return _str_buf.ToString();
    }

    /// <summary>
    /// Fills the stock summary strings from the fields CageStockHtml set, then returns rows for
    /// foreign currencies, each followed by the chip entries sharing its ISO code. Calling it
    /// before CageStockHtml would print zeros.
    /// </summary>
    private String CageSummaryHtml()
    {
      String _aux;
      StringBuilder _str_buf;
      Decimal _chips_total;
      String _chips_descriptions;
      String _chips_amounts;
      String _iso_code;
      String _national_iso_code;

      _str_buf = new StringBuilder();
      _national_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_STOCK_SUMMARY");
      AddString("STR_VOUCHER_STOCK_SUMMARY", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CASH");
      AddString("STR_VOUCHER_SUMMARY_CASH", _aux);
      AddString("VOUCHER_SUMMARY_CASH", ((Currency)m_cash_summary).ToString(true));

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CHECK");
      AddString("STR_VOUCHER_SUMMARY_CHECKS", _aux);
      AddString("VOUCHER_SUMMARY_CHECKS", ((Currency)m_checks_summary).ToString(true));

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CARD_BANK");
      AddString("STR_VOUCHER_SUMMARY_BANK_CARDS", _aux);
      AddString("VOUCHER_SUMMARY_BANK_CARDS", ((Currency)m_bank_cards_summary).ToString(true));

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL_CURRENCY");
      AddString("STR_VOUCHER_SUMMARY_COINS", _aux);
      AddString("VOUCHER_SUMMARY_COINS", ((Currency)m_coins_summary).ToString(true));

      _aux = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL") + " " + GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
      AddString("STR_VOUCHER_SUMMARY_CARD2GO", _aux);
      AddString("VOUCHER_SUMMARY_CARD2GO", ((Currency)m_card2go_summary).ToString(true));

      _chips_total = 0;
      _chips_descriptions = String.Empty;
      _chips_amounts = String.Empty;

      // Only national-currency chip entries and casino chip entries are listed here. Each adds one
      // line to the two multi-line strings.
      foreach (CurrencyIsoType _chips_key in m_chips_summary.Keys)
      {
        if (_chips_key.IsoCode == _national_iso_code || _chips_key.Type == CurrencyExchangeType.CASINOCHIP)
        {
          _chips_descriptions = _chips_descriptions + FeatureChips.GetChipTypeDescription(_chips_key) + "\n";

          if (_chips_key.Type == CurrencyExchangeType.CASINOCHIP)
          {
            // Casino chips are counts. The Int64 cast drops any fraction, and these counts are not
            // added to the money total.
            _chips_amounts = _chips_amounts + (Int64)m_chips_summary[_chips_key] + "  \n";
          }
          else
          {
            // Example: national chips worth 500 and casino chips with 40 units give a chip total
            // of 500.
            _chips_amounts = _chips_amounts + ((Currency)m_chips_summary[_chips_key]).ToString(false) + "\n";
            _chips_total += (Decimal)(Currency)m_chips_summary[_chips_key];
          }
        }
      }

      AddMultipleLineString("STR_VOUCHER_SUMMARY_CHIPS", _chips_descriptions);
      AddMultipleLineString("VOUCHER_SUMMARY_CHIPS", _chips_amounts);

      _aux = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_SUMMARY_TOTAL_VALUE", _aux);
      // The grand total adds cash, checks, chip money, coins, bank cards and Card2Go. Foreign
      // currencies and casino chip counts are not included.
      AddString("VOUCHER_SUMMARY_TOTAL_VALUE", ((Currency)(m_cash_summary + m_checks_summary + _chips_total + m_coins_summary + m_bank_cards_summary + m_card2go_summary)).ToString(true));

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_OTHER_CURRENCYS");
      AddString("STR_OTHER_CURRENCIES", _aux);

      foreach (CurrencyIsoType _currency_key in m_currencies_summary.Keys)
      {
        _iso_code = _currency_key.IsoCode;

        if (_currency_key.Type == CurrencyExchangeType.CASINOCHIP)
        {
          // Foreign entries of casino chip type are shown as whole counts. Others are shown as
          // currency without a symbol.
          _aux = Convert.ToInt32((Decimal)(Currency)m_currencies_summary[_currency_key]).ToString();
        }
        else
        {
          _aux = ((Currency)m_currencies_summary[_currency_key]).ToString(false);
        }

        if (FeatureChips.IsCurrencyExchangeTypeChips(_currency_key.Type))
        {
          _iso_code = FeatureChips.GetChipTypeDescription(_currency_key);
        }

        _str_buf.AppendLine(String.Format("<tr><td>&nbsp;&nbsp;{0}</td><td>&nbsp;</td><td align=\"right\">{1}</td></tr>", _iso_code, _aux));

        // The strings are reset for every chip key, so each chip entry with the same ISO code
        // becomes its own row under the currency.
        foreach (CurrencyIsoType _chips_key in m_chips_summary.Keys)
        {
          _chips_descriptions = String.Empty;
          _chips_amounts = String.Empty;

          if (_chips_key.IsoCode == _currency_key.IsoCode)
          {
            _chips_descriptions = _chips_descriptions + FeatureChips.GetChipTypeDescription(_chips_key) + "\n";
            _chips_amounts = _chips_amounts + ((Currency)m_chips_summary[_chips_key]).ToString(false) + "\n";

            _str_buf.AppendLine(String.Format("<tr><td>&nbsp;&nbsp;{0}</td><td>&nbsp;</td><td align=\"right\">{1}</td></tr>", _chips_descriptions, _chips_amounts));
          }
        }

        // Blank row separating each foreign currency's block from the next.
        _str_buf.AppendLine("<tr><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td></tr>");
      }

      return _str_buf.ToString();
    }

    /// <summary>
    /// Sets the background style and every fixed label the template uses. The stock heading depends
    /// on whether the report's stock is a stored one.
    /// </summary>
    private void LoadVoucherResources(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT CageSessionReport, ParametersCageSessionsReport ParametersOverview)
    {
      // ColorTranslator.ToHtml turns the BackColor into an HTML color string for the body rule.
      base.SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'" + ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");


      String _aux;

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_SUMMARY");
      AddString("STR_VOUCHER_CAGE_SUMMARY", _aux);

      // The national ISO code is shown as a label, read from the same general parameter the
      // section builders compare against.
      _aux = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
      AddString("STR_VOUCHER_CAGE_REPORT_NATIONAL_CURRENCY", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_RESULT");
      AddString("STR_VOUCHER_CAGE_RESULT", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_INOUT");
      AddString("STR_VOUCHER_CAGE_DEPOSITS_WITHDRAWALS", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_COUNT");
      AddString("STR_VOUCHER_CAGE_COUNTS", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_DEPOSITS");
      AddString("STR_VOUCHER_DEPOSITS", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_WITHDRAWS");
      AddString("STR_VOUCHER_WITHDRAWS", _aux);

      if (!CageSessionReport.StockIsStored)
      {
        _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_STOCK");
      }
      else
      {
        _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_STORED_CAGE_STOCK");
      }
      AddString("STR_VOUCHER_CAGE_STOCK", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CURRENCY");
      AddString("STR_VOUCHER_CURRENCY", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_DENOMINATION");
      AddString("STR_VOUCHER_DENOMINATION", _aux);

      _aux = Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE");
      AddString("STR_VOUCHER_TYPE", _aux);

      _aux = Resource.String("STR_VOUCHER_CASH_CHIPS_NAME");
      AddString("STR_VOUCHER_NAME", _aux);

      _aux = Resource.String("STR_UC_CARD_BTN_PRIZE_DRAW");
      AddString("STR_VOUCHER_DRAW", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_QUANTITY");
      AddString("STR_VOUCHER_QUANTITY", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL");
      AddString("STR_VOUCHER_STOCK_TOTAL", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_TOTAL");
      AddString("STR_VOUCHER_TOTAL", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CAGE_TRANSACTIONS");
      AddString("STR_VOUCHER_ORIGIN_DESTIN", _aux);

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CUSTOM");
      AddString("STR_VOUCHER_CUSTOM", _aux);

      // VALUE_DIFF is the report's deposits minus withdrawals. Example: 1500 deposited and 400
      // withdrawn gives 1100.
      AddCurrency("VALUE_DIFF", ((Decimal)CageSessionReport.CageDeposits - (Decimal)CageSessionReport.CageWithdraws));

      _aux = Resource.String("STR_VOUCHER_CAGESESSIONREPORT_LIABILITIES");
      AddString("STR_VOUCHER_LIABILITIES", _aux);
    } //LoadVoucherResources

    /// <summary>
    /// Adds one entry's money in and out to the three per-currency totals. A key seen for the first
    /// time starts from these values. Example: in 100 and out 30, then in 50 and out 0, gives
    /// deposits 150, withdrawals 30 and net 120.
    /// </summary>
    private void UpdateDepositsWithdrwas(CurrencyIsoType CurrencyIsoType, Decimal ValueIn, Decimal ValueOut)
    {
      if (m_total_deposits.ContainsKey(CurrencyIsoType))
      {
        m_total_deposits[CurrencyIsoType] = m_total_deposits[CurrencyIsoType] + ValueIn;
      }
      else
      {
        m_total_deposits.Add(CurrencyIsoType, ValueIn);
      }

      if (m_total_withdraws.ContainsKey(CurrencyIsoType))
      {
        m_total_withdraws[CurrencyIsoType] = m_total_withdraws[CurrencyIsoType] + ValueOut;
      }
      else
      {
        m_total_withdraws.Add(CurrencyIsoType, ValueOut);
      }

      if (m_total_result.ContainsKey(CurrencyIsoType))
      {
        m_total_result[CurrencyIsoType] = m_total_result[CurrencyIsoType] + ValueIn - ValueOut;
      }
      else
      {
        m_total_result.Add(CurrencyIsoType, ValueIn - ValueOut);
      }
    }

    /// <summary>
    /// Adds Value to the currency's running total, or inserts it on first sight.
    /// </summary>
    private void UpdateCurrenciesSummary(CurrencyIsoType CurrencyIsoType, Decimal Value)
    {
      if (m_currencies_summary.ContainsKey(CurrencyIsoType))
      {
        m_currencies_summary[CurrencyIsoType] = m_currencies_summary[CurrencyIsoType] + Value;
      }
      else
      {
        m_currencies_summary.Add(CurrencyIsoType, Value);
      }
    }

    /// <summary>
    /// Example: denomination 25 with quantity 4 adds 100, while a casino chip with quantity 4 adds
    /// 4, because its quantity stands for the value.
    /// </summary>
    private void UpdateChipsSummary(CurrencyIsoType CurrencyIsoType, Decimal Denomination, Decimal Quantity)
    {
      Decimal _value = 0;
      _value = Denomination * Quantity;

      if (CurrencyIsoType.Type == CurrencyExchangeType.CASINOCHIP)
      {
        _value = Quantity;
      }

      if (m_chips_summary.ContainsKey(CurrencyIsoType))
      {
        m_chips_summary[CurrencyIsoType] = m_chips_summary[CurrencyIsoType] + _value;
      }
      else
      {
        m_chips_summary.Add(CurrencyIsoType, _value);
      }
    }

    /// <summary>
    /// The body is empty, so a call leaves the voucher and its summary fields unchanged.
    /// </summary>
    public void CashDeskOverview(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                  ParametersCageSessionsReport ParametersOverview)
    {
    }
  } // VoucherCageSessionsReport
}
