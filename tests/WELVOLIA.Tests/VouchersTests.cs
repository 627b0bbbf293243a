using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using WELVOLIA.Common;
using WELVOLIA.Common.AutoPrint.BusinessLogic;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Xunit;
using PrintMode = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode;

namespace WELVOLIA.Tests
{
  // Vouchers and printing, the parts that run without SQL Server: the header, footer and print
  // flag the voucher business logic gives a voucher type, the pending draw-ticket list of the auto print threads,
  // and vouchers built in Preview (a multisite center takes the per-operation voucher parameters' defaults
  // without the database): the terminals' withdraw and refill rows, the handpay authorization, the cash desk
  // overview, the gaming hall cash desk close, the statistics mail and the card voucher of company B.
  [Collection("Core")]
  public class VouchersTests
  {
    private static readonly Regex m_marker = new Regex("@[A-Z][A-Z0-9_]*");

    // The voucher parameters of each operation: a multisite center takes its defaults without reading the database.
    private static void LoadCenterVoucherParams()
    {
      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String> { { "MultiSite.IsCenter", "1" } });
      WELVOLIA.CommonA.OperationVoucherParams.LoadData = true;
      Assert.True(WELVOLIA.CommonA.OperationVoucherParams.LoadOperationVoucherParameters());
      TestGeneralParams.Set(new Dictionary<String, String> { { "MultiSite.IsCenter", null } });
    }

    [Fact]
    public void TerminalsWithdrawAndRefillVouchers_PrintEveryTerminalsRowUnderTheHeader()
    {
      WELVOLIA.CommonA.VoucherTerminalsWithdrawMoney _withdraw;
      VoucherTerminalsRefill _refill;
      String _html;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.Voucher.Footer", "Thank you" } });

      // As TerminalCashierCollection builds them: the header, then each terminal's row into the detail placeholder.
      _withdraw = new WELVOLIA.CommonA.VoucherTerminalsWithdrawMoney(new VoucherTerminalsWithdrawMoneyFactory().Create(0, PrintMode.Preview, OperationCode.MONEY_WITHDRAW, CashierVoucherType.MOVE_MONEY, null), null);
      _withdraw.SetParameterValue("@VOUCHER_TERMINALS_WITHDRAW_MONEY_DETAIL_HEADER", new WELVOLIA.CommonA.VoucherTerminalsWithdrawMoneyDetailHeader().VoucherHTML);
      _withdraw.SetParameterValue("@VOUCHER_TERMINALS_WITHDRAW_MONEY_DETAIL", new WELVOLIA.CommonA.VoucherTerminalsWithdrawMoneyDetail(new VoucherTerminalsWithdrawMoneyDetailFactory().Create("EGM-0815", 1875.40m)).VoucherHTML);
      _withdraw.SetParameterValue("@VOUCHER_TERMINALS_WITHDRAW_MONEY_DETAIL", new WELVOLIA.CommonA.VoucherTerminalsWithdrawMoneyDetail(new VoucherTerminalsWithdrawMoneyDetailFactory().Create("EGM-0816", 620.00m)).VoucherHTML);
      _html = _withdraw.VoucherHTML;

      Assert.True(_html.IndexOf(Resource.String("STR_LBL_WITHDRAW_MONEY")) < _html.IndexOf("EGM-0815"));
      Assert.True(_html.IndexOf("EGM-0815") < _html.IndexOf("EGM-0816"));
      Assert.True(_html.IndexOf("EGM-0816") < _html.IndexOf("Thank you"));

      _refill = new VoucherTerminalsRefill(new VoucherTerminalsRefillFactory().Create(0, PrintMode.Preview, OperationCode.CASHIER_REFILL, CashierVoucherType.TERMINAL_FILLER, null), null);
      _refill.SetParameterValue("@VOUCHER_TERMINALS_REFILL_DETAIL", new VoucherTerminalsRefillDetail(new VoucherTerminalsRefillDetailFactory().Create("EGM-0815", 300m)).VoucherHTML);
      _refill.SetParameterValue("@VOUCHER_TERMINALS_REFILL_DETAIL", new VoucherTerminalsRefillDetail(new VoucherTerminalsRefillDetailFactory().Create("EGM-0816", 450m)).VoucherHTML);

      Assert.Contains("EGM-0815", _refill.VoucherHTML);
      Assert.Contains("EGM-0816", _refill.VoucherHTML);
    }

