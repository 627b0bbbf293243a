/*
 * Builds a one-day flash report of cash-desk, terminal, gaming-table and promotion figures as a
 * DataTable of labelled rows. GetFlashReport opens one DB_TRX. It loads cashier session statistics
 * through one of four Cashier reads, chosen by the gaming-day and gaming-hall-mode settings, then
 * runs its own queries and keeps their results in static fields. FlashReportValues is then built
 * from the statistics and copies those static fields, so the queries must finish first. The Add
 * methods append rows in a fixed order through AddRow into the static table that
 * CreateColumnsDataTable created at the start of the call, and that table is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace WELVOLIA.Common.CSReports
{
  using CASHIER_MOVEMENT = Bralavia.Enums.CASHIER_MOVEMENT;
  using CashierMovementsFilter = Bralavia.Constants.Legacy.CashierMovementsFilter;
  using RowColor = Bralavia.Constants.Legacy.CSReports.RowColor;
  using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;
  using DB_TRX = Bralavia.Database.DB_TRX;
  using Log = Bralavia.Logger.Log;

  public static class FlashReport
  {
    /// <summary>
    /// Output table written by AddRow and returned by GetFlashReport. It is recreated at the start
    /// of each call, so rows from an earlier call are not carried over.
    /// </summary>
    static DataTable m_dt_flash_report;
    /// <summary>
    /// Per-provider rows from GetProviderInfo, read by position in AddProviders through the
    /// SQL_COLUMN constants.
    /// </summary>
    static DataTable m_provider_info;
    /// <summary>
    /// Figures for the current call. AddProviders writes K into it, GetFlashReport writes H1, and
    /// the Add methods read the rest.
    /// </summary>
    static FlashReport.FlashReportValues m_flash_report;
    /// <summary>
    /// RE/NR totals from GetSystemPromotions. AssignValues subtracts them from promo_re and
    /// promo_nr.
    /// </summary>
    static DataTable m_system_promotion;
    /// <summary>
    /// Site play-session payments. AssignValues adds them into L1.
    /// </summary>
    static Decimal m_site_payment;
    /// <summary>
    /// Gaming-table chips remaining minus consumed for the day; becomes G3.
    /// </summary>
    static Decimal m_liabilities_gaming_table;
    /// <summary>
    /// Gaming-table chips remaining amount alone; becomes L6.
    /// </summary>
    static Decimal m_chipsrounding_gaming_table;
    static Decimal m_terminal_draw;
    /// <summary>
    /// Draw result for cash-desk and gaming-table draw terminals; becomes L3.
    /// </summary>
    static Decimal m_gaming_tables_draw;
    /// <summary>
    /// Chips consumed outside cash-in operations; becomes L4, which is subtracted in L.
    /// </summary>
    static Decimal m_cash_change;

    #region  Constants

    /// <summary>
    /// Column names of the output table. Code reading the returned table looks columns up by these
    /// names, so renaming one changes what callers see.
    /// </summary>
    public const String COLUMN_HEADER = "CABECERA";
    public const String COLUMN_COLOR = "COLOR";
    public const String COLUMN_ELEMENT = "ELEMENTOS";
    public const String COLUMN_DETAIL = "DETALLE";
    public const String COLUMN_TERMINALS_CONNECTED = "TERMINALS_CONNECTED";
    public const String COLUMN_TERMINALS_PLAYED = "TERMINALS_PLAYED";
    public const String COLUMN_CASH_IN = "CASH_IN";
    public const String COLUMN_CASH_OUT = "CASH_OUT";
    public const String COLUMN_HOLD = "HOLD";
    public const String COLUMN_IDENTIFIER = "ID";
    public const String COLUMN_AMOUNT = "AMOUNT";

    /// <summary>
    /// Ordinal positions in query results. PROVIDER through NETWIN follow the SELECT list of
    /// GetProviderInfo, so reordering that list breaks the casts in AddProviders. RE and NR refer
    /// to the two columns of the GetSystemPromotions result, a different result set, which is why
    /// their numbers overlap with the provider positions.
    /// </summary>
    public const Int32 SQL_COLUMN_PROVIDER = 0;
    public const Int32 SQL_COLUMN_RE = 0;
    public const Int32 SQL_COLUMN_NR = 1;
    public const Int32 SQL_COLUMN_TERMINALS_CONNECTED = 1;
    public const Int32 SQL_COLUMN_TERMINALS_PLAYED = 2;
    public const Int32 SQL_COLUMN_CASH_IN = 3;
    public const Int32 SQL_COLUMN_CASH_OUT = 4;
    public const Int32 SQL_COLUMN_HOLD = 5;
    public const Int32 SQL_COLUMN_NETWIN = 6;


    #endregion  Constants

    #region Public Methods

    /// <summary>
    /// Builds the flash report of the given day
    /// </summary>
    /// <param name="DateFrom">Start of the day, in ticks</param>
    /// <param name="filterVenue">Comma-separated venue ids, empty for all venues</param>
    /// <returns>The report rows</returns>
    static public DataTable GetFlashReport(Int64 DateFrom, String filterVenue = "")
    {
      DateTime _session_dt_from;
      DateTime _session_dt_to;
      Decimal _deposit_expected;
      Cashier.TYPE_CASHIER_SESSION_STATS _cassier_stats;

      // DateFrom is read as the ticks of the day's start, and every query covers the half-open
      // range from it to one day later. Example: the ticks of a midnight give that midnight up to,
      // but excluding, the next midnight. If the ticks carry a time of day, the window is the 24
      // hours from that time.
      _session_dt_from = new DateTime(DateFrom);
      _deposit_expected = 0;
      // Filled by ref by whichever Cashier read runs below, then handed to FlashReportValues.
      _cassier_stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      m_dt_flash_report = CreateColumnsDataTable();
      // One transaction carries every read below, including the Cashier and Cage calls, so all
      // figures come from the same connection. It is disposed when the block ends.
      using (DB_TRX _sql_trx = new DB_TRX())
      {
        // With gaming day enabled, sessions are selected by their CS_GAMING_DAY instead of by the
        // time window alone.
        if (WELVOLIA.CommonA.Misc.IsGamingDayEnabled())
        {
          String _cahier_session_ids;
          _cahier_session_ids = string.Empty;
          // This is SQL text, not a result: the Cashier read receives it as a selection of session
          // ids. The dates are written in as ISO-style literals, giving CS_GAMING_DAY from the
          // start up to, but excluding, one day later.
          _cahier_session_ids =
                  "SELECT   CS_SESSION_ID    " +
                  "  FROM   CASHIER_SESSIONS " +
                  " WHERE   CS_GAMING_DAY >= '" + _session_dt_from.ToString("yyyy-MM-dd'T'HH:mm:ss") + "' " +
                  "   AND   CS_GAMING_DAY <  '" + _session_dt_from.AddDays(1).ToString("yyyy-MM-dd'T'HH:mm:ss") + "' ";

          // Only gaming hall mode forwards filterVenue to the cashier statistics read. In the
          // other branch the statistics read gets no venue argument, while the queries further
          // down still receive the filter.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
          {
            Cashier.ReadCashierSessionData(_sql_trx.SqlTransaction, CashierMovementsFilter.TodayByLogicalDay, _cahier_session_ids, _session_dt_from, _session_dt_from.AddDays(1), ref _cassier_stats, filterVenue);
          }
          else
          {
            Cashier.ReadCashierSessionData(_sql_trx.SqlTransaction, CashierMovementsFilter.TodayByLogicalDay, _cahier_session_ids, _session_dt_from, _session_dt_from.AddDays(1), ref _cassier_stats);
          }
            
        }
        else
        {
          // Without gaming day the reads select by the date range. Here too, only gaming hall mode
          // passes the venue filter.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
          {
          Cashier.ReadCashierSessionDataWithFilterVenues(_sql_trx.SqlTransaction, _session_dt_from, _session_dt_from.AddDays(1), ref _cassier_stats, filterVenue);
        }
        else
        {
            Cashier.ReadCashierSessionData(_sql_trx.SqlTransaction, _session_dt_from, _session_dt_from.AddDays(1), ref _cassier_stats);
        }
        }

        // These loads must run before FlashReportValues is constructed below, because AssignValues
        // copies the static fields they set. On a database error each helper logs and falls back
        // to an empty table or 0, so the report is still built, with zeros in place of the failed
        // figures.
        m_provider_info = GetProviderInfo(_session_dt_from, _sql_trx.SqlTransaction, filterVenue);
        m_system_promotion = GetSystemPromotions(_session_dt_from, _sql_trx.SqlTransaction, filterVenue);
        m_liabilities_gaming_table = GetLiabilitiesGamingTables(_session_dt_from, _sql_trx.SqlTransaction, filterVenue);
        m_chipsrounding_gaming_table = GetChipsRoundingGamingTables(_session_dt_from, _sql_trx.SqlTransaction, filterVenue);
        m_site_payment = GetSitePayments(_session_dt_from, _sql_trx.SqlTransaction, filterVenue);
        // false takes the terminal-draw join and feeds L2; the next call, with true, feeds L3.
        m_terminal_draw = GetDrawByTerminalType(_session_dt_from, false, _sql_trx.SqlTransaction, filterVenue);
        m_gaming_tables_draw = GetDrawByTerminalType(_session_dt_from, true, _sql_trx.SqlTransaction, filterVenue);
        m_cash_change = GetCashChange(_session_dt_from, _sql_trx.SqlTransaction, filterVenue);
        // Produces the value for H1. FlashReportValues does not set H1, so it is copied in after
        // construction.
        Cage.GetTotalDepositExpected(out _deposit_expected, _session_dt_from, _sql_trx.SqlTransaction, filterVenue);
      }

      // The constructor derives every input field except K and H1 from the statistics and the
      // static query results.
      m_flash_report = new FlashReportValues(_cassier_stats);
      // Must follow construction because AssignValues does not touch H1. H, read in AddTotalCash,
      // includes it.
      m_flash_report.H1 = _deposit_expected;


      AddSales();
      AddPayments();
      AddTotalCash();
      AddHandpaysAndPassive();
      AddProviders();
      AddPromotions();
      AddFinalBalance();

      return m_dt_flash_report;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Appends the sales section: input rows A1 to A5, the A0 total, the non-cash A6 row and the
    /// grey net-sales row A. Each row gets a fresh InputValues, so no field from the previous row
    /// leaks into the next.
    /// </summary>
    private static void AddSales()
    {
      FlashReport.InputValues _input_value;

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_TAX_NAME");
      // && binds tighter than ||. The configured tax name is therefore used when the cashier
      // cash-in tax is enabled, or when TaxName is non-empty and A1 is not negative; otherwise the
      // resource label stays.
      if (Tax.SpecialTaxes.BillIn.IsCashierCashInTaxEnabled() || !string.IsNullOrEmpty(m_flash_report.TaxName) && m_flash_report.A1 >= 0)
      {
        _input_value.Detail = m_flash_report.TaxName;
      }

      // Identifier letters match the letters used in the Detail formulas of the total rows, and
      // they are written to the ID column, where a figure can be found by its letter.
      _input_value.Identifier = "A1";
      _input_value.Amount = m_flash_report.A1;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = m_flash_report.CompanyAName;
      _input_value.Identifier = "A2";
      _input_value.Amount = m_flash_report.A2;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_COMPANY_B_CONCEPT_CONFIG");
      // The Company B row shows the configured split name only when Split.B is enabled; otherwise
      // it shows a generic resource label. B5 in AddPayments follows the same rule.
      if (GeneralParam.GetBoolean("Cashier", "Split.B.Enabled"))
      {
        _input_value.Detail = m_flash_report.CompanyBName;
      }
      _input_value.Identifier = "A3";
      _input_value.Amount = m_flash_report.A3;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName();
      _input_value.Identifier = "A4";
      _input_value.Amount = m_flash_report.A4;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_UC_BANK_OTHER");
      _input_value.Identifier = "A5";
      _input_value.Amount = m_flash_report.A5;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Element = Resource.String("STR_FLASH_REPORT_TOTAL_INPUTS");
      // The Detail text is only a label, and the value comes from the A0 property. A change to
      // either must be mirrored in the other.
      _input_value.Detail = "A0 = A1 + A2 + A3 + A4 + A5";
      _input_value.Identifier = "A0";
      _input_value.Amount = m_flash_report.A0;
      AddRow(_input_value);

      // A6 (bank card, transfer and check amounts) is not part of A0; among the derived totals it
      // enters only H.
      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_CARD_CHECK_CARD");
      _input_value.Identifier = "A6";
      _input_value.Amount = m_flash_report.A6;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      // Grey marks the closing subtotal row of a section.
      _input_value.Row_Color = RowColor.GREY;
      _input_value.Element = Resource.String("STR_FLASH_REPORT_TOTAL_NET_SALES");
      // Equals A2 + A3, because A1, A4 and A5 cancel out of A0. Example: A1=10, A2=100, A3=50,
      // A4=5, A5=2 gives A0=167 and A=150.
      _input_value.Detail = "A = A0 - (A1 + A4 + A5)";
      _input_value.Identifier = "A";
      _input_value.Amount = m_flash_report.A;
      AddRow(_input_value);
    }

    /// <summary>
    /// Appends the payments section: B1 to B8, the gross total B0 and the grey net total B.
    /// </summary>
    private static void AddPayments()
    {
      FlashReport.InputValues _input_value;

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = m_flash_report.CompanyAName;
      _input_value.Identifier = "B1";
      _input_value.Amount = m_flash_report.B1;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_UC_BANK_PRIZES");
      _input_value.Identifier = "B2";
      _input_value.Amount = m_flash_report.B2;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_TAX_RETURNING_ON_PRIZE_COUPON");
      _input_value.Identifier = "B3";
      _input_value.Amount = m_flash_report.B3;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_DECIMAL_ROUNDING");
      _input_value.Identifier = "B4";
      _input_value.Amount = m_flash_report.B4;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_COMPANY_B_CONCEPT_CONFIG");
      if (GeneralParam.GetBoolean("Cashier", "Split.B.Enabled"))
      {
        _input_value.Detail = m_flash_report.CompanyBName;
      }
      _input_value.Identifier = "B5";
      _input_value.Amount = m_flash_report.B5;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      // The three tax rows take their labels from the prize tax names held in the cashier
      // statistics.
      _input_value.Detail = m_flash_report.Tax1Name;
      _input_value.Identifier = "B6";
      _input_value.Amount = m_flash_report.B6;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = m_flash_report.Tax2Name;
      _input_value.Identifier = "B7";
      _input_value.Amount = m_flash_report.B7;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = m_flash_report.Tax3Name;
      _input_value.Identifier = "B8";
      _input_value.Amount = m_flash_report.B8;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Element = Resource.String("STR_FLASH_REPORT_TOTAL_OUTPUTS");
      // B0 adds B1 to B5 and leaves out the three taxes B6 to B8.
      _input_value.Detail = "B0 = B1 + B2 + B3 + B4 + B5";
      _input_value.Identifier = "B0";
      _input_value.Amount = m_flash_report.B0;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Row_Color = RowColor.GREY;
      _input_value.Element = Resource.String("STR_FLASH_REPORT_TOTAL_NET_PAYMENTS");
      _input_value.Detail = "B = B0 - (B6 + B7 + B8)";
      _input_value.Identifier = "B";
      _input_value.Amount = m_flash_report.B;
      AddRow(_input_value);
    }

    /// <summary>
    /// Appends handpays C, the expired amounts D and the liabilities block G1 to G3 with its change
    /// G.
    /// </summary>
    private static void AddHandpaysAndPassive()
    {
      FlashReport.InputValues _input_value;

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_UC_BANK_HANDPAYS");
      _input_value.Identifier = "C";
      _input_value.Amount = m_flash_report.C;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_021");
      _input_value.Identifier = "D";
      _input_value.Amount = m_flash_report.D;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_LIABILITIES_INITIAL");
      _input_value.Identifier = "G1";
      _input_value.Amount = m_flash_report.G1;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_LIABILITIES_FINAL");
      _input_value.Identifier = "G2";
      _input_value.Amount = m_flash_report.G2;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      // G3 is the gaming-table chips remaining minus consumed for the day, taken from
      // GetLiabilitiesGamingTables.
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_LIABILITIES_GAMING_TABLES");
      _input_value.Identifier = "G3";
      _input_value.Amount = m_flash_report.G3;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Row_Color = RowColor.GREY;
      _input_value.Element = Resource.String("STR_FLASH_REPORT_LIABILITIES_CHANGE");
      // Example: G1=1000, G2=1200, G3=50 gives G=250. O adds G, so a rise in liabilities raises O.
      _input_value.Detail = "G = G2 - G1 + G3";
      _input_value.Identifier = "G";
      _input_value.Amount = m_flash_report.G;
      AddRow(_input_value);
    }

    private static void AddTotalCash()
    {
      FlashReport.InputValues _input_value;

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_CASH_DESK_DEPOSIT_EXPECTED");
      // H1 comes from Cage.GetTotalDepositExpected and is set in GetFlashReport after the values
      // object is built.
      _input_value.Identifier = "H1";
      _input_value.Amount = m_flash_report.H1;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_CASH_DESK_WITHDRAWAL_EXPECTED");
      _input_value.Identifier = "H2";
      _input_value.Amount = m_flash_report.H2;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_UC_BANK_CHECK_PAYMENTS");
      _input_value.Identifier = "H3";
      _input_value.Amount = m_flash_report.H3;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Element = Resource.String("STR_FLASH_REPORT_CASH_MOVEMENT");
      // Example: A0=167, A6=20, B=270, H1=500, H2=100, H3=0 gives 167 - 20 - 270 + 400 = 277.
      _input_value.Detail = "H = A0 - A6 - B + (H1 - H2 + H3)";
      _input_value.Identifier = "H";
      _input_value.Amount = m_flash_report.H;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Element = Resource.String("STR_FLASH_REPORT_CASH_PROFIT");
      // Uses the net payments B. Example: A=150, B=270, D=5 gives I=-125.
      _input_value.Detail = "I = A - B - D";
      _input_value.Identifier = "I";
      _input_value.Amount = m_flash_report.I;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Row_Color = RowColor.GREY;
      _input_value.Element = Resource.String("STR_FLASH_REPORT_CASH_NET_PROFIT");
      // Uses the gross payments B0, unlike I. J is the figure that P in AddFinalBalance compares
      // against O.
      _input_value.Detail = "J = A - B0";
      _input_value.Identifier = "J";
      _input_value.Amount = m_flash_report.J;
      AddRow(_input_value);
    }

    /// <summary>
    /// Appends the provider block: a header row, one row per provider, the grey K total, then the L
    /// rows. It is also where K is computed.
    /// </summary>
    private static void AddProviders()
    {
      Int32 _multiplicator;
      // Turns the hold ratio into a percentage, matching the * 100 in the provider query.
      _multiplicator = 100;

      FlashReport.InputValues _input_values;
      List<string> _header;

      Int32 _connected_cell;
      Int32 _played_cell;
      Decimal _cash_in_cell;
      Decimal _cash_out_cell;

      _connected_cell = 0;
      _played_cell = 0;
      _cash_in_cell = 0;
      _cash_out_cell = 0;

      // FlashReportValues does not set K. It is rebuilt here as the sum of the per-provider net
      // win, so this reset must come before the loop.
      m_flash_report.K = 0;

      _input_values = new FlashReport.InputValues();

      // The header row carries nine labels for the provider block in its Header cell. It goes
      // through AddRow like any other row, so it also gets an Amount of 0.
      _header = new List<string>();
      _header.Add(" ");
      _header.Add(TerminalReport.GetReportColumnName(ReportColumn.Provider));
      _header.Add(Resource.String("STR_FLASH_REPORT_CONNECTED"));
      _header.Add(Resource.String("STR_FLASH_REPORT_PLAYED"));
      _header.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_04"));
      _header.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_05"));
      _header.Add(Resource.String("STR_FLASH_REPORT_HOLD"));
      _header.Add(" ");
      _header.Add(Resource.String("STR_MAILING_NETWIN_LABEL"));
      _input_values.Header = _header;

      AddRow(_input_values);

      // If GetProviderInfo failed, the table has no rows, this loop adds nothing and K stays 0.
      // Each cast needs the SQL value to be exactly of that type (int for the counts, decimal for
      // the amounts), and a DBNull value throws here.
      foreach (DataRow _provider in m_provider_info.Rows)
      {
        _input_values = new FlashReport.InputValues();

        // Positions follow the provider query's SELECT list. The eighth column, ORDEN, is not
        // read.
        _input_values.Detail = (String)_provider[SQL_COLUMN_PROVIDER];
        _input_values.TerminalsConnected = ((Int32)_provider[SQL_COLUMN_TERMINALS_CONNECTED]);
        _input_values.TerminalsPlayed = ((Int32)_provider[SQL_COLUMN_TERMINALS_PLAYED]);
        _input_values.Cash_In = ((Decimal)_provider[SQL_COLUMN_CASH_IN]);
        _input_values.Cash_Out = ((Decimal)_provider[SQL_COLUMN_CASH_OUT]);
        _input_values.Hold = ((Decimal)_provider[SQL_COLUMN_HOLD]);
        _input_values.Amount = ((Decimal)_provider[SQL_COLUMN_NETWIN]);
        AddRow(_input_values);

        // Running totals for the K row. Calling .Value cannot fail here, because the four nullable
        // fields were assigned just above.
        _connected_cell = _connected_cell + (_input_values.TerminalsConnected.Value);
        _played_cell = _played_cell + (_input_values.TerminalsPlayed.Value);
        _cash_in_cell += _input_values.Cash_In.Value;
        _cash_out_cell += _input_values.Cash_Out.Value;
        m_flash_report.K += _input_values.Amount;
      }

      _input_values = new FlashReport.InputValues();

      _input_values.Row_Color = RowColor.GREY;
      // The Element text comes from a format resource with the provider column name inserted.
      _input_values.Element = String.Format(Resource.String("STR_FLASH_REPORT_PROVIDERS_TOTAL"), TerminalReport.GetReportColumnName(ReportColumn.Provider));
      _input_values.Identifier = "K";
      _input_values.TerminalsConnected = _connected_cell;
      _input_values.TerminalsPlayed = _played_cell;
      _input_values.Cash_In = _cash_in_cell;
      _input_values.Cash_Out = _cash_out_cell;
      // Hold is recomputed from the summed cash rather than averaged from the per-provider holds.
      // Example: cash in 1000 and cash out 900 give 10. With cash in 0 and cash out 5 the fallback
      // gives -500, the same value the query's divide-by-1 guard yields for a single provider.
      _input_values.Hold = (_input_values.Cash_In != 0) ? (((_input_values.Cash_In - _input_values.Cash_Out) / _input_values.Cash_In) * _multiplicator) : ((_input_values.Cash_Out * -1) * _multiplicator);
      _input_values.Amount = m_flash_report.K;
      AddRow(_input_values);

      _input_values = new FlashReport.InputValues();
      _input_values.Detail = Resource.String("STR_FRM_HANDPAYS_026");
      _input_values.Identifier = "L1";
      _input_values.Amount = m_flash_report.L1;
      AddRow(_input_values);

      _input_values = new FlashReport.InputValues();
      _input_values.Detail = Resource.String("STR_VOUCHER_CARD_TERMINAL_DRAW_TITLE");
      _input_values.Identifier = "L2";
      _input_values.Amount = m_flash_report.L2;
      AddRow(_input_values);

      _input_values = new FlashReport.InputValues();
      _input_values.Detail = Resource.String("STR_VOUCHER_CAHIER_DRAW_TITLE");
      _input_values.Identifier = "L3";
      _input_values.Amount = m_flash_report.L3;
      AddRow(_input_values);

      _input_values = new FlashReport.InputValues();
      _input_values.Detail = Resource.String("STR_FLASH_REPORT_CASH_RECONVERSION");
      _input_values.Identifier = "L4";
      _input_values.Amount = m_flash_report.L4;
      AddRow(_input_values);

      _input_values = new FlashReport.InputValues();
      _input_values.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_DECIMAL_ROUNDING");
      _input_values.Identifier = "L5";
      _input_values.Amount = m_flash_report.L5;
      AddRow(_input_values);

      _input_values = new FlashReport.InputValues();
      _input_values.Detail = Resource.String("STR_FLASH_REPORT_CHIPS_ROUNDING");
      _input_values.Identifier = "L6";
      _input_values.Amount = m_flash_report.L6;
      AddRow(_input_values);

      _input_values = new FlashReport.InputValues();
      _input_values.Row_Color = RowColor.GREY;
      _input_values.Element = Resource.String("STR_SITE_PAYMENTS");
      // Example: L1=40, L2=60, L3=10, L4=15, L5=1, L6=2 gives L=98. The value shown is the L field
      // computed in AssignValues, not this text.
      _input_values.Detail = "L = L1 + L2 + L3 - L4 + L5 + L6";
      _input_values.Identifier = "L";
      _input_values.Amount = m_flash_report.L;
      AddRow(_input_values);
    }

    /// <summary>
    /// Appends the promotions section: the non-redeemable M1 to M3 with total M, the redeemable N,
    /// and the grey total Q.
    /// </summary>
    private static void AddPromotions()
    {
      FlashReport.InputValues _input_value;

      _input_value = new FlashReport.InputValues();
      // M1 is promo_nr minus the cash-desk-draw NR total from GetSystemPromotions.
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_PROMO_NON_REDEEMABLE_TOTAL");
      _input_value.Identifier = "M1";
      _input_value.Amount = m_flash_report.M1;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_PROMO_EXPIRED_NON_REDEEMABLE");
      _input_value.Identifier = "M2";
      _input_value.Amount = m_flash_report.M2;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Detail = Resource.String("STR_FLASH_REPORT_PROMO_CANCELLED_NON_REDEEMABLE");
      _input_value.Identifier = "M3";
      _input_value.Amount = m_flash_report.M3;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Element = Resource.String("STR_UC_CARD_BALANCE_PROMOTION_NON_REDEEMABLE");
      // Example: M1=380, M2=30, M3=10 gives M=340.
      _input_value.Detail = "M = M1 - (M2 + M3)";
      _input_value.Identifier = "M";
      _input_value.Amount = m_flash_report.M;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Element = Resource.String("STR_UC_CARD_BALANCE_PROMOTION_REDEEMABLE");
      // N has no Detail formula. It is promo_re less cancelled redeemable promotions and less the
      // cash-desk-draw RE total.
      _input_value.Identifier = "N";
      _input_value.Amount = m_flash_report.N;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Row_Color = RowColor.GREY;
      _input_value.Element = Resource.String("STR_FLASH_REPORT_TOTAL_PROMO");
      // Example: M=340, N=60 gives Q=400. O subtracts Q.
      _input_value.Detail = "Q = M + N";
      _input_value.Identifier = "Q";
      _input_value.Amount = m_flash_report.Q;
      AddRow(_input_value);
    }

    /// <summary>
    /// Appends the closing comparison rows. Both depend on K, so this must run after AddProviders.
    /// </summary>
    private static void AddFinalBalance()
    {
      FlashReport.InputValues _input_value;

      _input_value = new FlashReport.InputValues();
      _input_value.Element = Resource.String("STR_FLASH_REPORT_NET_PROFIT");
      // Example: K=500, G=250, D=20, L=98, Q=400, B4=1 gives O = 770 - 499 = 271.
      _input_value.Detail = "O = K + G + D -(L + Q + B4)";
      _input_value.Identifier = "O";
      _input_value.Amount = m_flash_report.O;
      AddRow(_input_value);

      _input_value = new FlashReport.InputValues();
      _input_value.Row_Color = RowColor.YELLOW;
      _input_value.Element = Resource.String("STR_FLASH_REPORT_DIFFERENCE");
      // Compares the cash net profit J with the derived O. With J=-120 and O=271, P=-391. Yellow
      // sets this row apart from the grey subtotals.
      _input_value.Detail = "P = J - O";
      _input_value.Identifier = "P";
      _input_value.Amount = m_flash_report.P;
      AddRow(_input_value);
    }

    private static DataTable CreateColumnsDataTable()
    {
      // Column order and types define what AddRow can write. The Header column stores the
      // List<string> object itself, and Type.GetType resolves the core type names.
      return new DataTable
      {
        Columns =
        {
          { COLUMN_HEADER, typeof(List<string>) },
          { COLUMN_COLOR, Type.GetType("System.Int32") },
          { COLUMN_ELEMENT, Type.GetType("System.String") },
          { COLUMN_DETAIL, Type.GetType("System.String") },
          { COLUMN_TERMINALS_CONNECTED, Type.GetType("System.Int32") },
          { COLUMN_TERMINALS_PLAYED, Type.GetType("System.Int32") },
          { COLUMN_CASH_IN, Type.GetType("System.Decimal") },
          { COLUMN_CASH_OUT, Type.GetType("System.Decimal") },
          { COLUMN_HOLD, Type.GetType("System.Decimal") },
          { COLUMN_IDENTIFIER, Type.GetType("System.String") },
          { COLUMN_AMOUNT, Type.GetType("System.Decimal") }
        }
      };
    }

    private static void AddRow(FlashReport.InputValues InputValues)
    {
      DataRow _row;
      // NewRow takes the table's schema. The row is not part of the table until Rows.Add at the
      // end of this method.
      _row = m_dt_flash_report.NewRow();

      _row[COLUMN_HEADER] = InputValues.Header;
      _row[COLUMN_COLOR] = InputValues.Row_Color;
      _row[COLUMN_ELEMENT] = InputValues.Element;
      _row[COLUMN_DETAIL] = InputValues.Detail;
      // The provider-only columns are written only when set, so rows outside the provider block
      // keep DBNull there instead of 0.
      if (InputValues.TerminalsConnected != null)
      {
        _row[COLUMN_TERMINALS_CONNECTED] = InputValues.TerminalsConnected;
      }
      if (InputValues.TerminalsPlayed != null)
      {
        _row[COLUMN_TERMINALS_PLAYED] = InputValues.TerminalsPlayed;
      }
      if (InputValues.Cash_In != null)
      {
        _row[COLUMN_CASH_IN] = InputValues.Cash_In;
      }
      if (InputValues.Cash_Out != null)
      {
        _row[COLUMN_CASH_OUT] = InputValues.Cash_Out;
      }
      if (InputValues.Hold != null)
      {
        _row[COLUMN_HOLD] = InputValues.Hold;
      }
      _row[COLUMN_IDENTIFIER] = InputValues.Identifier;
      // Amount is a non-nullable Decimal, so every row gets a value, including the header row; the
      // value is 0 when the row never set it.
      _row[COLUMN_AMOUNT] = InputValues.Amount;

      m_dt_flash_report.Rows.Add(_row);
    }

    private static String SafeVenueList(String VenueIds)
    {
      List<String> _ids;
      Int64 _id;

      _ids = new List<String>();
      // Splits on commas, trims each piece and keeps only the pieces that parse as Int64 in the
      // invariant culture, re-formatted invariantly. Only signed integers therefore reach the SQL
      // text. Example: " 3, 7,x" becomes "3,7".
      foreach (String _item in VenueIds.Split(','))
      {
        if (Int64.TryParse(_item.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out _id))
        {
          _ids.Add(_id.ToString(CultureInfo.InvariantCulture));
        }
      }

      // With no valid id the result is NULL, and IN (NULL) matches no rows, so a non-empty filter
      // without a valid id gives empty results rather than all venues. Callers call this only for
      // a non-empty filter; a null argument would throw on Split.
      return _ids.Count > 0 ? String.Join(",", _ids) : "NULL";
    }

    private static DataTable GetProviderInfo(DateTime DateFrom, SqlTransaction SQLTransaction, String filterVenues = "")
    {
      StringBuilder _sb;
      DataTable _dt_provider;

      _dt_provider = new DataTable();

      _sb = new StringBuilder();

      // The outer query groups the per-terminal rows by provider. It returns the count of
      // connected terminals, the number that played, cash in, cash out, the hold percentage
      // (dividing by 1 when cash in is 0) and the net win.
      _sb.AppendLine("SELECT TE_PROVIDER_ID ");
      _sb.AppendLine("     , COUNT(X.TC_TERMINAL_ID)");
      _sb.AppendLine("     , SUM(PLAYED)");
      _sb.AppendLine("     , SUM(TTL_IN)");
      _sb.AppendLine("     , SUM(TTL_OUT)");
      _sb.AppendLine("     , (((SUM(TTL_IN) - SUM(TTL_OUT)) / CASE WHEN SUM(TTL_IN) <> 0 THEN SUM(TTL_IN) ELSE 1 END) * 100)");
      _sb.AppendLine("     , SUM(TTL_IN) - SUM(TTL_OUT)");
      _sb.AppendLine("     , ORDEN ");
      // Inner rows: one per connected terminal of the listed types on TC_DATE, with the day's play
      // sessions left-joined. Terminals without play still count, with PLAYED 0 and zero totals.
      // Draw-type sessions are excluded in the join condition rather than the WHERE, so excluding
      // them does not drop the terminal.
      _sb.AppendLine("FROM (SELECT   TC_TERMINAL_ID ");
      _sb.AppendLine("             , TE_PROVIDER_ID ");
      _sb.AppendLine("             , ISNULL(SUM(PS_TOTAL_CASH_IN), 0)   AS TTL_IN ");
      _sb.AppendLine("             , ISNULL(SUM(PS_TOTAL_CASH_OUT), 0)  AS TTL_OUT");
      _sb.AppendLine("             , MAX(CASE WHEN PS_PLAY_SESSION_ID IS NOT NULL  THEN 1 ELSE 0 END) AS PLAYED ");
      _sb.AppendLine("             , 0 AS ORDEN ");
      _sb.AppendLine("      FROM   TERMINALS_CONNECTED ");
      _sb.AppendLine("        INNER JOIN TERMINALS AS TT ON TC_MASTER_ID = TT.TE_MASTER_ID AND TE_TERMINAL_TYPE IN (@pWin, @pT3gs, @pSasHost, @pCashDeskDraw, @pBonoPlus, @pPariPlay , @pCashDeskDrawTable, @pTerminalDraw)");
      _sb.AppendLine("        LEFT JOIN PLAY_SESSIONS ON   TE_TERMINAL_ID = PS_TERMINAL_ID ");
      _sb.AppendLine("                               AND   PS_FINISHED >= @pDateFrom");
      _sb.AppendLine("                               AND   PS_FINISHED  < @pDateTo");
      _sb.AppendLine("                               AND   PS_TYPE  NOT IN (@pTypeDraw, @pTypeTerminalDraw)");
      _sb.AppendLine("       WHERE  TC_DATE = @pDate");
      _sb.AppendLine("         AND  TC_CONNECTED = 1");
      // Terminals are filtered by venue through their bank, area and venue.
      if (!string.IsNullOrEmpty(filterVenues))
      {
        _sb.AppendLine("        AND TE_TERMINAL_ID IN ( SELECT DISTINCT(TE_TERMINAL_ID)              ");
        _sb.AppendLine("                FROM   TERMINALS                             ");
        _sb.AppendLine("           LEFT JOIN   BANKS ON BK_BANK_ID = TE_BANK_ID      ");
        _sb.AppendLine("           LEFT JOIN   AREAS ON AR_AREA_ID = BK_AREA_ID      ");
        _sb.AppendLine("           LEFT JOIN   VENUES ON VE_VENUE_ID = AR_VENUE_ID   ");
        _sb.AppendLine("              WHERE   VE_VENUE_ID IN (" + SafeVenueList(filterVenues) + " ))      ");
      }
      _sb.AppendLine("       GROUP  BY TC_TERMINAL_ID, TE_PROVIDER_ID  ");
      // Adds one gaming-table row. The literal 99999999 fills the terminal id column and the
      // description parameter fills the provider column, so COUNT gives 1 for it. Chip sales
      // (CM_SUB_AMOUNT) count as cash in, chip purchases (CM_ADD_AMOUNT) as cash out, and ORDEN 1
      // sorts the row after the providers.
      _sb.AppendLine(" UNION ");
      _sb.AppendLine("       SELECT 99999999");
      _sb.AppendLine("            , @pGamingTablesDescription");
      _sb.AppendLine("            , ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsSale THEN CM_SUB_AMOUNT ELSE 0 END), 0)   AS TTL_IN  ");
      _sb.AppendLine("            , ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsPurchase THEN CM_ADD_AMOUNT ELSE 0 END), 0)   AS TTL_OUT  ");
      _sb.AppendLine("            , 0 AS PLAYED  ");
      _sb.AppendLine("            , 1 AS ORDEN  ");
      _sb.AppendLine("         FROM CASHIER_MOVEMENTS  ");
      _sb.AppendLine("        INNER JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = CM_OPERATION_ID   ");
      _sb.AppendLine("        WHERE AO_CODE IN (@pChipsSaleOperation, @pChipsPurchaseOperation, @pChipsSaleRechargeOperation, @pChipsPurchaseCashOutOperation)  ");
      if (!string.IsNullOrEmpty(filterVenues))
      {
        // Gaming-table movements are filtered by the movement's own venue column, not through
        // terminals.
        _sb.AppendLine("        AND CM_VENUE_ID IN (" + SafeVenueList(filterVenues) + ")");
      }
      _sb.AppendLine("          AND CM_TYPE IN (@pCashierMovementChipsSale, @pCashierMovementChipsPurchase)  ");
      _sb.AppendLine("          AND CM_DATE >= @pDateFrom");
      _sb.AppendLine("          AND CM_DATE  < @pDateTo");
      _sb.AppendLine("     ) AS X ");
      _sb.AppendLine("GROUP BY  TE_PROVIDER_ID, ORDEN");
      _sb.AppendLine("ORDER BY  ORDEN ASC");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          // @pDate is the calendar date of DateFrom and is matched against TERMINALS_CONNECTED.
          // Sessions and movements use the exact 24-hour window from DateFrom.
          _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = DateFrom.Date;
          _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
          _sql_cmd.Parameters.Add("@pWin", SqlDbType.Int).Value = TerminalTypes.WIN;
          _sql_cmd.Parameters.Add("@pT3gs", SqlDbType.Int).Value = TerminalTypes.T3GS;
          _sql_cmd.Parameters.Add("@pSasHost", SqlDbType.Int).Value = TerminalTypes.SAS_HOST;
          _sql_cmd.Parameters.Add("@pCashDeskDraw", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW;
          _sql_cmd.Parameters.Add("@pBonoPlus", SqlDbType.Int).Value = TerminalTypes.BONOPLUS;
          _sql_cmd.Parameters.Add("@pPariPlay", SqlDbType.Int).Value = TerminalTypes.PARIPLAY;
          _sql_cmd.Parameters.Add("@pCashDeskDrawTable", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW_TABLE;
          _sql_cmd.Parameters.Add("@pTerminalDraw", SqlDbType.Int).Value = TerminalTypes.TERMINAL_DRAW;
          _sql_cmd.Parameters.Add("@pTypeDraw", SqlDbType.Int).Value = PlaySessionType.DRAW;
          _sql_cmd.Parameters.Add("@pTypeTerminalDraw", SqlDbType.Int).Value = PlaySessionType.TERMINAL_DRAW;
          // Becomes the provider name shown on the gaming-table row.
          _sql_cmd.Parameters.Add("@pGamingTablesDescription", SqlDbType.NVarChar).Value = "Mesas de juego";
          _sql_cmd.Parameters.Add("@pCashierMovementChipsSale", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE;
          _sql_cmd.Parameters.Add("@pCashierMovementChipsPurchase", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_PURCHASE;
          _sql_cmd.Parameters.Add("@pChipsSaleOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE;
          _sql_cmd.Parameters.Add("@pChipsPurchaseOperation", SqlDbType.Int).Value = OperationCode.CHIPS_PURCHASE;
          _sql_cmd.Parameters.Add("@pChipsSaleRechargeOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE_WITH_RECHARGE;
          _sql_cmd.Parameters.Add("@pChipsPurchaseCashOutOperation", SqlDbType.Int).Value = OperationCode.CHIPS_PURCHASE_TOTAL_CASH_OUT;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(_dt_provider);
          }
        }
      }
      catch (Exception _ex)
      {
        // On error the exception is logged and the table is returned as it stands, with no columns
        // if Fill never ran.
        Log.Exception(_ex);
      }
      return _dt_provider;
    }

    private static Decimal GetLiabilitiesGamingTables(DateTime DateFrom, SqlTransaction SQLTransaction, String filterVenues = "")
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      // For the day's chip sale operations: remaining amounts (CM_SUB_AMOUNT) minus consumed
      // amounts (CM_ADD_AMOUNT). ISNULL turns a day without movements into 0. The result becomes
      // G3.
      _sb.AppendLine("SELECT ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsRemainingAmount THEN CM_SUB_AMOUNT ELSE 0 END), 0) ");
      _sb.AppendLine("     - ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsConsumedAmount THEN CM_ADD_AMOUNT ELSE 0 END), 0)  ");
      _sb.AppendLine("  FROM CASHIER_MOVEMENTS ");
      _sb.AppendLine(" INNER JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = CM_OPERATION_ID    ");
      _sb.AppendLine(" WHERE AO_CODE IN (@pChipsSaleOperation, @pChipsSaleRechargeOperation)    ");
      _sb.AppendLine("   AND CM_TYPE IN (@pCashierMovementChipsRemainingAmount, @pCashierMovementChipsConsumedAmount)    ");
      _sb.AppendLine("   AND CM_DATE >= @pDateFrom  ");
      _sb.AppendLine("   AND CM_DATE < @pDateTo   ");
      if (!string.IsNullOrEmpty(filterVenues))
      {
        _sb.AppendLine("        AND CM_VENUE_ID IN (" + SafeVenueList(filterVenues) + ")");
      }

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
          _sql_cmd.Parameters.Add("@pChipsSaleOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE;
          _sql_cmd.Parameters.Add("@pChipsSaleRechargeOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE_WITH_RECHARGE;
          _sql_cmd.Parameters.Add("@pCashierMovementChipsRemainingAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_REMAINING_AMOUNT;
          _sql_cmd.Parameters.Add("@pCashierMovementChipsConsumedAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_CONSUMED_AMOUNT;

          // ExecuteScalar returns the single computed value, and the cast expects a decimal. A
          // null, DBNull or failed query all end in 0.
          Object _result = _sql_cmd.ExecuteScalar();
          if (_result != null && _result != DBNull.Value)
          {
            return (Decimal)_result;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return 0;
    }

    private static Decimal GetChipsRoundingGamingTables(DateTime DateFrom, SqlTransaction SQLTransaction, String filterVenues = "")
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      // The remaining-amount half of the liabilities query on its own; it feeds L6. Example:
      // remaining 12 and consumed 4 give G3=8 and L6=12.
      _sb.AppendLine("SELECT ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsRemainingAmount THEN CM_SUB_AMOUNT ELSE 0 END), 0) ");
      _sb.AppendLine("  FROM CASHIER_MOVEMENTS ");
      _sb.AppendLine(" INNER JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = CM_OPERATION_ID    ");
      _sb.AppendLine(" WHERE AO_CODE IN (@pChipsSaleOperation, @pChipsSaleRechargeOperation)    ");
      _sb.AppendLine("   AND CM_TYPE IN (@pCashierMovementChipsRemainingAmount)    ");
      _sb.AppendLine("   AND CM_DATE >= @pDateFrom  ");
      _sb.AppendLine("   AND CM_DATE < @pDateTo   ");
      if (!string.IsNullOrEmpty(filterVenues))
      {
        _sb.AppendLine("        AND CM_VENUE_ID IN (" + SafeVenueList(filterVenues) + ")");
      }

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
          _sql_cmd.Parameters.Add("@pChipsSaleOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE;
          _sql_cmd.Parameters.Add("@pChipsSaleRechargeOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE_WITH_RECHARGE;
          _sql_cmd.Parameters.Add("@pCashierMovementChipsRemainingAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_REMAINING_AMOUNT;

          Object _result = _sql_cmd.ExecuteScalar();
          if (_result != null && _result != DBNull.Value)
          {
            return (Decimal)_result;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return 0;
    }

    private static DataTable GetSystemPromotions(DateTime DateFrom, SqlTransaction SQLTransaction, String filterVenues = "")
    {
      StringBuilder _sb;
      DataTable _dt_system_promotion;

      _dt_system_promotion = new DataTable();

      _sb = new StringBuilder();
      // The outer query collapses the per-type rows into one row of two sums, RE then NR. With no
      // matching movements it still returns a single row of zeros, since the aggregate has no
      // GROUP BY and ISNULL replaces the NULL sums.
      _sb.AppendLine(" SELECT ISNULL (SUM(RE_AMOUNT), 0) AS RE ");
      _sb.AppendLine("      , ISNULL (SUM (NR_AMOUNT), 0) AS NR ");
      _sb.AppendLine("   FROM ( ");
      // The inner query groups by promotion type. Each type's total of CM_ADD_AMOUNT +
      // CM_SUB_AMOUNT lands in the RE or NR bucket according to the CASE lists, and the other
      // bucket gets 0.
      _sb.AppendLine(" SELECT CASE WHEN PM_TYPE IN (@pAutomaticCashDeskDrawLoserRE, @pAutomaticCashDeskDrawWinnerRE, @pAutomaticCashDeskDrawWinnerREInKind) THEN SUM (CM_ADD_AMOUNT + CM_SUB_AMOUNT) ELSE 0 END AS RE_AMOUNT ");
      _sb.AppendLine("      , CASE WHEN PM_TYPE IN (@pAutomaticCashDeskDrawLoserNR, @pAutomaticCashDeskDrawWinnerNR, @pAutomaticCashDeskDrawPlayerSaidNo, @pAutomaticCashDeskDrawServerDown ");
      _sb.AppendLine("      , @pAutomaticCashDeskDrawWinnerNr2InKind, @pAutomaticCashDeskDrawLoserNr2InKind, @pAutomaticCashDeskDrawPlaySessionWinnerNRHidden) THEN SUM (CM_ADD_AMOUNT + CM_SUB_AMOUNT) ELSE 0 END AS NR_AMOUNT ");
      _sb.AppendLine(" FROM CASHIER_MOVEMENTS ");
      _sb.AppendLine(" INNER JOIN ACCOUNT_PROMOTIONS ON CM_OPERATION_ID = ACP_OPERATION_ID ");
      _sb.AppendLine(" INNER JOIN PROMOTIONS ON ACP_PROMO_ID = PM_PROMOTION_ID ");
      _sb.AppendLine(" WHERE 1=1 ");
      _sb.AppendLine("   AND CM_DATE >= @pDateFrom  ");
      _sb.AppendLine("   AND CM_DATE < @pDateTo   ");
      _sb.AppendLine("   AND CM_TYPE IN (@pPromotionNotRedeemable, @pPromoCredits, @pPromoToRedeemable, @pPromoCancel, @pPrizeCoupon, @pMbPrizeCoupon, @pNaPrizeCoupon, @pPromotionRedeemable, @pCancelPromotionRedeemable) ");
      _sb.AppendLine("   AND PM_TYPE IN (@pAutomaticCashDeskDrawLoserNR, @pAutomaticCashDeskDrawLoserRE, @pAutomaticCashDeskDrawWinnerNR, @pAutomaticCashDeskDrawWinnerRE, @pAutomaticCashDeskDrawPlayerSaidNo, @pAutomaticCashDeskDrawServerDown ");
      _sb.AppendLine("                 , @pAutomaticCashDeskDrawWinnerNr2InKind, @pAutomaticCashDeskDrawLoserNr2InKind, @pAutomaticCashDeskDrawPlaySessionWinnerNRHidden, @pAutomaticCashDeskDrawWinnerREInKind) ");
      if (!string.IsNullOrEmpty(filterVenues))
      {
        _sb.AppendLine("        AND CM_VENUE_ID IN (" + SafeVenueList(filterVenues) + ")");
      }
      _sb.AppendLine("   GROUP BY PM_TYPE ");
      _sb.AppendLine("   ) AS X ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
          _sql_cmd.Parameters.Add("@pPromotionNotRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMOTION_NOT_REDEEMABLE;
          _sql_cmd.Parameters.Add("@pPromoCredits", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMO_CREDITS;
          _sql_cmd.Parameters.Add("@pPromoToRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMO_TO_REDEEMABLE;
          _sql_cmd.Parameters.Add("@pPromoCancel", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMO_CANCEL;
          _sql_cmd.Parameters.Add("@pPrizeCoupon", SqlDbType.Int).Value = CASHIER_MOVEMENT.PRIZE_COUPON;
          _sql_cmd.Parameters.Add("@pMbPrizeCoupon", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_PRIZE_COUPON;
          _sql_cmd.Parameters.Add("@pNaPrizeCoupon", SqlDbType.Int).Value = CASHIER_MOVEMENT.NA_PRIZE_COUPON;
          _sql_cmd.Parameters.Add("@pPromotionRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMOTION_REDEEMABLE;
          _sql_cmd.Parameters.Add("@pCancelPromotionRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.CANCEL_PROMOTION_REDEEMABLE;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawLoserNR", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawLoserRE", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_RE;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawWinnerNR", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawWinnerRE", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawPlayerSaidNo", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAYER_SAID_NO;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawServerDown", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_SERVER_DOWN;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawWinnerNr2InKind", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR_2IN_KIND;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawLoserNr2InKind", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR_2IN_KIND;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawPlaySessionWinnerNRHidden", SqlDbType.Int).Value = PROMOTION_TYPE.PLAY_SESSION_WINNER_NR_HIDDEN;
          _sql_cmd.Parameters.Add("@pAutomaticCashDeskDrawWinnerREInKind", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE_IN_KIND;


          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(_dt_system_promotion);
          }
        }
      }
      catch (Exception _ex)
      {
        // After a failure the table comes back empty, and AssignValues then subtracts nothing from
        // promo_re or promo_nr.
        Log.Exception(_ex);
      }

      return _dt_system_promotion;
    }

    private static Decimal GetSitePayments(DateTime DateFrom, SqlTransaction SQLTransaction, String filterVenues = "")
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Redeemable cash out minus redeemable cash in over the window's finished play sessions on
      // the two terminal types bound below, limited by PS_STATUS <> 0 and PS_PROMO = 0. A SUM over
      // no rows gives NULL, which the DBNull check turns into 0. The result is added into L1.
      _sb.AppendLine("SELECT   SUM(ISNULL(PS_REDEEMABLE_CASH_OUT, 0) - ISNULL(PS_REDEEMABLE_CASH_IN, 0) ) ");
      _sb.AppendLine("  FROM   PLAY_SESSIONS ");
      _sb.AppendLine("     ,   TERMINALS ");
      _sb.AppendLine(" WHERE   TE_TERMINAL_ID = PLAY_SESSIONS.PS_TERMINAL_ID ");
      _sb.AppendLine("   AND   TE_TERMINAL_TYPE IN ( @pSite, @pJackpot) ");
      _sb.AppendLine("   AND   PS_STATUS <> 0 ");
      _sb.AppendLine("   AND   PS_PROMO = 0  ");
      _sb.AppendLine("   AND   PS_FINISHED >= @pDateFrom ");
      _sb.AppendLine("   AND   PS_FINISHED <  @pDateTo");
      if (!string.IsNullOrEmpty(filterVenues))
      {
        _sb.AppendLine("        AND TE_TERMINAL_ID IN ( SELECT DISTINCT(TE_TERMINAL_ID)              ");
        _sb.AppendLine("                FROM   TERMINALS                             ");
        _sb.AppendLine("           LEFT JOIN   BANKS ON BK_BANK_ID = TE_BANK_ID      ");
        _sb.AppendLine("           LEFT JOIN   AREAS ON AR_AREA_ID = BK_AREA_ID      ");
        _sb.AppendLine("           LEFT JOIN   VENUES ON VE_VENUE_ID = AR_VENUE_ID   ");
        _sb.AppendLine("              WHERE   VE_VENUE_ID IN (" + SafeVenueList(filterVenues) + " ))      ");
      }
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
          _sql_cmd.Parameters.Add("@pSite", SqlDbType.Int).Value = TerminalTypes.SITE;
          _sql_cmd.Parameters.Add("@pJackpot", SqlDbType.Int).Value = TerminalTypes.PROMOBOX;

          Object _result = _sql_cmd.ExecuteScalar();
          if (_result != null && _result != DBNull.Value)
          {
            return (Decimal)_result;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return 0;
    }

    private static Decimal GetDrawByTerminalType(DateTime DateFrom, Boolean IsCashDeskDraw, SqlTransaction SQLTransaction, String filterVenues = "")
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Per operation: the RE prize won minus the company B amount minus the RE bet, then summed
      // over operations. Only company B movement types feed the three inner sums;
      // DRAW_TICKET_PRINT rows pass the WHERE but add 0. Example: won 100, company B 30 and bet 10
      // give 60 for that operation.
      _sb.AppendLine(" SELECT SUM(TOTAL_PRIZE - COMPANY_B - PARTICIPATION) ");
      _sb.AppendLine("  FROM  ( ");
      _sb.AppendLine("         SELECT CM_OPERATION_ID  ");
      _sb.AppendLine("              , SUM (CASE WHEN CM_TYPE IN (@pCompanyB, @pMBCompanyB) THEN CD_RE_WON ELSE 0 END) AS TOTAL_PRIZE  ");
      _sb.AppendLine("              , SUM(CASE WHEN CM_TYPE IN (@pCompanyB, @pMBCompanyB) THEN CM_ADD_AMOUNT ELSE 0 END) AS COMPANY_B ");
      _sb.AppendLine("              , SUM(CASE WHEN CM_TYPE IN (@pCompanyB, @pMBCompanyB) THEN CD_RE_BET ELSE 0 END) AS PARTICIPATION ");
      _sb.AppendLine("           FROM CASHIER_MOVEMENTS  ");
      _sb.AppendLine("          INNER JOIN CASHDESK_DRAWS ON CM_OPERATION_ID = CD_OPERATION_ID ");
      // true limits the draws to cash-desk draw and gaming-table draw terminals (L3). false limits
      // them to the one terminal type bound to @pTerminalDraw below (L2).
      if (IsCashDeskDraw)
      {
        _sb.AppendLine("          INNER JOIN TERMINALS ON CD_TERMINAL = TE_TERMINAL_ID AND TE_TERMINAL_TYPE IN (@pCashDeskDraw, @pGamingTablesDraw) ");
      }
      else
      {
        _sb.AppendLine("          INNER JOIN TERMINALS ON CD_TERMINAL = TE_TERMINAL_ID AND TE_TERMINAL_TYPE IN (@pTerminalDraw) ");
      }
      _sb.AppendLine("           WHERE CM_DATE >= @pDateFrom ");
      _sb.AppendLine("             AND CM_DATE < @pDateTo ");
      _sb.AppendLine("             AND CM_TYPE IN (@pCompanyB, @pParticipationDraw, @pMBCompanyB) ");
      // Rows of draws without an RE prize are left out before grouping.
      _sb.AppendLine("             AND CD_RE_WON > 0 ");
      if (!string.IsNullOrEmpty(filterVenues))
      {
        _sb.AppendLine("        AND TE_TERMINAL_ID IN ( SELECT DISTINCT(TE_TERMINAL_ID)              ");
        _sb.AppendLine("                FROM   TERMINALS                             ");
        _sb.AppendLine("           LEFT JOIN   BANKS ON BK_BANK_ID = TE_BANK_ID      ");
        _sb.AppendLine("           LEFT JOIN   AREAS ON AR_AREA_ID = BK_AREA_ID      ");
        _sb.AppendLine("           LEFT JOIN   VENUES ON VE_VENUE_ID = AR_VENUE_ID   ");
        _sb.AppendLine("              WHERE   VE_VENUE_ID IN (" + SafeVenueList(filterVenues) + " ))      ");
      }
      _sb.AppendLine("             GROUP BY CM_OPERATION_ID) AS X ");
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
          _sql_cmd.Parameters.Add("@pCashDeskDraw", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW;
          _sql_cmd.Parameters.Add("@pGamingTablesDraw", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW_TABLE;
          _sql_cmd.Parameters.Add("@pTerminalDraw", SqlDbType.Int).Value = TerminalTypes.SAS_HOST;
          _sql_cmd.Parameters.Add("@pCompanyB", SqlDbType.Int).Value = CASHIER_MOVEMENT.COMPANY_B;
          _sql_cmd.Parameters.Add("@pMBCompanyB", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_COMPANY_B;
          _sql_cmd.Parameters.Add("@pParticipationDraw", SqlDbType.Int).Value = CASHIER_MOVEMENT.DRAW_TICKET_PRINT;

          Object _result = _sql_cmd.ExecuteScalar();
          if (_result != null && _result != DBNull.Value)
          {
            return (Decimal)_result;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return 0;
    }

    private static Decimal GetCashChange(DateTime DateFrom, SqlTransaction SQLTransaction, String filterVenues = "")
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // Adds CM_ADD_AMOUNT of the window's chips consumed movements, leaving out any operation
      // that also has a CASH_IN movement in the same window. The result becomes L4.
      _sb.AppendLine(" SELECT SUM(CM_ADD_AMOUNT)  ");
      _sb.AppendLine("  FROM CASHIER_MOVEMENTS ");
      _sb.AppendLine("           WHERE CM_DATE >= @pDateFrom ");
      _sb.AppendLine("             AND CM_DATE < @pDateTo ");
      _sb.AppendLine("             AND CM_TYPE = @pChipsConsumedAmount ");
      _sb.AppendLine("             AND CM_OPERATION_ID NOT IN (SELECT CM_OPERATION_ID ");
      _sb.AppendLine("                                           FROM CASHIER_MOVEMENTS  ");
      _sb.AppendLine("                                          WHERE CM_DATE >= @pDateFrom  ");
      _sb.AppendLine("                                            AND CM_DATE < @pDateTo");
      _sb.AppendLine("                                            AND CM_TYPE = @pCashIn )  ");
      // The venue filter is appended after the subquery closes, so it limits the outer movements
      // only.
      if (!string.IsNullOrEmpty(filterVenues))
      {
        _sb.AppendLine("        AND CM_VENUE_ID IN (" + SafeVenueList(filterVenues) + ")");
      }
      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
          _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
          _sql_cmd.Parameters.Add("@pChipsConsumedAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_CONSUMED_AMOUNT;
          _sql_cmd.Parameters.Add("@pCashIn", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_IN;

          Object _result = _sql_cmd.ExecuteScalar();
          if (_result != null && _result != DBNull.Value)
          {
            return (Decimal)_result;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return 0;
    }

    #endregion Private Methods

    #region Inner classes

    /// <summary>
    /// One report row before AddRow writes it. The nullable fields stay null outside the provider
    /// block, so their cells remain DBNull. Header is set only on the provider header row.
    /// </summary>
    public class InputValues
    {
      public List<String> Header;
      public RowColor Row_Color;
      public String Element;
      public String Detail;
      public Nullable<Int32> TerminalsConnected;
      public Nullable<Int32> TerminalsPlayed;
      public Nullable<Decimal> Cash_In;
      public Nullable<Decimal> Cash_Out;
      public Nullable<Decimal> Hold;
      public String Identifier;
      public Decimal Amount;
    }

    /// <summary>
    /// Holds the report's input figures as fields and derives the totals as read-only properties,
    /// recomputed on every read, so changing an input field changes every dependent total. L is a
    /// field computed once in AssignValues, so later changes to L1 to L6 do not reach it. K and H1
    /// are set from outside after construction.
    /// </summary>
    public class FlashReportValues
    {
      /// <summary>
      /// The statistics passed to the constructor; AssignValues reads them.
      /// </summary>
      Cashier.TYPE_CASHIER_SESSION_STATS m_cashier_session_stats;

      public String TaxName;
      public String CompanyAName;
      public String CompanyBName;
      public String Tax1Name;
      public String Tax2Name;
      public String Tax3Name;

      public Decimal A1;
      public Decimal A2;
      public Decimal A3;
      public Decimal A4;
      public Decimal A5;
      public Decimal A6;

      public Decimal B1;
      public Decimal B2;
      public Decimal B3;
      public Decimal B4;
      public Decimal B5;
      public Decimal B6;
      public Decimal B7;
      public Decimal B8;

      public Decimal C;
      public Decimal D;
      public Decimal G1;
      public Decimal G2;
      public Decimal G3;
      public Decimal H1;
      public Decimal H2;
      public Decimal H3;

      public Decimal K;
      public Decimal L;
      public Decimal L1;
      public Decimal L2;
      public Decimal L3;
      public Decimal L4;
      public Decimal L5;
      public Decimal L6;
      public Decimal chipsSales;

      public Decimal M1; 
      public Decimal M2;
      public Decimal M3;
      public Decimal N;

      #region Properties

      public decimal A0
      {
        get
        {
          return (A1 + A2 + A3 + A4 + A5);
        }
      }

      public decimal A
      {
        get
        {
          return (A0 - (A1 + A5 + A4));
        }
      }

      /// <summary>
      /// Used by B to take the three prize taxes off the gross payments.
      /// </summary>
      private Decimal SumOfTaxes
      {
        get
        {
          return (B6 + B7 + B8);
        }
      }

      public decimal B0
      {
        get
        {
          return (B1 + B2 + B3 + B4 + B5);
        }
      }

      public decimal B
      {
        get
        {
          return (B0 - SumOfTaxes);
        }
      }

      public Decimal G
      {
        get
        {
          return G2 - G1 + G3;
        }
      }

      public Decimal H
      {
        get
        {
          // Mixes the gross inputs A0 with the net payments B, then adds the cage deposits and
          // payment orders and subtracts the withdrawals.
          return A0 - A6 - B + (H1 - H2 + H3);
        }
      }

      public Decimal I
      {
        get
        {
          return (A - B - D);
        }
      }

      public Decimal J
      {
        get
        {
          return (A - B0);
        }
      }

      public Decimal M
      {
        get
        {
          return M1 - (M2 + M3);
        }
      }

      public Decimal O
      {
        get
        {
          // K must already have been set by AddProviders before this is read; otherwise it is 0.
          return K + G + D - (L + Q + B4);
        }
      }

      public Decimal P
      {
        get
        {
          return (J - O);
        }
      }

      public Decimal Q
      {
        get
        {
          return (M + N);
        }
      }

      #endregion

      /// <summary>
      /// AssignValues reads FlashReport's static fields, so constructing this before
      /// GetFlashReport's queries run would pick up the previous call's values or zeros.
      /// </summary>
      public FlashReportValues(Cashier.TYPE_CASHIER_SESSION_STATS _cashier_session_stats)
      {
        m_cashier_session_stats = _cashier_session_stats;
        AssignValues();
      }

      private void AssignValues()
      {
        // The resource string is passed as the third argument and serves as the fallback name.
        TaxName = GeneralParam.GetString("Cashier", "CashInTax.Name", Resource.String("STR_MOVEMENT_TYPE_CASH_IN_TAX"));
        CompanyAName = m_cashier_session_stats.split_a_name;
        CompanyBName = m_cashier_session_stats.split_b_name;
        Tax1Name = m_cashier_session_stats.prize_taxes_1_name;
        Tax2Name = m_cashier_session_stats.prize_taxes_2_name;
        Tax3Name = m_cashier_session_stats.prize_taxes_3_name;

        // A1 adds the cash-in tax of both splits.
        A1 = (Decimal)m_cashier_session_stats.cash_in_tax_split1 + (Decimal)m_cashier_session_stats.cash_in_tax_split2;
        A2 = (Decimal)m_cashier_session_stats.a_total_in;
        A3 = (Decimal)m_cashier_session_stats.b_total_in;
        // Card usage of both companies, less refunded card usage.
        A4 = (Decimal)m_cashier_session_stats.cards_usage + (Decimal)m_cashier_session_stats.cards_usage_b - (Decimal)m_cashier_session_stats.refund_cards_usage;
        A5 = (Decimal)m_cashier_session_stats.service_charge + (Decimal)m_cashier_session_stats.total_commission;
        // Bank card, transfer and check amounts of both splits. Together they form the non-cash
        // inputs that H subtracts.
        A6 = (Decimal)m_cashier_session_stats.bank_card_amount_only_a + (Decimal)m_cashier_session_stats.bank_card_amount_only_b +
             (Decimal)m_cashier_session_stats.bank_transfer_amount_only_a + (Decimal)m_cashier_session_stats.bank_transfer_amount_only_b +
             (Decimal)m_cashier_session_stats.check_amount_only_a + (Decimal)m_cashier_session_stats.check_amount_only_b;
        B1 = (Decimal)m_cashier_session_stats.a_total_dev;
        B2 = (Decimal)m_cashier_session_stats.prize_gross;
        B3 = (Decimal)m_cashier_session_stats.tax_returning_on_prize_coupon;
        B4 = (Decimal)m_cashier_session_stats.decimal_rounding;
        B5 = (Decimal)m_cashier_session_stats.b_total_dev;
        B6 = (Decimal)m_cashier_session_stats.total_tax1;
        B7 = (Decimal)m_cashier_session_stats.total_tax2;
        B8 = (Decimal)m_cashier_session_stats.total_tax3;
        C = (Decimal)m_cashier_session_stats.handpay_payment;
        // Expired redeemable refunds plus expired redeemable prizes.
        D = (Decimal)m_cashier_session_stats.redeemable_dev_expired + (Decimal)m_cashier_session_stats.redeemable_prize_expired;
        // G1 and G2 each sum the promo RE, promo NR and RE balances, taken from liabilities_from
        // and liabilities_to respectively.
        G1 = (Decimal)m_cashier_session_stats.liabilities_from.promo_re_balance + (Decimal)m_cashier_session_stats.liabilities_from.promo_nr_balance + (Decimal)m_cashier_session_stats.liabilities_from.re_balance;
        G2 = (Decimal)m_cashier_session_stats.liabilities_to.promo_re_balance + (Decimal)m_cashier_session_stats.liabilities_to.promo_nr_balance + (Decimal)m_cashier_session_stats.liabilities_to.re_balance;
        // Copied from the static field set by GetLiabilitiesGamingTables, which must have run
        // before this constructor.
        G3 = m_liabilities_gaming_table;
        H2 = (Decimal)m_cashier_session_stats.withdraws;
        H3 = (Decimal)m_cashier_session_stats.payment_orders;
        // Repeats tax_returning_on_prize_coupon, which is also B3, and adds points paid as cash-in
        // prizes and the site payments from GetSitePayments.
        L1 = (Decimal)m_cashier_session_stats.tax_returning_on_prize_coupon + (Decimal)m_cashier_session_stats.points_as_cashin_prize + m_site_payment;
        L2 = m_terminal_draw;
        L3 = m_gaming_tables_draw;
        L4 = m_cash_change;
        // Same source as B4.
        L5 = (Decimal)m_cashier_session_stats.decimal_rounding;
        chipsSales = m_cashier_session_stats.chips_sale_total_temp;
        L6 = m_chipsrounding_gaming_table;
        // Computed once here. The L row shows this stored value, and O reads it.
        L = L1 + L2 + L3 - L4 + L5 + L6;

        Decimal _re_total = 0;
        Decimal _nr_total = 0;
        // Totals over every row of the promotions result, where position 0 is RE and position 1 is
        // NR. The query yields one row; an empty table after a failed query leaves both totals at
        // 0.
        foreach (DataRow _row in m_system_promotion.Rows)
        {
          _re_total += (Decimal)_row[0];
          _nr_total += (Decimal)_row[1];
        }

        // Example: promo_nr 500 with an NR draw total of 120 gives M1=380.
        M1 = (Decimal)m_cashier_session_stats.promo_nr - _nr_total;
        M2 = (Decimal)m_cashier_session_stats.not_redeemable_expired;
        M3 = (Decimal)m_cashier_session_stats.cancel_promo_nr;
        // Example: promo_re 100, cancel_promo_re 10 and an RE draw total of 30 give N=60.
        N = (Decimal)m_cashier_session_stats.promo_re - (Decimal)m_cashier_session_stats.cancel_promo_re - _re_total;
      }
    }

    #endregion

  }
}