    [Fact]
    public void HandpayAuthorizationOverviewAndStatisticsMail_LeaveNoRawMarker()
    {
      VoucherHandpayAuthorized.VoucherHandpayAuthorizedInputParams _handpay;
      TYPE_MAILING_REPORT _report;
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      String _overview;
      String _old_mode;

      LoadCenterVoucherParams();

      // A handpay of 48,300 on EGM-0815, 3,864 of taxes, 44,436 paid; outside TITO mode.
      _handpay = new VoucherHandpayAuthorized.VoucherHandpayAuthorizedInputParams();
      _handpay.TerminalName = "EGM-0815";
      _handpay.TotalRedeemed = 48300m;
      _handpay.Taxes = 3864m;
      _handpay.TotalToPay = 44436m;
      _handpay.Mode = PrintMode.Preview;
      _handpay.CardData = new CardData();
      Assert.Empty(m_marker.Matches(new VoucherHandpayAuthorized(_handpay, OperationCode.HANDPAY, null).VoucherHTML));

      // The cash desk overview of a cashier's session: 5,000 in, 1,200 out, a handpay of 48,300 with 3,864 of
      // taxes. Outside gaming hall mode its template holds only the markers that mode fills (the buffet row is
      // hidden without a buffet draw); in that mode the gaming hall template holds no marker its code never fills.
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      _stats.a_total_in = 5000m;
      _stats.total_cash_in = 5000m;
      _stats.total_cash_out = 1200m;
      _stats.handpay_payment = 48300m;
      _stats.prize_taxes = 3864m;
      _stats.prize_taxes_1 = 3864m;
      _stats.prize_taxes_1_name = "Federal tax";
      _stats.total_tax1 = 3864m;
      _stats.result_cashier = 3800m;
      _stats.final_balance = 3800m;
      _overview = new VoucherCashDeskOverview(_stats, PrintMode.Preview, new VoucherCashDeskOverview.ParametersCashDeskOverview(), null).VoucherHTML;
      Assert.Empty(m_marker.Matches(Regex.Replace(_overview, "<div class=\"hidden\">.*?</div>", "")));

      GeneralParam.m_params.TryGetValue("Site.SystemMode", out _old_mode);
      try
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", ((Int32)SYSTEM_MODE.GAMINGHALL).ToString() } });
        _overview = new VoucherCashDeskOverview(_stats, PrintMode.Preview, new VoucherCashDeskOverview.ParametersCashDeskOverview(), null).VoucherHTML;
        Assert.DoesNotContain("@STR_VOUCHER_CASH_BALANCE_TITLE", _overview);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", _old_mode } });
      }

      // The statistics mail on the default layout.
      _report = new TYPE_MAILING_REPORT();
      _report.site_name = "Site";
      _report.cashier_inputs = 1000m;
      _report.provider_stats = new TYPE_MAILING_PROVIDER_STATS[0];
      _report.gt_currencies_enabled = new List<String>();
      _report.gt_stats = new List<TYPE_MAILING_REPORT_GT_STATS>();
      Assert.Empty(m_marker.Matches(new StatsMailingReport(_report).VoucherHTML));
    }

    [Fact]
    public void CashDeskOverview_HidesTheCompanyBAndTitoRowsByClassAndPrintsNoClassOrStyle()
    {
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      String _overview;
      String _text;

      LoadCenterVoucherParams();

      // A session of 5,000 in outside TITO mode, split B off and no company B money ("Cards" is company B).
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      _stats.split_a_name = "Casino";
      _stats.split_b_name = "Cards";
      _stats.a_total_in = 5000m;
      _stats.total_cash_in = 5000m;
      _stats.result_cashier = 5000m;
      _stats.final_balance = 5000m;
      _overview = new VoucherCashDeskOverview(_stats, PrintMode.Preview, new VoucherCashDeskOverview.ParametersCashDeskOverview(), null).VoucherHTML;

      // The company B rows (in and refund) and the TITO rows (empty outside TITO mode) sit in elements of class hidden.
      Assert.Matches("<div class=\"hidden\">\\s*<div>Cards</div>\\s*<div>[^<]*</div>\\s*<div>[^<]*</div>\\s*<div>Cards</div>\\s*</div>", _overview);
      Assert.Matches("<div class=\"hidden\">\\s*<div></div>\\s*</div>", _overview);

      // What prints (heads, styles and tags taken out) holds no class name and no style rule.
      _text = Regex.Replace(Regex.Replace(_overview, "<(head|style)>.*?</\\1>", "", RegexOptions.Singleline), "<[^>]*>", "");
      Assert.DoesNotContain("hidden", _text);
      Assert.DoesNotContain("BODY{", _text);
    }

    [Fact]
    public void GamingHallCashDeskClose_ByTheBuilderFillsItsCashStatusAndLeavesNoRawMarker()
    {
      System.Data.DataTable _movements;
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      ArrayList _vouchers;
      String _close;
      String _old_mode;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      // A session opened with 5,000 that took in 12,000 and paid prizes of 1,500.
      _movements = CashierSessionsTests.NewMovements();
      CashierSessionsTests.AddMovement(_movements, 5, 0, (Int32)Bralavia.Enums.CASHIER_MOVEMENT.OPEN_SESSION, "MXN", 0m, 5000m);
      CashierSessionsTests.AddMovement(_movements, 5, 0, (Int32)Bralavia.Enums.CASHIER_MOVEMENT.CASH_IN_SPLIT1, "MXN", 0m, 12000m);
      CashierSessionsTests.AddMovement(_movements, 5, 0, (Int32)Bralavia.Enums.CASHIER_MOVEMENT.PRIZES, "MXN", 1500m, 0m);
      WELVOLIA.Common.CSReports.CashierSessionsReports.BuildGroupByConcept(5, _movements, null, out _stats);

      GeneralParam.m_params.TryGetValue("Site.SystemMode", out _old_mode);
      try
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", ((Int32)SYSTEM_MODE.GAMINGHALL).ToString() } });
        _vouchers = VoucherBuilder.CashDeskClose(_stats, 0, PrintMode.Preview, null, false);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", _old_mode } });
      }

      _close = ((WELVOLIA.CommonA.Voucher)_vouchers[0]).VoucherHTML;
      Assert.IsType<VoucherGamingHallCashDeskClose>(_vouchers[0]);
      Assert.Empty(m_marker.Matches(_close));
      Assert.Contains("5,000", _close);
      Assert.Contains("12,000", _close);
    }

    [Fact]
    public void CashIn_CardPaidToCompanyBTotalsTheCardPriceOnCompanyBsVoucher()
    {
      TYPE_SPLITS _splits;
      VoucherCashIn.InputDetails _details;
      ArrayList _vouchers;
      String _html;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.PlayerCard.AmountToCompanyB", "1" } });
      try
      {
        _splits = new TYPE_SPLITS();
        _splits.enabled_b = true;
        _splits.company_a = new TYPE_SPLIT_ELEMENT { name = "Casino", header = "", footer = "" };
        _splits.company_b = new TYPE_SPLIT_ELEMENT { name = "Cards", header = "", footer = "" };
        _details = new VoucherCashIn.InputDetails();
        _details.CardPrice = 25m;

        _vouchers = VoucherBuilder.CashIn(new String[] { "Account 42" }, 42, _splits, _details, null, 0, OperationCode.CASH_IN, PrintMode.Preview, ENUM_DRAW_CONFIGURATION.CASH_DESK_DRAW_00, null);

        // The last voucher is company B's card voucher: its total is the card price.
        _html = ((WELVOLIA.CommonA.Voucher)_vouchers[_vouchers.Count - 1]).VoucherHTML;
        Assert.Contains("Cards", _html);
        Assert.Matches(Resource.String("STR_VOUCHER_TOTAL_AMOUNT") + @":</div>\s*<div>[^<]*25", _html);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.PlayerCard.AmountToCompanyB", null } });
      }
    }

    // The cash-out builder hands company B's card deposit voucher the movement CHIP_SALE_CARD_COMPANY_B.
    [Fact]
    public void CashOut_CardDepositToCompanyBPrintsCompanyBsVoucherBody()
    {
      TYPE_SPLITS _splits;
      TYPE_CASH_REDEEM _company_b;
      String _html;

      LoadCenterVoucherParams();
      _splits = new TYPE_SPLITS();
      _splits.company_b = new TYPE_SPLIT_ELEMENT { name = "Cards", header = "", footer = "", cash_out_voucher_title = "Card deposit" };
      _company_b = new TYPE_CASH_REDEEM();
      _company_b.is_deposit = true;
      _company_b.card_deposit = 30m;

      _html = new VoucherCashOutCompanyB(new String[] { "Account 42" }, _splits, _company_b, Bralavia.Enums.CASHIER_MOVEMENT.CHIP_SALE_CARD_COMPANY_B,
                                         OperationCode.CASH_OUT, PrintMode.Preview, null).VoucherHTML;
      Assert.Contains("Card deposit", _html);
      Assert.Contains("30", _html);
      Assert.DoesNotContain("@VOUCHER_CARD_CASH_OUT", _html);
    }

    [Fact]
    public void VoucherBusinessLogic_PicksTheHeaderAndFooterOfTheVoucherTypeAndThePrintFlag()
    {
      String _header;
      String _footer;
      Boolean _print;
      String _env_print;

      // Card vouchers read the texts of the company the card price goes to; an empty text falls back to the
      // plain one. A cash desk open reads the mobile bank deposit texts. The environment's print flag, when
      // set, wins over the general param.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.PlayerCard.AmountToCompanyB", "1" },
        { "Cashier.Voucher.Voucher.A.Header", "Casino A" },
        { "Cashier.Voucher.Voucher.B.Header", "Casino B" },
        { "Cashier.Voucher.Voucher.B.Footer", "" },
        { "Cashier.Voucher.Footer", "Thank you" },
        { "Cashier.Voucher.MobileBank.Deposit.Header", "Deposit" },
        { "Cashier.Voucher.Print", "1" },
      });
      _env_print = Environment.GetEnvironmentVariable("CASHIER_VOUCHER_PRINT");

      try
      {
        Environment.SetEnvironmentVariable("CASHIER_VOUCHER_PRINT", null);
        WELVOLIA.CommonA.VoucherBusinessLogic.GetVoucherInformation(null, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.CardAdd, out _header, out _footer, out _print);

        Assert.Equal("Casino B", _header);
        Assert.Equal("Thank you", _footer);
        Assert.True(_print);

        Environment.SetEnvironmentVariable("CASHIER_VOUCHER_PRINT", "0");
        WELVOLIA.CommonA.VoucherBusinessLogic.GetVoucherInformation(null, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.CashDeskOpen, out _header, out _footer, out _print);

        Assert.Equal("Deposit", _header);
        Assert.Equal("Thank you", _footer);
        Assert.False(_print);
      }
      finally
      {
        Environment.SetEnvironmentVariable("CASHIER_VOUCHER_PRINT", _env_print);
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.PlayerCard.AmountToCompanyB", "0" } });
      }
    }

    [Fact]
    public void OperationVoucherParams_AReloadTakesAChangedTitleAndContentQuestion()
    {
      WELVOLIA.Common.OperationVoucherParams.VoucherParameters _cached;

      LoadCenterVoucherParams();

      // The cache holds a question (title and content) that the parameters no longer have: a center reads none.
      _cached = WELVOLIA.CommonA.OperationVoucherParams.GetDictionary()[OperationCode.NOT_SET];
      _cached.Question = true;
      try
      {
        LoadCenterVoucherParams();

        Assert.False(WELVOLIA.CommonA.OperationVoucherParams.GetDictionary()[OperationCode.NOT_SET].Question);
      }
      finally
      {
        _cached.Question = false;
      }
    }

    [Fact]
    public void VoucherFactory_CreatingAgainAfterAnotherCashierLogsInNamesTheNewCashier()
    {
      VoucherTerminalsRefillFactory _factory;
      Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsRefillDto _information;
      Int64 _session_id = CommonCashierInformation.SessionId;
      Int32 _user_id = CommonCashierInformation.UserId;
      String _user_name = CommonCashierInformation.UserName;
      Int32 _terminal_id = CommonCashierInformation.TerminalId;
      String _terminal_name = CommonCashierInformation.TerminalName;

      LoadCenterVoucherParams();

      // One factory builds a voucher for cashier 41, then, after cashier 42 logs in on the same terminal, another.
      _factory = new VoucherTerminalsRefillFactory();
      try
      {
        CommonCashierInformation.SetCashierInformation(0, 41, "ann", 3, "CASHIER-3");
        _factory.Create(0, PrintMode.Preview, OperationCode.CASHIER_REFILL, CashierVoucherType.TERMINAL_FILLER, null);
        CommonCashierInformation.SetCashierInformation(0, 42, "bob", 3, "CASHIER-3");
        _information = _factory.Create(0, PrintMode.Preview, OperationCode.CASHIER_REFILL, CashierVoucherType.TERMINAL_FILLER, null);

        Assert.Equal(42, _information.CashierInformation.UserInfo.Id);
        Assert.Equal("bob", _information.CashierInformation.UserInfo.Name);
      }
      finally
      {
        CommonCashierInformation.SetCashierInformation(_session_id, _user_id, _user_name, _terminal_id, _terminal_name);
      }
    }

    [Fact]
    public void AutoPrintOfDrawTickets_KnowsAPendingTicketByItsDrawTicketId()
    {
      List<AutoPrintVoucherTickets> _pending;

      _pending = new List<AutoPrintVoucherTickets>();
      _pending.Add(new AutoPrintVoucherTickets(10, 1, AutoPrintConfig.AutoPrintStatus.Pending, "<p>ticket 10</p>"));

      // The same ticket read again (another status or HTML) is already in the list; another ticket is not.
      Assert.Contains(new AutoPrintVoucherTickets(10, 2, AutoPrintConfig.AutoPrintStatus.Printed, ""), _pending);
      Assert.DoesNotContain(new AutoPrintVoucherTickets(11, 1, AutoPrintConfig.AutoPrintStatus.Pending, "<p>ticket 10</p>"), _pending);
      Assert.False(_pending[0].Equals(null));
    }

    // The print program's page size: a Letter page (8.5 x 11 inches) at 600 dpi is 5100 x 6600
    // pixels, the half inch included.
    [Fact]
    public void GhostScriptPageSizeKeepsTheFractionOfAnInch()
    {
      GhostScriptParameter _params = new GhostScriptParameter("doc.pdf", 1, new System.Drawing.Printing.PaperSize("Letter", 850, 1100), "Printer1");

      Assert.Contains("-g5100x6600", _params.GetParametersGSPrint());
    }

    [Fact]
    public void CashDeskClose_CompanyReceiptsPrintTheirOwnShareOfTheServiceCharge()
    {
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      String _html;

      LoadCenterVoucherParams();

      // A session whose service charge of 75 is split: 25 to company A, 50 to company B.
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      _stats.split_a_company_name = "Casino";
      _stats.split_b_company_name = "Cards";
      _stats.service_charge = 75m;
      _stats.service_charge_a = 25m;
      _stats.service_charge_b = 50m;

      _html = new VoucherCashDeskClose(_stats, CashDeskCloseVoucherType.A, PrintMode.Preview, null).VoucherHTML;
      Assert.Matches(Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + @":</div>\s*<div>[^<]*\b25</div>", _html);

      _html = new VoucherCashDeskClose(_stats, CashDeskCloseVoucherType.B, PrintMode.Preview, null).VoucherHTML;
      Assert.Matches(Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_SERVICE_CHARGE") + @":</div>\s*<div>[^<]*\b50</div>", _html);
    }

    [Fact]
    public void CashSummary_PrintsEveryCardAndChequeCurrencyAndNamesTheFilteredShortAndOver()
    {
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      VoucherCurrencyCashSummary.ParametersCurrencyCashSummary _param;
      String _html;

      LoadCenterVoucherParams();

      // A session of 5,000 in cash whose card and cheque payments came in two currencies each.
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      _stats.final_balance = 5000m;
      _stats.currencies_balance = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
      _stats.currencies_balance.Add(new CurrencyIsoType("USD", Bralavia.Enums.CurrencyExchangeType.BANKCARD), 120m);
      _stats.currencies_balance.Add(new CurrencyIsoType("EUR", Bralavia.Enums.CurrencyExchangeType.BANKCARD), 340m);
      _stats.currencies_balance.Add(new CurrencyIsoType("USD", Bralavia.Enums.CurrencyExchangeType.CHECK), 560m);
      _stats.currencies_balance.Add(new CurrencyIsoType("EUR", Bralavia.Enums.CurrencyExchangeType.CHECK), 780m);
      _stats.short_currency = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
      _stats.over_currency = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());

      _html = new VoucherCurrencyCashSummary(_stats, new VoucherCurrencyCashSummary.ParametersCurrencyCashSummary(), new VoucherCashDeskOverview.ParametersCashDeskOverview()).VoucherHTML;
      Assert.Contains("120 USD", _html);
      Assert.Contains("340 EUR", _html);
      Assert.Contains("560 USD", _html);
      Assert.Contains("780 EUR", _html);

      // With short and over shown and the movements filtered, the rows print their names and "---".
      _stats.show_short_over = true;
      _param = new VoucherCurrencyCashSummary.ParametersCurrencyCashSummary();
      _param.IsFilterMovements = true;
      _html = new VoucherCurrencyCashSummary(_stats, _param, new VoucherCashDeskOverview.ParametersCashDeskOverview()).VoucherHTML;
      Assert.DoesNotContain("@SHORT_NAME", _html);
      Assert.DoesNotContain("@OVER_NAME", _html);
      Assert.Contains(Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"), _html);
      Assert.Contains(Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"), _html);
    }

    [Fact]
    public void GamingTableSessionOverview_PrintsTheX01ColumnOfTheSessionSummary()
    {
      GamingTable _table;
      System.Data.DataTable _summary;
      String _html;

      LoadCenterVoucherParams();

      // A table session whose summary holds only the X01 column (no type suffix), its initial amount 250.
      _summary = new System.Data.DataTable();
      _summary.Columns.Add("CONCEPT", typeof(String));
      _summary.Columns.Add("X01", typeof(Decimal));
      _summary.Rows.Add("Initial", 250m);
      _table = new GamingTable();
      _table.GamingTableName = "Blackjack 1";
      _table.CashierSessionSummary = _summary;

      _html = new VoucherGamingTableSessionOverview(_table, PrintMode.Preview, new VoucherGamingTableSessionOverview.ParametersGamingTableSessionOverview()).VoucherHTML;
      Assert.Contains("Blackjack 1", _html);
      Assert.Contains("250", _html);
    }

    [Fact]
    public void CashDeskCloseUnbalanced_ChipsShortWithNothingCollectedPrintsZeroCollected()
    {
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      CurrencyIsoType _chips;
      String _html;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      // A session that expected 500 in casino chips of which nothing was counted: a difference, no collected entry.
      _chips = new CurrencyIsoType("X01", Bralavia.Enums.CurrencyExchangeType.CASINO_CHIP_COLOR);
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      _stats.currencies_balance = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
      _stats.currencies_balance.Add(_chips, 500m);
      _stats.collected = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
      _stats.collected_diff = new SortedDictionary<CurrencyIsoType, Decimal>(new CurrencyIsoType.SortComparer());
      _stats.collected_diff.Add(_chips, -500m);

      _html = new VoucherCashDeskCloseUnbalanced(_stats, PrintMode.Preview, null).VoucherHTML;
      Assert.Contains(Currency.Format(500m, "X01"), _html);
      Assert.Contains(Currency.Format(0m, "X01"), _html);
      Assert.Contains(Currency.Format(-500m, "X01"), _html);
    }

    [Fact]
    public void CageFillOut_PrintsTheSectionOfEveryCurrency()
    {
      CageDenominationsItems.CageDenominationsDictionary _amounts;
      String _html;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      // A fill-out of two notes of 500 pesos and three notes of 100 dollars.
      _amounts = new CageDenominationsItems.CageDenominationsDictionary();
      _amounts.Add("MXN", Bralavia.Enums.CageCurrencyType.Bill, NewCageBills("MXN", 500m, 2));
      _amounts.Add("USD", Bralavia.Enums.CageCurrencyType.Bill, NewCageBills("USD", 100m, 3));

      _html = new VoucherCageFillInFillOutBody(Bralavia.Enums.CASHIER_MOVEMENT.FILLER_OUT, _amounts).VoucherHTML;
      Assert.Contains(((Currency)1000m).ToString(false), _html);
      Assert.Contains(((Currency)300m).ToString(false), _html);
    }

    // One cage entry of bills: Units notes of Denomination.
    private static CageDenominationsItems.CageDenominationsItem NewCageBills(String IsoCode, Decimal Denomination, Int32 Units)
    {
      CageDenominationsItems.CageDenominationsItem _item;

      _item = new CageDenominationsItems.CageDenominationsItem();
      _item.ItemAmounts = new System.Data.DataTable();
      _item.ItemAmounts.Columns.Add("ISO_CODE", typeof(String));
      _item.ItemAmounts.Columns.Add("DENOMINATION", typeof(Decimal));
      _item.ItemAmounts.Columns.Add("CURRENCY_TYPE", typeof(String));
      _item.ItemAmounts.Columns.Add("UN", typeof(Int32));
      _item.ItemAmounts.Columns.Add("TOTAL", typeof(Decimal));
      _item.ItemAmounts.Rows.Add(IsoCode, Denomination, Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL"), Units, Denomination * Units);
      _item.TotalUnits = Units;
      _item.TotalAmount = Denomination * Units;

      return _item;
    }

    [Fact]
    public void CashDeskOverview_TakesTheTicketHandpayCancellationsOffTheHandpayTotal()
    {
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      String _overview;

      LoadCenterVoucherParams();

      // Outside gaming hall mode: 100 of handpays and 40 paid by ticket, 10 of handpays and 5 of ticket
      // handpays cancelled (the cancellation row shows 15): 125 in all.
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      _stats.handpay_payment = 100m;
      _stats.handpay_ticket_payment_gross_amount = 40m;
      _stats.handpay_canceled = 10m;
      _stats.handpay_ticket_payment_gross_amount_cancelation = 5m;
      _overview = new VoucherCashDeskOverview(_stats, PrintMode.Preview, new VoucherCashDeskOverview.ParametersCashDeskOverview(), null).VoucherHTML;

      Assert.Matches("<div>[^<]*\\b15</div>\\s*<div>[^<]*\\b125</div>", _overview);
    }

    [Fact]
    public void CashDeskOverview_OfTheTitoSystemUserHidesTheCashOverRowOutsideTitoMode()
    {
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;
      VoucherCashDeskOverview.ParametersCashDeskOverview _params;
      String _overview;

      LoadCenterVoucherParams();

      // The TITO system user's session outside TITO mode, with a cash over of 777.
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      _stats.total_cash_in = 5000m;
      _stats.total_cash_over = 777m;
      _stats.final_balance = 5000m;
      _params = new VoucherCashDeskOverview.ParametersCashDeskOverview();
      _params.UserType = Bralavia.Enums.GU_USER_TYPE.SYS_TITO;
      _overview = new VoucherCashDeskOverview(_stats, PrintMode.Preview, _params, null).VoucherHTML;

      Assert.Matches("<div class=\"hidden\">\\s*<div></div>\\s*<div>[^<]*777[^<]*</div>\\s*</div>", _overview);
    }

    [Fact]
    public void CashDeskOpen_PrintsAForeignCurrencysBalanceWithItsIsoCode()
    {
      String _html;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      // A cash desk opened with 500 dollars.
      _html = new VoucherCashDeskOpenBody(Bralavia.Enums.CASHIER_MOVEMENT.OPEN_SESSION, new CurrencyIsoType("USD", Bralavia.Enums.CurrencyExchangeType.CURRENCY), 0m, 500m).VoucherHTML;
      Assert.Contains(Currency.Format(500m, "USD"), _html);
    }

    [Fact]
    public void Reception_PaidInAForeignCurrencyPrintsItsEquivalentInNationalCurrency()
    {
      CurrencyExchangeResult _exchange;
      String _html;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      // An entrance of 10 dollars at 18.5 pesos the dollar.
      _exchange = new CurrencyExchangeResult();
      _exchange.InCurrencyCode = "USD";
      _exchange.InAmount = 10m;
      _exchange.ChangeRate = 18.5m;
      _exchange.GrossAmount = 185m;
      _exchange.WasForeingCurrency = true;

      _html = new VoucherReception(new String[] { "Account 42" }, CashierVoucherType.Entrance, 42, new Currency[] { 10m, 10m, 0m }, _exchange, "", 1, PrintMode.Preview, null).VoucherHTML;
      Assert.Contains(Resource.String("STR_FRM_AMOUNT_INPUT_EQUALS") + "</td><td align=\"right\" >" + Currency.Format(185m, "MXN"), _html);
    }

    [Fact]
    public void PinPadCardPayment_InAForeignCurrencyTotalsItsEquivalentInNationalCurrency()
    {
      CurrencyExchangeResult _exchange;
      WELVOLIA.Common.PinPad.PinPadOutput _output;
      Type _voucher_type;
      String _html;

      LoadCenterVoucherParams();
      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      // A card payment of 10 dollars at 18.5 pesos the dollar, through a Banorte pin pad.
      _exchange = new CurrencyExchangeResult();
      _exchange.InCurrencyCode = "USD";
      _exchange.InAmount = 10m;
      _exchange.ChangeRate = 18.5m;
      _exchange.GrossAmount = 185m;
      _exchange.WasForeingCurrency = true;
      _output = new WELVOLIA.Common.PinPad.PinPadOutput();
      _output.PinPadTransaction.PinPadType = "BANORTE";
      _output.ExpirationDate = "2612";

      // The receipt's class is internal to the library.
      _voucher_type = typeof(CurrencyExchangeResult).Assembly.GetType("WELVOLIA.Common.VoucherCardAddPinPadTransaction");
      _html = ((WELVOLIA.CommonA.Voucher)Activator.CreateInstance(_voucher_type, new Object[] { _exchange, "MXN", PrintMode.Preview, false, _output, null,
                                                                                                 Enum.ToObject(_voucher_type.GetNestedType("VoucherPinPadCopyType"), 0) })).VoucherHTML;
      Assert.Contains("<div>" + Currency.Format(185m, "MXN") + "</div>", _html);
    }
  }
}
