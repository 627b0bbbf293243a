/*
 * Builds the HTML voucher that summarises one cashier session. The constructor loads one of three
 * templates and fills its @-placeholders in two passes. The first pass, LoadVoucherResources or
 * LoadVoucherResourcesB, writes the captions; the second, CashDeskOverview or CashDeskOverviewB,
 * writes the amounts. Both passes read the same session statistics and the same
 * ParametersCashDeskOverview. General parameters, the voucher mode and the TITO flags decide
 * whether each row gets a caption, an amount, an empty string or the 'hidden' class. Some
 * placeholders are replaced with whole HTML fragments built here, or with the HTML of nested
 * currency vouchers.
 */
namespace WELVOLIA.Common
{
  using Cashier_TYPE_CASHIER_SESSION_STATS = WELVOLIA.Common.Cashier.TYPE_CASHIER_SESSION_STATS;
  using System;
  using System.Text;
  using System.Data.SqlClient;
  using System.Data.SqlTypes;
  using System.Drawing;

  /// <summary>
  /// Voucher with the overview of a cash desk session
  /// </summary>  
  public class VoucherCashDeskOverview : Voucher
  {

    /// <summary>
    /// Options object passed to both passes; every field is public and mutable, and the constructor
    /// below fills defaults, so callers set only what differs.
    /// </summary>
    public class ParametersCashDeskOverview
    {
      /// <summary>
      /// When true, the expiration rows and the acceptor deposits amount are blanked,
      /// STR_FROM_CASHIER_HIDDEN becomes 'hidden', and the mobile bank deposits row is hidden.
      /// </summary>
      public Boolean FromCashier;
      public Boolean WithLiabilities;
      /// <summary>
      /// When true, the balance section shows "---" instead of amounts, the pending colour is
      /// suppressed, and the flag is forwarded to the nested currency vouchers.
      /// </summary>
      public Boolean IsFilterMovements;
      /// <summary>
      /// Read only by TitoTicketsHTML, after a cast to Int32; a value of zero lets the paid-expired
      /// and swap-chips rows be emitted.
      /// </summary>
      public Int64 CashierSessionId;
      /// <summary>
      /// Written into the body style through ColorTranslator.ToHtml by both CashDeskOverview and
      /// CashDeskOverviewB; the constructor leaves it at the default Color.
      /// </summary>
      public Color BackColor;

      // User type, useful only when closing a cashier session in TITO environment.
      public GU_USER_TYPE UserType;

      // Hide the chips sales concepts and currencies exchange concepts.
      public Boolean HideChipsAndCurrenciesConcepts;

      /// <summary>
      /// ISO code used to build the CurrencyIsoType key that looks up the short and over amounts in
      /// the session dictionaries; it is also passed to the nested cash summary.
      /// </summary>
      public String CurrencyIsoCode;

      // Type cash desk view, let us show one column or two columns A and B
      public VoucherCashDeskView CashDeskView;
      /// <summary>
      /// Only ShowBoth is tested, in LoadVoucherResourcesB, where it appends the company B caption
      /// to the cash balance title.
      /// </summary>
      public ModeCashSummary ModeSummary;

      /// <summary>
      /// Sets the defaults: every flag false, session id zero, no assigned user type, and the
      /// default view and summary mode.
      /// </summary>
      public ParametersCashDeskOverview()
      {
        FromCashier = false;
        WithLiabilities = false;
        IsFilterMovements = false;
        CashierSessionId = 0;
        UserType = GU_USER_TYPE.NOT_ASSIGNED;
        HideChipsAndCurrenciesConcepts = false;
        // Reads the national currency each time a parameters object is created, so an unchanged
        // object summarises the national currency.
        CurrencyIsoCode = CurrencyExchange.GetNationalCurrency();
        CashDeskView = VoucherCashDeskView.ShowDefault;
        ModeSummary = ModeCashSummary.ShowDefault;
      } // ParametersCashDeskOverview
    } // ParametersCashDeskOverview

    #region Public Methods

    /// <summary>
    /// Creates an instance of the VoucherCashDeskOverview class
    /// </summary>
    public VoucherCashDeskOverview(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                   PrintMode Mode,
                                   ParametersCashDeskOverview ParametersOverview,
                                   SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      // The company B view loads its own template, fills only the B captions and amounts, and
      // returns early, so none of the general resources below run for it.
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowCompanyB)
      {
        LoadVoucher("VoucherCurrencyCashSummaryB");
        LoadVoucherResourcesB(CashierSessionStats, ParametersOverview);
        CashDeskOverviewB(CashierSessionStats, ParametersOverview);
        return;
      }

      // Gaming hall mode swaps in a template that also carries the refill and collect placeholders
      // filled at the end of LoadVoucherResources.
      if (Misc.IsGamingHallMode())
      {
        LoadVoucher("VoucherGamingHallCashDeskOverview");
      }
      else
      {
        LoadVoucher("VoucherCashDeskOverview");
      }

      // Captions are written before amounts. Both methods replace placeholders in the same
      // template, and some captions inject HTML whose own placeholders, such as
      // @VOUCHER_CHIPS_SALE_REGISTER, are filled later by CashDeskOverview.
      LoadVoucherResources(CashierSessionStats, ParametersOverview);
      CashDeskOverview(CashierSessionStats, ParametersOverview);
    }

    /// <summary>
    /// Writes every caption and visibility class of the default and company A templates. Each row
    /// either gets a label or has both its STR_ and value placeholders emptied, depending on
    /// general parameters, voucher mode, TITO mode and whether the session has a non-zero amount
    /// for that concept.
    /// </summary>
    private void LoadVoucherResources(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats, ParametersCashDeskOverview ParametersOverview)
    {
      String _resource;
      String _resource_cards;
      String _resource_deposits;
      Int32 _voucher_mode;
      Boolean _show_title_movements;
      Boolean _tito_mode;
      Boolean _mico2_mode;
      Boolean _enabled_total_mobile_bank;
      Boolean _restar_shortfall_mb;
      VoucherCurrencyCashSummary.ParametersCurrencyCashSummary _param;

      // The voucher mode is compared with 8 and 16 below; any other value takes the default
      // labels.
      _voucher_mode = Misc.GetVoucherMode();
      _enabled_total_mobile_bank = false;

      _show_title_movements = GeneralParam.GetBoolean("Cashier", "Summary.ShowOthersOutputs", false);
      _tito_mode = TITO.Utils.IsTitoMode();
      _mico2_mode = TITO.Utils.IsMico2();

      // Mobile bank totals are shown unless the user type is a gaming table or system user. In
      // TITO mode they are also hidden for plain USER sessions unless Mico2 is active; for
      // example, TITO without Mico2 and a USER session gives false.
      _enabled_total_mobile_bank = ParametersOverview.UserType != GU_USER_TYPE.SYS_GAMING_TABLE
                                    && ParametersOverview.UserType != GU_USER_TYPE.SYS_SYSTEM
                                    && (!_tito_mode || ParametersOverview.UserType != GU_USER_TYPE.USER || _mico2_mode);

      // This option only chooses between the shortfall and plain cash-over captions further down.
      _restar_shortfall_mb = MobileBank.GP_GetRegisterShortfallOnDeposit();

      // Only three options are copied into the nested summary's own parameters; the whole overview
      // parameters object is passed alongside.
      _param = new VoucherCurrencyCashSummary.ParametersCurrencyCashSummary();
      _param.HideChipsAndCurrenciesConcepts = ParametersOverview.HideChipsAndCurrenciesConcepts;
      _param.IsFilterMovements = ParametersOverview.IsFilterMovements;
      _param.CurrencyIsoCode = ParametersOverview.CurrencyIsoCode;

      // The currency cash summary is rendered as a separate voucher, and only its finished HTML is
      // used here.
      _resource = new VoucherCurrencyCashSummary(CashierSessionStats, _param, ParametersOverview).VoucherHTML;

      // The nested HTML is spliced in before any other substitution, so captions written later
      // also reach placeholders inside it.
      this.VoucherHTML = this.VoucherHTML.Replace("@STR_VOUCHER_CASH_DESK_CASH_SUMMARY", _resource);

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN");
      AddString("STR_VOUCHER_ENTRIES_TITLE", _resource);
      // When the stats carry no company A name, both split names are taken from the split
      // configuration; an empty company B name then falls back to a resource string.
      if (String.IsNullOrEmpty(CashierSessionStats.split_a_name))
      {
        TYPE_SPLITS _split_parameters;

        Split.ReadSplitParameters(out _split_parameters);
        CashierSessionStats.split_a_name = _split_parameters.company_a.name;
        CashierSessionStats.split_b_name = _split_parameters.company_b.name;
      }
      if (String.IsNullOrEmpty(CashierSessionStats.split_b_name))
      {
        CashierSessionStats.split_b_name = Resource.String("STR_COMPANY_B_CONCEPT_CONFIG");
      }
      // The company B rows are hidden only when split B is disabled and the session has neither B
      // inputs nor B refunds; any B movement keeps them visible.
      AddString("STR_SPLIT_B_HIDDEN", (!CashierSessionStats.split_enabled_b
                                      && CashierSessionStats.b_total_in == 0
                                      && CashierSessionStats.b_total_dev == 0)
                                      ? "hidden" : "");

      // No_Sale_Withdraw
      _resource = _voucher_mode == 8
                      ? Resource.String("STR_SPLIT_A_NAME")
                      : CashierSessionStats.split_a_name;
      // Mode 8 shows the fixed STR_SPLIT_A_NAME resource as the inputs caption; every other mode
      // shows the configured company A name.
      AddString("STR_VOUCHER_INPUTS", _resource);

      // Only the default view shows company B inside this voucher; any other view blanks both the
      // B input and B refund rows, captions and values.
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        _resource = CashierSessionStats.split_b_name;
        AddString("STR_VOUCHER_B_TOTAL_IN", _resource);
      }
      else // CashDeskView == VoucherCashDeskView.ShowCompanyA
      {
        AddString("VOUCHER_B_TOTAL_IN", "");
        AddString("STR_VOUCHER_B_TOTAL_IN", "");
        AddString("VOUCHER_B_TOTAL_REFUND", "");
        AddString("STR_VOUCHER_B_TOTAL_REFUND", "");
      }

      // TV voucher mode shows draw participation and drops the card usage, commission, encode and
      // print rows; the other modes do the reverse.
      if (Misc.IsVoucherModeTV())
      {
        AddString("STR_PARTICIPATION_IN_DRAW", Resource.String("STR_FRM_CASH_DESK_DRAW_PARTICIPATION_TITLE"));
        AddString("STR_VOUCHER_CARD_USAGE", "");
        AddString("STR_VOUCHER_COMMISSIONS", "");
        AddString("STR_VOUCHER_CARD_ENCODE", "");
        AddString("STR_VOUCHER_CARD_PRINT", "");
      }
      else
      {
        _resource = Misc.GetCardPlayerConceptName();
        AddString("STR_VOUCHER_CARD_USAGE", _resource);

        _resource = Resource.String("STR_CARD_ENCODE");
        AddString("STR_VOUCHER_CARD_ENCODE", _resource);

        _resource = Resource.String("STR_CARD_PRINT");
        AddString("STR_VOUCHER_CARD_PRINT", _resource);

        _resource = Resource.String("STR_UC_BANK_COMMISSION");
        AddString("STR_VOUCHER_COMMISSIONS", _resource);

        AddString("STR_PARTICIPATION_IN_DRAW", "");
        AddString("VOUCHER_PARTICIPATION_IN_DRAW", "");
      }

      _resource = Resource.String("STR_FRM_LAST_MOVEMENTS_SERVICE_CHARGE");
      AddString("STR_VOUCHER_SERVICE_CHARGE", _resource);

      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_ENTRIES", _resource);

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT");
      AddString("STR_VOUCHER_EXITS_TITLE", _resource);

      // Each prize tax caption appears only when its amount is positive, so a zero or negative tax
      // leaves the row unlabelled.
      if (CashierSessionStats.prize_taxes_1 > 0)
      {
        AddString("STR_VOUCHER_TOTAL_TAX_1", CashierSessionStats.prize_taxes_1_name);
      }
      else
      {
        AddString("STR_VOUCHER_TOTAL_TAX_1", String.Empty);
      }

      if (CashierSessionStats.prize_taxes_2 > 0)
      {
        AddString("STR_VOUCHER_TOTAL_TAX_2", CashierSessionStats.prize_taxes_2_name);
      }
      else
      {
        AddString("STR_VOUCHER_TOTAL_TAX_2", String.Empty);
      }

      if (CashierSessionStats.prize_taxes_3 > 0)
      {
        AddString("STR_VOUCHER_TOTAL_TAX_3", CashierSessionStats.prize_taxes_3_name);
      }
      else
      {
        AddString("STR_VOUCHER_TOTAL_TAX_3", String.Empty);
      }

      if (_voucher_mode == 8)
      {
        // No_Sale_Withdraw
        _resource = Resource.String("STR_CUSTOMER_WITHDRAWALS");
        // In mode 8 the refund card usage row is emptied, because CashDeskOverview folds that
        // amount into the refund charges value.
        AddString("STR_VOUCHER_REFUND_CARD_USAGE", String.Empty);

      }
      else if (_voucher_mode == 16)
      {
        // Payout by voucher
        // Use GP to obtain the Kind of Payment.
        _resource = GeneralParam.GetString("Cashier.Voucher.Mode.02", "Refund.Label", String.Empty);
        // Mode 16 takes the refund caption from a general parameter; when it is unset the caption
        // is an empty string.
        AddString("STR_VOUCHER_REFUND_CARD_USAGE", Misc.GetCardPlayerConceptName());
      }
      else
      {
        // Default mode
        _resource = CashierSessionStats.split_a_name;
        // In the default mode the refund caption is the company A name, and card usage refunds
        // keep their own row.
        AddString("STR_VOUCHER_REFUND_CARD_USAGE", Misc.GetCardPlayerConceptName());
      }
      AddString("STR_VOUCHER_REFUND_CHARGES", _resource);

      _resource = CashierSessionStats.split_b_name;
      AddString("STR_VOUCHER_B_TOTAL_REFUND", _resource);

      _resource = Resource.String("STR_FRM_CASH_DESK_PRIZE_PAYED");
      AddString("STR_VOUCHER_TOTAL_PRIZES", _resource);

      // The custody return row is shown while tax custody is enabled, or when the session still
      // holds a positive return amount after it was disabled.
      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody_return > 0)
      {
        _resource = Misc.TaxCustodyRefundName();
        AddString("STR_TAX_CUSTODY_RETURN", _resource);
      }
      else   // Display VOUCHER_TAX_CUSTODY_RETURN and STR_TAX_CUSTODY_RETURN hidden
      {
        AddString("STR_TAX_CUSTODY_RETURN", "");
        AddString("VOUCHER_TAX_CUSTODY_RETURN", "");
      }

      _resource = Resource.String("STR_FRM_LAST_MOVEMENTS_DECIMAL_ROUNDING");
      AddString("STR_VOUCHER_DECIMAL_ROUNDING", _resource);

      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_OUTPUTS", _resource);

      _resource = (Misc.IsVoucherModeTV())
                  ? Resource.String("STR_PRIZES_GROSS")
                  : Resource.String("STR_UC_BANK_PRIZES");
      AddString("STR_VOUCHER_PRIZES", _resource);

      // RAFFLE: By configuration the prizes coupon is gross or net
      if (Misc.IsVoucherModeTV()
          || (CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(Cashier_Draw_Configuration.Draw_00)
          && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00)))
      {
        // The raffle payment caption is used in TV mode, or when draw 00 is enabled and pays cash
        // prizes; otherwise the gross prizes caption is empty.
        _resource = Resource.String("STR_RAFFLE_PRICE_PAYMENT");
      }
      else
      {
        _resource = "";
      }
      AddString("STR_VOUCHER_GROSS_PRIZES", _resource);


      _resource = Resource.String("STR_UC_BANK_TAXES");
      AddString("STR_VOUCHER_TAXES", _resource);

      _resource = Resource.String("STR_UC_BANK_TAX_RETURNING_ON_PRIZE_COUPON");
      AddString("STR_VOUCHER_ROUNDING", _resource);

      _resource = Resource.String("STR_FRM_CASH_DESK_PRIZE_PAYED");
      AddString("STR_VOUCHER_TOTAL_PRIZES", _resource);

      _resource = CashierSessionStats.prize_taxes_1_name;
      AddString("STR_VOUCHER_TAX_ON_PRIZE_1", _resource);

      _resource = CashierSessionStats.prize_taxes_2_name;
      AddString("STR_VOUCHER_TAX_ON_PRIZE_2", _resource);

      // The cash-in tax row stays visible if the tax is configured or any amount was recorded for
      // split 1, and its name comes from a general parameter with a resource default.
      if (GeneralParam.GetBoolean("Cashier", "CashInTax.Enabled") || CashierSessionStats.cash_in_tax_split1 > 0)
      {
        _resource = GeneralParam.GetString("Cashier", "CashInTax.Name", Resource.String("STR_MOVEMENT_TYPE_CASH_IN_TAX"));
        AddString("STR_VOUCHER_CASH_IN_TAX", _resource);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_IN_TAX", "");
        AddString("VOUCHER_CASH_IN_TAX", "");
      }

      // Tax provisions are always blanked in this voucher.
      AddString("STR_VOUCHER_TAX_PROVISIONS", "");
      AddString("VOUCHER_TAX_PROVISIONS", "");

      // The custody row is shown while custody is enabled, or while the session has any custody or
      // custody return amount.
      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody > 0 || CashierSessionStats.tax_custody_return > 0)
      {
        _resource = Misc.TaxCustodyName();
        AddString("STR_VOUCHER_CUSTODY", _resource);
      }
      else
      {
        AddString("STR_VOUCHER_CUSTODY", "");
        AddString("VOUCHER_CUSTODY", "");
      }

      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_TAXES", _resource);

      if (_voucher_mode == 8)
      {
        // No_Sale_Withdraw
        _resource = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
        AddString("STR_ORDER_PAYMENT", Resource.String("STR_UC_BANK_CHECK_PAYMENTS"));
        AddString("STR_BANK_CARD_OPERATION", Resource.String("STR_UC_BANK_CREDIT_CARD_PAYMENT"));
        // In mode 8 the result section also shows payment orders and the sum of bank card and bank
        // card cash advance amounts; the other modes blank these four placeholders.
        AddCurrency("ORDER_PAYMENT_VALUE", CashierSessionStats.payment_orders);
        AddCurrency("BANK_CARD_OPERATION_VALUE", (Currency)CashierSessionStats.total_bank_card + (Currency)CashierSessionStats.total_cash_advance_bank_card);
      }
      else
      {
        _resource = Resource.String("STR_UC_BANK_TOTAL");
        AddString("STR_ORDER_PAYMENT", String.Empty);
        AddString("STR_BANK_CARD_OPERATION", String.Empty);
        AddString("ORDER_PAYMENT_VALUE", String.Empty);
        AddString("BANK_CARD_OPERATION_VALUE", String.Empty);
      }

      // The result caption is the net balance resource in mode 8 and the plain total resource
      // otherwise.
      AddString("STR_VOUCHER_CASH_DESK_RESULT", _resource);

      _resource = Resource.String("STR_UC_BANK_HANDPAYS");
      AddString("STR_VOUCHER_HANDPAYS_TITLE", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_HANDPAY_005");
      AddString("STR_VOUCHER_HANDPAYS", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_HANDPAY_014");
      AddString("STR_VOUCHER_CANCELLATION_HANDPAYS", _resource);

      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_HANDPAYS", _resource);

      _resource = Resource.String("STR_UC_BANK_PROMOTION_REDEEMABLE");
      AddString("STR_VOUCHER_PROMO_RE", _resource);

      _resource = Resource.String("STR_UC_BANK_PROMOTION_NON_REDEEMABLE");
      AddString("STR_VOUCHER_PROMO_NR", _resource);

      _resource = Resource.String("STR_UC_BANK_NRE_TO_RE");
      AddString("STR_VOUCHER_NR_TO_RE", _resource);

      _resource = Resource.String("STR_UC_BANK_CANCEL_PROMOTION_REDEEMABLE");
      AddString("STR_VOUCHER_CANCEL_PROMO_RE", _resource);

      _resource = Resource.String("STR_UC_BANK_CANCEL_PROMOTION_NON_REDEEMABLE");
      AddString("STR_VOUCHER_CANCEL_PROMO_NR", _resource);

      _resource = Resource.String("STR_UC_BANK_CANCEL_PROMOTION_NON_REDEEMABLE");
      AddString("STR_VOUCHER_TOTAL_PRIZES", _resource);

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_DEPOSIT");
      AddString("STR_VOUCHER_DEPOSITS", _resource);

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_WITHDRAW");
      AddString("STR_VOUCHER_WITHDRAW", _resource);

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN");
      AddString("STR_VOUCHER_ENTRIES_TITLE", _resource);

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT");
      AddString("STR_VOUCHER_EXITS_TITLE", _resource);

      // The external kiosk title appears only when that general parameter holds exactly "1".
      if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
      {
        _resource = Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK");
        AddString("STR_VOUCHER_TITLE_EXTERNAL_KIOSK", _resource);
      }
      else
      {
        AddString("STR_VOUCHER_TITLE_EXTERNAL_KIOSK", "");
      }

      _resource = Resource.String("STR_UC_BANK_CHECK_PAYMENTS");
      AddString("STR_VOUCHER_CHECK_PAYMENTS", _resource);

      _resource = Resource.String("STR_UC_BANK_CREDIT_CARD_PAYMENT");
      AddString("STR_VOUCHER_CREDIT_CARD_RECHARGES", _resource);

      // In TV mode the check recharges row is hidden when checks, check cash advances and their
      // commissions sum to zero. Outside TV mode the row is always labelled.
      if (Misc.IsVoucherModeTV()
          && CashierSessionStats.total_check + CashierSessionStats.cash_advance_check + CashierSessionStats.cash_advance_check_comissions == 0)
      {
        AddString("STR_VOUCHER_CHECK_RECHARGES", "");
        AddString("VOUCHER_CHECK_RECHARGES", "");
      }
      else
      {
        AddString("STR_VOUCHER_CHECK_RECHARGES", Resource.String("STR_UC_BANK_CHECK_RECHARGE"));
      }

      // Same rule for currency exchanges: hidden only in TV mode with a zero exchange total.
      if (Misc.IsVoucherModeTV()
          && CashierSessionStats.total_currency_exchange == 0)
      {
        AddString("STR_VOUCHER_CURRENCY_EXCHANGES", "");
        AddString("VOUCHER_CURRENCY_EXCHANGES", "");
      }
      else
      {
        AddString("STR_VOUCHER_CURRENCY_EXCHANGES", Resource.String("STR_CURRENCY_EXCHANGE"));
      }

      if (Misc.IsMultiCurrencyExchangeEnabled())
      {
        _resource = Resource.String("STR_VOUCHER_MULTI_EXCHANGE_DEVOLUTION");
        AddString("STR_VOUCHER_DEVOLUTION_EXCHANGE", _resource);
      }
      else
      {
        AddString("STR_VOUCHER_DEVOLUTION_EXCHANGE", "");
      }

      //
      // C2GO
      // 
      if (Misc.IsOpenCloseLoopEnabled() || CashierSessionStats.c2go_total_recharge_plus_withdraw != 0)
      {
        // The C2GO block stays visible when open/close loop is enabled or the session has any C2GO
        // recharge or withdraw movement; the same test then chooses its name, defaulting to
        // Card2Go.
        _resource = "";
      }
      else
      {
        _resource = "hidden";
      }
      AddString("STR_VOUCHER_C2GO_VISIBLE", _resource);

      if (Misc.IsOpenCloseLoopEnabled() || CashierSessionStats.c2go_total_recharge_plus_withdraw != 0)
      {
        _resource = GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
      }
      else
      {
        _resource = "";
      }
      AddString("STR_VOUCHER_C2GO", _resource);

      if ((GeneralParam.GetBoolean("GamingTables", "Cashier.RegisterChipSaleAtTableEnabled") || CashierSessionStats.chips_sale_register_total > 0))
      {
        // The whole chip sale register row is injected as HTML. Its @VOUCHER_CHIPS_SALE_REGISTER
        // token is filled later by CashDeskOverview, so this must run first.
        _resource = "<tr>";
        _resource += "<td class='left'>";
        _resource += Resource.String("STR_VOUCHER_CHIP_SALE_REGISTER") + "</td>";
        _resource += "<td class='middle'>";
        _resource += "<td class='right'>";
        _resource += "@VOUCHER_CHIPS_SALE_REGISTER</td>";
        _resource += "</tr>";
        _resource += "<tr><td class='separator' colspan='2'>&#32;</td></tr>";
        SetParameterValue("@STR_VOUCHER_CHIPS_SALE_REGISTER", _resource);
      }
      else
      {
        AddString("STR_VOUCHER_CHIPS_SALE_REGISTER", "");
        AddString("VOUCHER_CHIPS_SALE_REGISTER", "");
      }

      _resource = Resource.String("STR_UC_BANK_REDEEMABLE_CASH_IN");
      AddString("STR_VOUCHER_POINTS_AS_CASHIN", _resource);

      if (Misc.IsCreditLineEnabled())
      {
        _resource = Resource.String("STR_CREDIT_LINE_MARKER_VOUCHER");
        AddString("STR_VOUCHER_CREDIT_LINE_MARKER", _resource);
      }
      else
      {
        AddString("STR_VOUCHER_CREDIT_LINE_MARKER", "");
      }

      // The national balance caption is reversed from the result caption: mode 8 shows the total
      // cash movement resource, the other modes show the net balance resource.
      if (_voucher_mode == 8)
      {
        _resource = Resource.String("STR_UC_BANK_TOTAL_CASH_MOVEMENT");
      }
      else
      {
        _resource = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
      }

      AddString("STR_VOUCHER_NATIONAL_BALANCE", _resource);

      CurrencyIsoType _national_currency = new CurrencyIsoType();
      _national_currency.IsoCode = ParametersOverview.CurrencyIsoCode;
      _national_currency.Type = CurrencyExchangeType.CURRENCY;

      if (!CashierSessionStats.show_short_over)
      {
        AddString("STR_VOUCHER_COLLECTED_NATIONAL_BALANCE", "");
        AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", "");
        AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", "");
      }

      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED");
      AddString("STR_VOUCHER_COLLECTED_NATIONAL_BALANCE", _resource);

      // Sessions opened from the cashier skip the expiration block entirely; the amounts are
      // blanked again in CashDeskOverview.
      if (ParametersOverview.FromCashier)
      {
        AddString("STR_VOUCHER_EXPIRATIONS_TITLE", "");
        AddString("STR_VOUCHER_EXPIRATION_DEV", "");
        AddString("STR_VOUCHER_EXPIRATION_PRIZE", "");
        AddString("STR_VOUCHER_EXPIRATION_NR", "");
      }
      else
      {
        _resource = Resource.String("STR_UC_BANK_EXPIRATION");
        AddString("STR_VOUCHER_EXPIRATIONS_TITLE", _resource);

        // TITO without Mico2 labels expirations as ticket types and writes their amounts here;
        // otherwise only captions are set, and CashDeskOverview writes amounts from different
        // stats fields.
        if (_tito_mode && !_mico2_mode)
        {
          _resource = Resource.String("STR_VOUCHER_TITO_TICKET_REDEEMABLE");
          AddString("STR_VOUCHER_EXPIRATION_DEV", _resource);
          AddCurrency("VOUCHER_EXPIRATION_DEV", CashierSessionStats.tickets_expired_redeemable);

          _resource = Resource.String("STR_VOUCHER_TITO_TICKET_PROMO_REDEEMABLE");
          AddString("STR_VOUCHER_EXPIRATION_PRIZE", _resource);
          AddCurrency("VOUCHER_EXPIRATION_PRIZE", CashierSessionStats.tickets_expired_promo_redeemable);

          _resource = Resource.String("STR_VOUCHER_TITO_TICKET_PLAYABLE");
          AddString("STR_VOUCHER_EXPIRATION_NR", _resource);
          AddCurrency("VOUCHER_EXPIRATION_NR", CashierSessionStats.tickets_expired_promo_no_redeemable);
        }
        else
        {
          _resource = Resource.String("STR_UC_BANK_EXPIRED_REDEEMABLE_REFUND");
          AddString("STR_VOUCHER_EXPIRATION_DEV", _resource);

          _resource = Resource.String("STR_UC_BANK_EXPIRED_REDEEMABLE_WINNINGS");
          AddString("STR_VOUCHER_EXPIRATION_PRIZE", _resource);

          _resource = Resource.String("STR_UC_BANK_EXPIRED_NON_REDEEMABLE");
          AddString("STR_VOUCHER_EXPIRATION_NR", _resource);
        }
      }

      if (_tito_mode && !_mico2_mode)
      {
        // In TITO mode the cash-over label uses the same cash-over caption as cashier sessions.
        _resource_cards = _restar_shortfall_mb ? Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL")
                          : Resource.String("STR_VOUCHER_CASH_OVER");
        // In TITO mode without Mico2 the user type is ignored, and the pending and deposits
        // captions refer to stacker pending and collected amounts.
        _resource = Resource.String("STR_VOUCHER_STACKER_PENDING");
        _resource_deposits = Resource.String("STR_VOUCHER_STACKER_COLLECTED");
      }
      else
      {
        // Outside TITO, the pending, cash-over and deposits captions depend on who owns the
        // session. Acceptor and promobox sessions get no cash-over caption, and any unlisted user
        // type gets no captions at all.
        switch (ParametersOverview.UserType)
        {
          case GU_USER_TYPE.NOT_ASSIGNED:
            _resource = Resource.String("STR_VOUCHER_BACKORDERED");
            _resource_deposits = Resource.String("STR_VOUCHER_COLLECTED_MB_ACCEPTOR");
            _resource_cards = _restar_shortfall_mb ? Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL")
                              : Resource.String("STR_VOUCHER_CASH_OVER");
            break;

          case GU_USER_TYPE.USER:
          case GU_USER_TYPE.SYS_REDEMPTION:
            _resource = Resource.String("STR_UC_BANK_PENDING_AMOUNT");
            _resource_deposits = Resource.String("STR_VOUCHER_COLLECTED_MB");
            _resource_cards = _restar_shortfall_mb ? Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL")
                              : Resource.String("STR_VOUCHER_CASH_OVER");
            break;

          case GU_USER_TYPE.SYS_ACCEPTOR:
          case GU_USER_TYPE.SYS_PROMOBOX:
            _resource = Resource.String("STR_VOUCHER_PENDING_ACCEPTORS");
            _resource_deposits = Resource.String("STR_UC_BANK_COLLECTED_ACCEPTORS");
            _resource_cards = "";
            break;

          default:
            _resource = "";
            _resource_deposits = "";
            _resource_cards = "";
            break;
        } // switch()
      }
      // The three captions are written after either branch, so every path must assign all three
      // variables.
      AddString("STR_VOUCHER_PENDING_AMOUNT", _resource);
      AddString("STR_VOUCHER_CASH_OVER", _resource_cards);
      AddString("STR_VOUCHER_ACCEPTORS_DEPOSITS", _resource_deposits);

      // The kiosk balance row and amount are written here, not in CashDeskOverview, and again
      // require the parameter to be exactly "1".
      if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
      {
        AddString("STR_BALANCE_TITLE_EXTERNAL_KIOSK", Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK"));
        AddCurrency("BALANCE_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
      }
      else
      {
        AddString("STR_BALANCE_TITLE_EXTERNAL_KIOSK", "");
        AddString("BALANCE_TOTAL_EXTERNAL_KIOSK", "");
      }

      // The cash advance row shows while the feature is enabled or the session has a positive
      // amount. TV mode still hides it when the amount is exactly zero.
      if (CurrencyExchange.IsCashAdvanceEnabled() || CashierSessionStats.total_cash_advance.SqlMoney > 0)
      {
        if (Misc.IsVoucherModeTV() && CashierSessionStats.total_cash_advance.SqlMoney == 0)
        {
          AddString("STR_VOUCHER_CASH_ADVANCE", "");
          AddString("VOUCHER_CASH_ADVANCE", "");
        }
        else
        {
          AddString("STR_VOUCHER_CASH_ADVANCE", Resource.String("STR_VOUCHER_CASH_ADVANCE"));
          AddCurrency("VOUCHER_CASH_ADVANCE", CashierSessionStats.total_cash_advance);
        }
      }
      else
      {
        AddString("STR_VOUCHER_CASH_ADVANCE", "");
        AddString("VOUCHER_CASH_ADVANCE", "");
      }

      // These visibility classes gate the TITO rows and the mobile bank rows; the cash-over row
      // also needs a non-empty caption, so acceptor and unlisted user types hide it.
      AddString("STR_TITO_VISIBLE", _tito_mode && !_mico2_mode ? "" : "hidden");
      AddString("STR_MB_PENDING_VISIBLE", _enabled_total_mobile_bank ? "" : "hidden");
      AddString("STR_MB_OVERCASH_VISIBLE", (_enabled_total_mobile_bank && !String.IsNullOrEmpty(_resource_cards)) ? "" : "hidden");
      AddString("STR_MB_DEPOSITS_VISIBLE", (!ParametersOverview.FromCashier && _enabled_total_mobile_bank) ? "" : "hidden");
      AddString("STR_FROM_CASHIER_HIDDEN", ParametersOverview.FromCashier ? "hidden" : "");


      if (!Misc.IsGamingHallMode())
      {
        _resource = Resource.String("STR_VOUCHER_CONCEPTS");
      }
      else
      {
        _resource = Resource.String("STR_VOUCHER_CONCEPTS_IN");
      }
      // The concepts captions differ only in gaming hall mode; their amounts are written here as
      // well.
      AddString("STR_VOUCHER_CONCEPTS_IN", _resource);
      AddCurrency("VOUCHER_CONCEPTS_IN", CashierSessionStats.concepts_input);

      // Both alternatives of this test require splitconcept_a to be positive, so the split concept
      // row appears exactly when that amount is above zero.
      if (Misc.ApplySplitConcept(-1, OperationCode.NOT_SET, CASHIER_MOVEMENT.NOT_ASSIGNED) && CashierSessionStats.splitconcept_a > 0
        || !Misc.ApplySplitConcept(-1, OperationCode.NOT_SET, CASHIER_MOVEMENT.NOT_ASSIGNED) && CashierSessionStats.splitconcept_a > 0)
      {
        _resource = Misc.GetSplitConceptName();
        AddString("STR_VOUCHER_SPLITCONCEPT", _resource);
        AddCurrency("VOUCHER_SPLITCONCEPT", CashierSessionStats.splitconcept_a);
      }
      else
      {
        AddString("STR_VOUCHER_SPLITCONCEPT", "");
        AddString("VOUCHER_SPLITCONCEPT", "");
      }

      // Customer entrances show when reception mode charges a ticket price, or when the session
      // has any entrance income, positive or negative.
      if (Entrances.Entrance.GetReceptionMode() == Entrances.Enums.ENUM_RECEPTION_MODE.TicketWithPrice || CashierSessionStats.entrances_input != 0)
      {
        _resource = Resource.String("STR_MOVEMENT_TYPE_CUSTOMER_ENTRANCE");
        AddString("STR_VOUCHER_ENTRANCES_IN", _resource);
        AddCurrency("VOUCHER_ENTRANCES_IN", CashierSessionStats.entrances_input);
      }
      else
      {
        AddString("STR_VOUCHER_ENTRANCES_IN", "");
        AddString("VOUCHER_ENTRANCES_IN", "");
      }

      if (!Misc.IsGamingHallMode())
      {
        _resource = Resource.String("STR_VOUCHER_CONCEPTS");
      }
      else
      {
        _resource = Resource.String("STR_VOUCHER_CONCEPTS_OUT");
      }

      AddString("STR_VOUCHER_CONCEPTS_OUT", _resource);
      AddCurrency("VOUCHER_CONCEPTS_OUT", CashierSessionStats.concepts_output);

      // Refill and Collect only available in Gaming Hall mode
      if (Misc.IsGamingHallMode())
      {
        // Refill and collect rows are only filled in gaming hall mode, with the amounts and
        // visibility classes written together.
        bool _gamingHall_refill_to_cashier_enabled;
        bool _gamingHall_refill_to_cage_enabled;
        bool _gamingHall_collect_to_cashier_enabled;
        bool _gamingHall_collect_to_cage_enabled;

        // Each destination row shows if the parameter selects it or its amount is non-zero. For
        // example, with Refill.ToCashier.Enabled false, a cashier refill of 0 and a cage refill of
        // 0, only the cage refill row is visible.
        _gamingHall_refill_to_cashier_enabled = GeneralParam.GetBoolean("GamingHall", "Refill.ToCashier.Enabled") || CashierSessionStats.refill_amount_to_cashier != 0;
        _gamingHall_refill_to_cage_enabled = !GeneralParam.GetBoolean("GamingHall", "Refill.ToCashier.Enabled") || CashierSessionStats.refill_amount_to_cage != 0;
        _gamingHall_collect_to_cashier_enabled = GeneralParam.GetBoolean("GamingHall", "Collection.ToCashier.Enabled") || CashierSessionStats.collect_amount_to_cashier != 0;
        _gamingHall_collect_to_cage_enabled = !GeneralParam.GetBoolean("GamingHall", "Collection.ToCashier.Enabled") || CashierSessionStats.collect_amount_to_cage != 0;

        AddCurrency("VOUCHER_TOTAL_REFILL_TO_CASHIER", CashierSessionStats.refill_amount_to_cashier);
        AddString("STR_VOUCHER_TOTAL_REFILL_TO_CASHIER_HIDDEN", _gamingHall_refill_to_cashier_enabled ? "" : "hidden");

        AddCurrency("VOUCHER_TOTAL_REFILL_TO_CAGE", CashierSessionStats.refill_amount_to_cage);
        AddString("STR_VOUCHER_TOTAL_REFILL_TO_CAGE_HIDDEN", _gamingHall_refill_to_cage_enabled ? "" : "hidden");

        AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CASHIER", CashierSessionStats.collect_amount_to_cashier);
        AddString("STR_VOUCHER_TOTAL_COLLECT_TO_CASHIER_HIDDEN", _gamingHall_collect_to_cashier_enabled ? "" : "hidden");

        AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CAGE", CashierSessionStats.collect_amount_to_cage);
        AddString("STR_VOUCHER_TOTAL_COLLECT_TO_CAGE_HIDDEN", _gamingHall_collect_to_cage_enabled ? "" : "hidden");

        // In gaming hall mode the balance placeholder takes the session's final balance unchanged.
        AddCurrency("VOUCHER_GAMING_HALL_BALANCE", CashierSessionStats.final_balance);

        _resource = Resource.String("STR_VOUCHER_TOTAL_REFILL");
        AddString("STR_VOUCHER_TOTAL_REFILL", _resource);

        _resource = Resource.String("STR_VOUCHER_TOTAL_COLLECT");
        AddString("STR_VOUCHER_TOTAL_COLLECT", _resource);
      }
    } // LoadVoucherResources

    /// <summary>
    /// Captions for the company B template: the balance title, the B inputs and B refunds rows,
    /// their totals and the result caption. Amounts come from CashDeskOverviewB.
    /// </summary>
    private void LoadVoucherResourcesB(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                       ParametersCashDeskOverview ParametersOverview)
    {
      // 1. Cash Balance
      String _resource = Resource.String("STR_VOUCHER_CASH_BALANCE_TITLE");
      // With ShowBoth the title gains a company suffix, for example "Cash balance: Company B"; any
      // other mode keeps the plain title.
      String _title = (ParametersOverview.ModeSummary == ModeCashSummary.ShowBoth)
                  ? _resource = String.Format("{0}: {1}",
                        _resource, Resource.String("STR_COMPANY_B")) : _resource;

      AddString("STR_VOUCHER_CASH_BALANCE_TITLE", _title);

      // 3. Payment Methods

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN");
      AddString("STR_VOUCHER_ENTRIES_TITLE", _resource);

      _resource = CashierSessionStats.split_b_name;
      AddString("STR_VOUCHER_B_TOTAL_IN", _resource);

      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_ENTRIES", _resource);

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT");
      AddString("STR_VOUCHER_EXITS_TITLE", _resource);

      _resource = CashierSessionStats.split_b_name;
      AddString("STR_VOUCHER_B_TOTAL_REFUND", _resource);

      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_OUTPUTS", _resource);

      // TV mode names the B result as net balance; other modes use the plain total caption.
      _resource = Misc.IsVoucherModeTV() ? Resource.String("STR_FRM_CASH_DESK_NET_BALANCE")
                  : Resource.String("STR_UC_BANK_TOTAL");
      AddString("STR_VOUCHER_CASH_DESK_RESULT", _resource);
    } // LoadVoucherResourcesB

    /// <summary>
    /// Builds the html table with the liabilities at the start and the end of the session.
    /// </summary>
    /// <param name="CashierSessionStats"> </param>
    /// <returns> The html of the liabilities table </returns>
    private string LiabilitiesHTML(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      // Each cell shows "---" when its side has no liabilities data, and each increment needs data
      // on both sides.
      String _no_data;
      StringBuilder _html;

      _no_data = "---";

      _html = new StringBuilder();

      _html.AppendLine(" <table border='0' align='left' cellpadding='0' cellspacing='0' width='100%'>");
      _html.AppendLine("  \t<tr> ");
      _html.AppendLine("  \t  <td align='left'>" + Resource.String("STR_UC_BANK_LIABILITIES") + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + Resource.String("STR_UC_BANK_INITIAL") + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + Resource.String("STR_UC_BANK_FINAL") + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + Resource.String("STR_UC_BANK_INCREMENT") + "</td> ");
      _html.AppendLine("  \t</tr> ");

      // Prepare RE values

      String _from_re = _no_data;
      // Redeemable row: the initial and final values come straight from the snapshots, and the
      // increment is final minus initial; for example, 100 to 150 gives 50.
      String _to_re = _no_data;
      String _inc_re = _no_data;

      if (CashierSessionStats.liabilities_from.has_data)
      {
        _from_re = CashierSessionStats.liabilities_from.re_balance.ToString();
      }

      if (CashierSessionStats.liabilities_to.has_data)
      {
        _to_re = CashierSessionStats.liabilities_to.re_balance.ToString();
      }

      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        _inc_re = ((Currency)CashierSessionStats.liabilities_to.re_balance - (Currency)CashierSessionStats.liabilities_from.re_balance).ToString();
      }

      _html.AppendLine("  \t<tr>  ");
      _html.AppendLine("  \t  <td align='left' >" + Resource.String("STR_VOUCHER_RE_PROMO_LOST") + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + _from_re + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + _to_re + "</td>  ");
      _html.AppendLine("  \t  <td align='right'>" + _inc_re + "</td> ");
      _html.AppendLine("  \t</tr> ");

      // Prepare RE PROMO values

      String _from_re_promo = _no_data;
      // Redeemable promotions row, with the same missing-data rules as the redeemable row above.
      String _to_re_promo = _no_data;
      String _inc_re_promo = _no_data;

      if (CashierSessionStats.liabilities_from.has_data)
      {
        _from_re_promo = CashierSessionStats.liabilities_from.promo_re_balance.ToString();
      }

      if (CashierSessionStats.liabilities_to.has_data)
      {
        _to_re_promo = CashierSessionStats.liabilities_to.promo_re_balance.ToString();
      }

      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        _inc_re_promo = ((Currency)CashierSessionStats.liabilities_to.promo_re_balance - (Currency)CashierSessionStats.liabilities_from.promo_re_balance).ToString();
      }

      _html.AppendLine("  \t<tr>  ");
      _html.AppendLine("  \t  <td align='left'>" + Resource.String("STR_UC_BANK_PROMO_RE") + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + _from_re_promo + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + _to_re_promo + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + _inc_re_promo + "</td> ");
      _html.AppendLine("  \t</tr> ");

      // Prepare PROMO NR values

      String _from_promo_nr = _no_data;
      // Non-redeemable promotions row, with the same missing-data rules.
      String _to_promo_nr = _no_data;
      String _inc_promo_nr = _no_data;

      if (CashierSessionStats.liabilities_from.has_data)
      {
        _from_promo_nr = CashierSessionStats.liabilities_from.promo_nr_balance.ToString();
      }

      if (CashierSessionStats.liabilities_to.has_data)
      {
        _to_promo_nr = CashierSessionStats.liabilities_to.promo_nr_balance.ToString();
      }

      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        _inc_promo_nr = ((Currency)CashierSessionStats.liabilities_to.promo_nr_balance - (Currency)CashierSessionStats.liabilities_from.promo_nr_balance).ToString();
      }

      _html.AppendLine("  \t<tr>  ");
      _html.AppendLine("  \t  <td align='left'>" + Resource.String("STR_UC_BANK_PROMO_NR") + "</td> ");
      _html.AppendLine("  \t  <td align='right'>" + _from_promo_nr + "</td>   ");
      _html.AppendLine("  \t  <td align='right'>" + _to_promo_nr + "</td>     ");
      _html.AppendLine("  \t  <td align='right'>" + _inc_promo_nr + "</td> ");
      _html.AppendLine("  \t</tr> ");


      String _total_from_re_promo_nr = _no_data;
      String _total_to_re_promo_nr = _no_data;
      String _total_inc_re_promo_nr = _no_data;

      // Prepare TOTALS values

      if (CashierSessionStats.liabilities_from.has_data)
      {
        // Each total adds the three balances of one snapshot; for example, 100 + 20 + 5 gives 125.
        // The total increment is the sum of the three per-row increments.
        _total_from_re_promo_nr = ((Currency)CashierSessionStats.liabilities_from.re_balance
                                    + (Currency)CashierSessionStats.liabilities_from.promo_re_balance
                                    + (Currency)CashierSessionStats.liabilities_from.promo_nr_balance).ToString();
      }

      if (CashierSessionStats.liabilities_to.has_data)
      {
        _total_to_re_promo_nr = ((Currency)CashierSessionStats.liabilities_to.re_balance
                                  + (Currency)CashierSessionStats.liabilities_to.promo_re_balance
                                  + (Currency)CashierSessionStats.liabilities_to.promo_nr_balance).ToString();
      }

      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        _total_inc_re_promo_nr = ((Currency)CashierSessionStats.liabilities_to.re_balance
                                    - (Currency)CashierSessionStats.liabilities_from.re_balance
                                    + ((Currency)CashierSessionStats.liabilities_to.promo_re_balance
                                    - (Currency)CashierSessionStats.liabilities_from.promo_re_balance)
                                    + ((Currency)CashierSessionStats.liabilities_to.promo_nr_balance
                                    - (Currency)CashierSessionStats.liabilities_from.promo_nr_balance)).ToString();
      }


      // The totals row is set apart by a top border on every cell.
      _html.AppendLine("  \t<tr>  ");
      _html.AppendLine("  \t  <td align='left' style='border-top: solid 2px black;'>" + Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_TOTAL") + "</td> ");
      _html.AppendLine("  \t  <td align='right' style='border-top: solid 2px black;'> " + _total_from_re_promo_nr + "</td> ");
      _html.AppendLine("  \t  <td align='right' style='border-top: solid 2px black'>" + _total_to_re_promo_nr + "</td> ");
      _html.AppendLine("  \t  <td align='right' style='border-top: solid 2px black;'>" + _total_inc_re_promo_nr + "</td> ");
      _html.AppendLine("  \t</tr> ");

      _html.AppendLine(" </table> ");

      return _html.ToString();

    }

    private string TitoTicketsHTML(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats, GU_USER_TYPE UserType, Int32 CashierSessionId)
    {
      StringBuilder _html;

      _html = new StringBuilder();

      // An empty spacer row separates the block from the rows above it.
      _html.AppendLine("<tr> ");
      _html.AppendLine("   <td colspan=\"3\" style=\"height:15px;\"> ");
      _html.AppendLine("   </td> ");
      _html.AppendLine("</tr> ");

      #region TITO Title Section

      _html.AppendLine("<tr> ");
      _html.AppendLine("   <td colspan=\"3\" align=\"center\" ");
      _html.AppendLine("       <span style=\"font-weight:bold\"> ");
      _html.AppendLine("           " + Resource.String("STR_VOUCHER_TITO_TICKETS_TITLE"));
      // With dual floor currency the title is suffixed with the national currency code.
      if (Misc.IsFloorDualCurrencyEnabled())
      {
        _html.AppendLine(" - " + CurrencyExchange.GetNationalCurrency());
      }
      _html.AppendLine("       </span> ");
      _html.AppendLine("   </td> ");
      _html.AppendLine("</tr> ");

      #endregion TITO Title Section

      #region Cashier System Only

      // Per-type cashier ticket rows are emitted only for USER, NOT_ASSIGNED and SYS_REDEMPTION
      // sessions, each showing a count and an amount.
      if (UserType == GU_USER_TYPE.USER || UserType == GU_USER_TYPE.NOT_ASSIGNED || UserType == GU_USER_TYPE.SYS_REDEMPTION)
      {
        #region Tickets Printed by Cashier

        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"left @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_TITLE"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middle @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"right @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");

        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_RE_CREATED"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_printed_cashable_count.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_printed_cashable.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");


        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_PROMO_RE_CREATED"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_printed_promo_redeemable_count.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_printed_promo_redeemable.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");

        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_PROMO_NR_CREATED"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_printed_promo_no_redeemable_count.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_printed_promo_no_redeemable.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");

        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_RE_PAID"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_paid_cashable_count.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_paid_cashable.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");

        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_PROMO_RE_PAID"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_paid_promo_redeemable_count.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cashier_paid_promo_redeemable.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");

        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_HANPAY_PAID"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cancelled_redeemable_handpay_count.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cancelled_redeemable_handpay.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");

        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_JACKPOT_PAID"));
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cancelled_redeemable_jackpot_count.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       " + CashierSessionStats.tickets_cancelled_redeemable_jackpot.ToString());
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");
        #endregion Tickets Printed by Cashier

      }
      #endregion Cashier System only

      #region Paid Expired
      // Paid-expired and swap-chips rows are considered only outside TITO mode or for a session id
      // of zero.
      if (!TITO.Utils.IsTitoMode() || CashierSessionId == 0)
      {
        // The paid-expired row appears when such tickets were redeemed, or when a grace period
        // mode other than 0 is configured, even with a zero amount.
        if (CashierSessionStats.tickets_cashier_expired_redeemed > 0 || (GeneralParam.GetInt32("TITO", "Payment.GracePeriod.Mode") != 0))
        {
          _html.AppendLine("<tr> ");
          _html.AppendLine("   <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
          _html.AppendLine("       " + Resource.String("STR_PAID_EXPIRED") ?? "");
          _html.AppendLine("   </td> ");
          _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
          _html.AppendLine("       " + CashierSessionStats.tickets_cashier_expired_redeemed_count.ToString());
          _html.AppendLine("   </td> ");
          _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
          _html.AppendLine("       " + CashierSessionStats.tickets_cashier_expired_redeemed.ToString());
          _html.AppendLine("   </td> ");
          _html.AppendLine("</tr> ");
        }

        #region Swap chips

        // Swap-chips rows depend on the TITA parameter, which defaults to false.
        if (GeneralParam.GetBoolean("TITA", "Enabled", false))
        {
          _html.AppendLine("<tr> ");
          _html.AppendLine("   <td class=\"sub-left @STR_TITO_VISIBLE\"> ");
          _html.AppendLine("       " + Resource.String("STR_SWAP_CHIPS") ?? "");
          _html.AppendLine("   </td> ");
          _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
          _html.AppendLine("       " + CashierSessionStats.tickets_swap_chips_count.ToString());
          _html.AppendLine("   </td> ");
          _html.AppendLine("   <td class=\"right @STR_TITO_VISIBLE\"> ");
          _html.AppendLine("       " + CashierSessionStats.tickets_swap_chips.ToString());
          _html.AppendLine("   </td> ");
          _html.AppendLine("</tr> ");
        }

        #endregion Swap chips
      }
      #endregion Paid Expired

      #region Tickets Totals

      // The created and cancelled totals use the same user type filter as the per-type rows, and
      // end with a three-column separator.
      if (UserType == GU_USER_TYPE.USER || UserType == GU_USER_TYPE.NOT_ASSIGNED || UserType == GU_USER_TYPE.SYS_REDEMPTION)
      {
        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"left border @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       <span style=\"font-weight:bold\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_TOTAL_CREATED") ?? "");
        _html.AppendLine("       </span> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO border @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       <span style=\"font-weight:bold\"> ");

        _html.AppendLine("       " + CashierSessionStats.tickets_created_count.ToString());
        _html.AppendLine("       </span> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO border @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       <span style=\"font-weight:bold\"> ");

        _html.AppendLine("       " + CashierSessionStats.tickets_created_amount.ToString());
        _html.AppendLine("       </span> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");


        _html.AppendLine("<tr> ");
        _html.AppendLine("   <td class=\"left @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       <span style=\"font-weight:bold\"> ");
        _html.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_TOTAL_CANCELLED") ?? "");
        _html.AppendLine("       </span> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       <span style=\"font-weight:bold\"> ");

        _html.AppendLine("       " + CashierSessionStats.tickets_cancelled_count.ToString());
        _html.AppendLine("       </span> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("   <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _html.AppendLine("       <span style=\"font-weight:bold\"> ");

        _html.AppendLine("       " + CashierSessionStats.tickets_cancelled_amount.ToString());
        _html.AppendLine("       </span> ");
        _html.AppendLine("   </td> ");
        _html.AppendLine("</tr> ");

        //Separator colspan 3
        _html.AppendLine("<tr>");
        _html.AppendLine("  <td class='separator' colspan='3'>");
        _html.AppendLine("&#32;</td>");
        _html.AppendLine("</tr>");
      }
      #endregion Tickets Totals

      return _html.ToString();
    }

    /// <summary>
    /// Builds the other outputs block, injected in TV mode only. It splits total cash out into cash
    /// paid and payment orders, and then repeats the full total.
    /// </summary>
    private string OthersOutputsSummary(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      StringBuilder _html;
      String _resource;
      String _temp;

      _html = new StringBuilder();

      _resource = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT");

      _html.AppendLine("<tr> ");
      _html.AppendLine("   <td class=\"left\"> ");
      _html.AppendLine("       " + _resource ?? "");
      _html.AppendLine("   </td> ");
      _html.AppendLine("   <td class=\"right\"> ");
      _html.AppendLine("   </td> ");
      _html.AppendLine("</tr> ");

      // CASH PAYMENT
      _resource = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_CASH_PAYMENT");
      // Cash payment is everything paid out except payment orders; for example, out 500 with
      // orders 120 shows 380 here, 120 below and 500 as the total.
      Currency _total_cash = CashierSessionStats.total_cash_out - CashierSessionStats.payment_orders;
      _temp = _total_cash.ToString();

      _html.AppendLine("<tr> ");
      _html.AppendLine("   <td class=\"sub-left\"> ");
      _html.AppendLine("       " + _resource);
      _html.AppendLine("   </td> ");
      _html.AppendLine("   <td class=\"right\"> ");
      _html.AppendLine("       " + _temp);
      _html.AppendLine("   </td> ");
      _html.AppendLine("</tr> ");

      // BANK ORDER PAYMENT
      _resource = Resource.String("STR_UC_BANK_CHECK_PAYMENTS");
      _total_cash = CashierSessionStats.payment_orders;
      _temp = _total_cash.ToString();

      _html.AppendLine("<tr> ");
      _html.AppendLine("   <td class=\"sub-left\"> ");
      _html.AppendLine("       " + _resource);
      _html.AppendLine("   </td> ");
      _html.AppendLine("   <td class=\"right\"> ");
      _html.AppendLine("       " + _temp);
      _html.AppendLine("   </td> ");
      _html.AppendLine("</tr> ");

      // TOTAL
      _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      _total_cash = CashierSessionStats.total_cash_out;
      _temp = _total_cash.ToString();

      _html.AppendLine("<tr> ");
      _html.AppendLine("   <td class=\"left\" style=\"border-top: solid 2px black\"> ");
      _html.AppendLine("       " + _resource);
      _html.AppendLine("   </td> ");
      _html.AppendLine("   <td class=\"right\" style=\"border-top: solid 2px black\"> ");
      _html.AppendLine("       " + _temp);
      _html.AppendLine("   </td> ");
      _html.AppendLine("</tr> ");

      //Separator colspan 2
      _html.AppendLine("<tr> ");
      _html.AppendLine("   <td class=\"separator\" colspan=\"2\"> ");
      _html.AppendLine("       &#32;");
      _html.AppendLine("   </td> ");
      _html.AppendLine("</tr> ");

      return _html.ToString();
    }

    #region Private Methods
    /// <summary>
    /// Builds the summary of Cash Desk Overview voucher, with or without liabilities
    /// </summary>
    /// <param name="CashierSessionStats"> CashierSessionStats </param>
    /// <param name="ParametersOverview"></param>
    /// <returns> void </returns>
    public void CashDeskOverview(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats, ParametersCashDeskOverview ParametersOverview)
    {
      // Fills every amount placeholder of the default and company A templates, after
      // LoadVoucherResources has written the captions. It also injects the liabilities, TITO
      // ticket, other outputs and currency cash fragments.
      Voucher _html;
      String _resource;
      Int32 _voucher_mode;
      Boolean _show_title_movements;
      Boolean _tito_mode;
      Boolean _mico2_mode;
      Boolean _mb_pending_visible;
      CurrencyIsoType _national_currency;
      Currency _tmp_amount;
      Currency _entrances;
      Currency _balance_b_total;

      // The mode here is read directly from the Cashier.Voucher general parameter, defaulting to
      // 0; the 8 branches below pair with the mode 8 captions.
      _voucher_mode = GeneralParam.GetInt32("Cashier.Voucher", "Mode", 0);

      _show_title_movements = GeneralParam.GetBoolean("Cashier", "Summary.ShowOthersOutputs", false);
      _tito_mode = TITO.Utils.IsTitoMode();
      _mico2_mode = TITO.Utils.IsMico2();

      _tmp_amount = 0;
      _entrances = 0;

      // When draw 00 is enabled and pays cash, draw participation is added into the company A
      // inputs amount.
      if (CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(Cashier_Draw_Configuration.Draw_00)
          && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00))
      {
        AddCurrency("VOUCHER_IMPUTS", CashierSessionStats.a_total_in + CashierSessionStats.participation_in_draw);
      }
      else
      {
        AddCurrency("VOUCHER_IMPUTS", CashierSessionStats.a_total_in);
      }

      if (Misc.IsVoucherModeTV())
      {
        // TV mode folds card usage and commissions into the B inputs amount and empties their own
        // rows, matching the captions emptied earlier.
        AddCurrency("VOUCHER_B_TOTAL_IN", CashierSessionStats.b_total_in
                                          + CashierSessionStats.cards_usage
                                          + CashierSessionStats.total_commission);
        AddString("VOUCHER_CARD_USAGE", "");
        AddString("VOUCHER_COMMISSIONS", "");
        AddString("VOUCHER_CARD_ENCODE", "");
        AddString("VOUCHER_CARD_PRINT", "");

        AddCurrency("VOUCHER_PARTICIPATION_IN_DRAW", CashierSessionStats.participation_in_draw);
      }
      else
      {
        AddCurrency("VOUCHER_B_TOTAL_IN", CashierSessionStats.b_total_in);
        AddCurrency("VOUCHER_CARD_USAGE", CashierSessionStats.cards_usage);
        AddCurrency("VOUCHER_CARD_ENCODE", CashierSessionStats.card_encode);
        AddCurrency("VOUCHER_CARD_PRINT", CashierSessionStats.card_print);
        AddCurrency("VOUCHER_COMMISSIONS", CashierSessionStats.total_commission);
      }

      AddCurrency("VOUCHER_SERVICE_CHARGE", CashierSessionStats.service_charge);

      // Company A view subtracts company B inputs from the total entries; for example, 1000 in
      // with 300 from B shows 700.
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        AddCurrency("VOUCHER_TOTAL_ENTRIES", CashierSessionStats.total_cash_in);
      }
      else //VoucherCashDeskView.ShowCompanyA
      {
        AddCurrency("VOUCHER_TOTAL_ENTRIES",
                     CashierSessionStats.total_cash_in - CashierSessionStats.b_total_in);
      }

      if (_voucher_mode == 8)
      {
        // No_Sale_Withdraw
        AddCurrency("VOUCHER_REFUND_CHARGES", (Currency)CashierSessionStats.a_total_dev + (Currency)CashierSessionStats.refund_cards_usage);
        // Mode 8 adds card usage refunds into the refund charges value and empties their separate
        // row.
        AddString("VOUCHER_REFUND_CARD_USAGE", string.Empty);

      }
      else
      {
        AddCurrency("VOUCHER_REFUND_CHARGES", (Currency)CashierSessionStats.a_total_dev);
        AddCurrency("VOUCHER_REFUND_CARD_USAGE", CashierSessionStats.refund_cards_usage);
      }

      AddCurrency("VOUCHER_B_TOTAL_REFUND", CashierSessionStats.b_total_dev);

      AddCurrency("VOUCHER_TOTAL_PRIZES", CashierSessionStats.prize_payment);

      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody_return > 0)
      {
        _resource = Misc.TaxCustodyRefundName();
        AddString("STR_TAX_CUSTODY_RETURN", _resource);

        AddCurrency("VOUCHER_TAX_CUSTODY_RETURN", CashierSessionStats.tax_custody_return);
      }
      else   // Display VOUCHER_TAX_CUSTODY_RETURN and STR_TAX_CUSTODY_RETURN hidden
      {
        AddString("STR_TAX_CUSTODY_RETURN", "");
        AddString("VOUCHER_TAX_CUSTODY_RETURN", "");
      }

      AddCurrency("VOUCHER_DECIMAL_ROUNDING", CashierSessionStats.decimal_rounding);

      AddCurrency("VOUCHER_TOTAL_OUTPUTS_NO_WITHDRAW_CARD", CashierSessionStats.total_cash_out);

      // The outputs total drops the B refunds outside the default view; the same rule is written
      // again further down for both totals.
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out);
      }
      else //VoucherCashDeskView.ShowCompanyA
      {
        AddCurrency("VOUCHER_TOTAL_OUTPUTS",
                    CashierSessionStats.total_cash_out - CashierSessionStats.b_total_dev);
      }

      if (CashierSessionStats.prize_taxes_1 > 0)
      {
        AddCurrency("VOUCHER_TOTAL_TAX_1", CashierSessionStats.prize_taxes_1);
      }
      else
      {
        AddString("VOUCHER_TOTAL_TAX_1", string.Empty);
      }

      if (CashierSessionStats.prize_taxes_2 > 0)
      {
        AddCurrency("VOUCHER_TOTAL_TAX_2", CashierSessionStats.prize_taxes_2);
      }
      else
      {
        AddString("VOUCHER_TOTAL_TAX_2", string.Empty);
      }

      if (CashierSessionStats.prize_taxes_3 > 0)
      {
        AddCurrency("VOUCHER_TOTAL_TAX_3", CashierSessionStats.prize_taxes_3);
      }
      else
      {
        AddString("VOUCHER_TOTAL_TAX_3", string.Empty);
      }

      //RAFFLE
      Currency _gross_amount = CashierSessionStats.prize_gross;
      // The prizes and gross prizes values are written first by the branch below and then again
      // from these two locals, with the net amount kept at zero.
      Currency _net_amount = 0;

      AddCurrency("VOUCHER_PRIZES", CashierSessionStats.prize_gross);

      // Draw 00 with cash prizes shows the other gross prize amount; TV mode shows zero, and any
      // other mode empties the value.
      if (CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(Cashier_Draw_Configuration.Draw_00)
          && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00))
      {
        AddCurrency("VOUCHER_GROSS_PRIZES", CashierSessionStats.prize_gross_other);
      }
      else if (Misc.IsVoucherModeTV())
      {
        AddCurrency("VOUCHER_GROSS_PRIZES", 0);
      }
      else
      {
        AddString("VOUCHER_GROSS_PRIZES", "");
      }

      AddCurrency("VOUCHER_PRIZES", _gross_amount);
      AddCurrency("VOUCHER_GROSS_PRIZES", _net_amount);

      AddCurrency("VOUCHER_TAXES", CashierSessionStats.prize_taxes);
      AddCurrency("VOUCHER_ROUNDING", CashierSessionStats.tax_returning_on_prize_coupon);
      AddCurrency("VOUCHER_TOTAL_PRIZES", CashierSessionStats.prize_payment);

      AddCurrency("VOUCHER_TAX_ON_PRIZE_1", CashierSessionStats.prize_taxes_1);
      AddCurrency("VOUCHER_TAX_ON_PRIZE_2", CashierSessionStats.prize_taxes_2);
      AddCurrency("VOUCHER_TOTAL_TAXES", CashierSessionStats.prize_taxes);

      // The UNR rows are hidden only when the hide option is on, default true, and all four gross
      // amounts are zero. Each kind otherwise shows its non-redeemable plus redeemable gross.
      if (GeneralParam.GetBoolean("Cashier", "Promotion.HideUNR", true)
        && CashierSessionStats.unr_k1_gross == 0 && CashierSessionStats.unr_k2_gross == 0
        && CashierSessionStats.ure_k1_gross == 0 && CashierSessionStats.ure_k2_gross == 0)
      {
        AddString("STR_VOUCHER_UNR_KIND1", "");
        AddString("STR_VOUCHER_UNR_KIND2", "");
        AddString("VOUCHER_UNR_KIND1", "");
        AddString("VOUCHER_UNR_KIND2", "");
      }
      else
      {
        _resource = Resource.String("STR_FRM_CASH_DESK_UNR_KIND", 1);
        AddString("STR_VOUCHER_UNR_KIND1", _resource);

        _resource = Resource.String("STR_FRM_CASH_DESK_UNR_KIND", 2);
        AddString("STR_VOUCHER_UNR_KIND2", _resource);

        AddCurrency("VOUCHER_UNR_KIND1", CashierSessionStats.unr_k1_gross + CashierSessionStats.ure_k1_gross);
        AddCurrency("VOUCHER_UNR_KIND2", CashierSessionStats.unr_k2_gross + CashierSessionStats.ure_k2_gross);
      }

      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out);
      }
      else //VoucherCashDeskView.ShowCompanyA
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in
                                            - CashierSessionStats.b_total_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out
                                            - CashierSessionStats.b_total_dev);
      }

      // External kiosk does not apply to B company
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowCompanyA
          || ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        // Kiosk totals apply only to the default and company A views; the company B view, or any
        // other, empties the value.
        if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
        {
          AddCurrency("VOUCHER_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
        }
        else
        {
          AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
        }
      }
      else
      {
        AddString("VOUCHER_TOTAL_EXTERNAL_KIOSK", "");
      }

      // First Tax
      AddTax("STR_VOUCHER_TAX_ON_PRIZE_1", "VOUCHER_TAX_ON_PRIZE_1",
             CashierSessionStats.prize_taxes_1_name, (Decimal)CashierSessionStats.prize_taxes_1);

      // Second Tax
      AddTax("STR_VOUCHER_TAX_ON_PRIZE_2", "VOUCHER_TAX_ON_PRIZE_2",
             CashierSessionStats.prize_taxes_2_name, (Decimal)CashierSessionStats.prize_taxes_2);

      // Third Tax
      AddTax("STR_VOUCHER_TAX_ON_PRIZE_3", "VOUCHER_TAX_ON_PRIZE_3",
             CashierSessionStats.prize_taxes_3_name, (Decimal)CashierSessionStats.prize_taxes_3);

      // When shown, the cash-in tax value is the sum of both splits, although visibility checks
      // only split 1 and the parameter.
      if (GeneralParam.GetBoolean("Cashier", "CashInTax.Enabled") || CashierSessionStats.cash_in_tax_split1 > 0)
      {
        _resource = GeneralParam.GetString("Cashier", "CashInTax.Name", Resource.String("STR_MOVEMENT_TYPE_CASH_IN_TAX"));
        AddString("STR_VOUCHER_CASH_IN_TAX", _resource);

        AddCurrency("VOUCHER_CASH_IN_TAX", CashierSessionStats.cash_in_tax_split1 + CashierSessionStats.cash_in_tax_split2);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_IN_TAX", "");
        AddString("VOUCHER_CASH_IN_TAX", "");
      }

      AddString("STR_VOUCHER_TAX_PROVISIONS", "");
      AddString("VOUCHER_TAX_PROVISIONS", "");


      // The custody value is net of returns, for example 80 held and 30 returned shows 50, while
      // the tax custody row shows the gross 80.
      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody > 0)
      {
        _resource = Misc.TaxCustodyName();
        AddString("STR_VOUCHER_CUSTODY", _resource);
        AddString("STR_VOUCHER_TAX_CUSTODY", _resource);

        AddCurrency("VOUCHER_CUSTODY", CashierSessionStats.tax_custody - CashierSessionStats.tax_custody_return);
        AddCurrency("VOUCHER_TAX_CUSTODY", CashierSessionStats.tax_custody);
      }
      else
      {
        AddString("STR_VOUCHER_CUSTODY", "");
        AddString("STR_VOUCHER_TAX_CUSTODY", "");

        AddString("VOUCHER_CUSTODY", "");
        AddString("VOUCHER_TAX_CUSTODY", "");
      }


      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        // Company B's net is removed from the result and the balance only outside the default
        // view; for example, B in 300 and B refunds 100 remove 200.
        _balance_b_total = 0;
      }
      else //VoucherCashDeskView.ShowCompanyA
      {
        _balance_b_total = CashierSessionStats.b_total_in - CashierSessionStats.b_total_dev;
      }

      // Mode 8 also subtracts bank card and bank card cash advance amounts, since that mode shows
      // them as separate payment lines.
      if (_voucher_mode == 8)
      {
        // No_Sale_Withdraw
        AddCurrency("VOUCHER_CASH_DESK_RESULT", (Currency)CashierSessionStats.result_cashier - _balance_b_total
                                                - ((Currency)CashierSessionStats.total_bank_card + (Currency)CashierSessionStats.total_cash_advance_bank_card));
      }
      else
      {
        AddCurrency("VOUCHER_CASH_DESK_RESULT", (Currency)CashierSessionStats.result_cashier - _balance_b_total);
      }

      // Red color for negative result
      if (CashierSessionStats.result_cashier < 0)
      {
        // The negative class is chosen from the raw result_cashier, before the company B and card
        // amounts are taken off.
        this.SetParameterValue("@STR_NEGATIVE", "negative");
      }
      else
      {
        AddString("STR_NEGATIVE", "");
      }

      // Total handpays is paid minus cancelled; for example, 400 paid and 50 cancelled gives 350.
      AddCurrency("VOUCHER_HANDPAYS", (Currency)CashierSessionStats.handpay_payment);
      AddCurrency("VOUCHER_CANCELLATION_HANDPAYS", (Currency)CashierSessionStats.handpay_canceled);
      AddCurrency("VOUCHER_TOTAL_HANDPAYS", (Currency)CashierSessionStats.handpay_payment - (Currency)CashierSessionStats.handpay_canceled);

      // TV mode prints promotion amounts without a currency symbol; the other modes use the normal
      // currency format.
      if (Misc.IsVoucherModeTV())
      {
        AddCurrencyWithOutSymbol("VOUCHER_PROMO_RE", CashierSessionStats.promo_re);
        AddCurrencyWithOutSymbol("VOUCHER_PROMO_NR", CashierSessionStats.promo_nr);
        AddCurrencyWithOutSymbol("VOUCHER_NR_TO_RE", CashierSessionStats.promo_nr_to_re);
        AddCurrencyWithOutSymbol("VOUCHER_CANCEL_PROMO_RE", CashierSessionStats.cancel_promo_re);
        AddCurrencyWithOutSymbol("VOUCHER_CANCEL_PROMO_NR", CashierSessionStats.cancel_promo_nr);
      }
      else
      {
        AddCurrency("VOUCHER_PROMO_RE", CashierSessionStats.promo_re);
        AddCurrency("VOUCHER_PROMO_NR", CashierSessionStats.promo_nr);
        AddCurrency("VOUCHER_NR_TO_RE", CashierSessionStats.promo_nr_to_re);
        AddCurrency("VOUCHER_CANCEL_PROMO_RE", CashierSessionStats.cancel_promo_re);
        AddCurrency("VOUCHER_CANCEL_PROMO_NR", CashierSessionStats.cancel_promo_nr);
      }

      // The Amount that has been Deposited by users on cashier, not count others.
      AddCurrency("VOUCHER_DEPOSITS", CashierSessionStats.deposits);
      // The Amount that has been Withdrawed by users on cashier.
      AddCurrency("VOUCHER_WITHDRAW", CashierSessionStats.withdraws);

      // The same inputs and outputs totals are written again here with the rules used above.
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out);
      }
      else //VoucherCashDeskView.ShowCompanyA
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in
                                            - CashierSessionStats.b_total_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out
                                            - CashierSessionStats.b_total_dev);
      }

      // 3. Payment Methods 
      AddCurrency("VOUCHER_CHECK_PAYMENTS", CashierSessionStats.payment_orders);
      // The credit card line sums bank card and bank card cash advance. The check line sums
      // checks, check cash advances and their commissions, the same three terms that decided its
      // visibility.
      AddCurrency("VOUCHER_CREDIT_CARD_RECHARGES", (Currency)CashierSessionStats.total_bank_card + (Currency)CashierSessionStats.total_cash_advance_bank_card);
      AddCurrency("VOUCHER_CHECK_RECHARGES", (Currency)CashierSessionStats.total_check + (Currency)CashierSessionStats.cash_advance_check + (Currency)CashierSessionStats.cash_advance_check_comissions);
      AddCurrency("VOUCHER_CURRENCY_EXCHANGES", CashierSessionStats.total_currency_exchange);

      if (Misc.IsCreditLineEnabled())
      {
        AddCurrency("VOUCHER_CREDIT_LINE_MARKER", CashierSessionStats.total_credit_line_marker);
      }
      else
      {
        AddString("VOUCHER_CREDIT_LINE_MARKER", "");
      }

      // The buffet row appears only when the buffet terminal draw is enabled and the session
      // belongs to the system or has no assigned user type.
      if (Misc.IsBuffetTerminalDrawEnabled())
      {
        if (ParametersOverview.UserType == GU_USER_TYPE.SYS_SYSTEM
            || ParametersOverview.UserType == GU_USER_TYPE.NOT_ASSIGNED)
        {
          AddString("STR_BUFFET_HIDDEN", "");
          AddString("STR_BUFFET_AMOUNT", GeneralParam.GetString("Cashier", "Buffet.Voucher.Title", Resource.String("STR_FRM_BUFFET_PAY")));
          AddCurrency("VOUCHER_BUFFET_AMOUNT", CashierSessionStats.total_buffet_amount);
        }
        else
        {
          AddString("STR_BUFFET_HIDDEN", "hidden");
        }
      }
      else
      {
        AddString("STR_BUFFET_HIDDEN", "hidden");
      }

      AddCurrency("VOUCHER_C2GO_VALUE", CashierSessionStats.c2go_total_recharge_minus_withdraw);

      if (Misc.IsMultiCurrencyExchangeEnabled())
      {
        AddCurrency("VOUCHER_DEVOLUTION_EXCHANGE", CashierSessionStats.cash_in_currency_exchange);
      }
      else
      {
        AddString("VOUCHER_DEVOLUTION_EXCHANGE", "");
      }

      AddCurrency("VOUCHER_CHIPS_SALE_REGISTER", CashierSessionStats.chips_sale_register_total);

      if (Misc.IsVoucherModeTV())
      {
        AddCurrencyWithOutSymbol("VOUCHER_POINTS_AS_CASHIN", CashierSessionStats.points_as_cashin);
      }
      else
      {
        AddCurrency("VOUCHER_POINTS_AS_CASHIN", CashierSessionStats.points_as_cashin);
      }

      #region Game profit received

      // Any non-zero game profit shows the row, and @STR_VISIBILITY switches between an empty
      // style and display:none.
      if (CashierSessionStats.national_game_profit != 0)
      {
        this.SetParameterValue("@STR_VISIBILITY", "");
        AddString("STR_VOUCHER_GAME_PROFIT", Resource.String("STR_VOUCHER_OVERVIEW_GAME_PROFIT"));
        AddCurrency("VOUCHER_GAME_PROFIT", CashierSessionStats.national_game_profit);
      }
      else
      {
        this.SetParameterValue("@STR_VISIBILITY", "display: none;");
        AddString("STR_VOUCHER_GAME_PROFIT", "");
        AddString("VOUCHER_GAME_PROFIT", "");
      }

      #endregion


      if (ParametersOverview.IsFilterMovements)
      {
        // 5. Balance
        //   5.1 Cash amount
        AddString("VOUCHER_TOTAL_NATIONAL_BALANCE", "---");
        // Filtered movements show "---" for every balance figure, and keep the short and over
        // captions so the layout stays the same.
        AddString("VOUCHER_PENDING_AMOUNT", "---");
        AddString("VOUCHER_CASH_OVER", "---");

        //   5.2 From Balance
        AddString("VOUCHER_TOTAL_NATIONAL_BALANCE", "---");
        AddString("VOUCHER_TOTAL_COLLECTED_NATIONAL_BALANCE", "---");

        //   5.3 Cash difference
        _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING");
        AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", _resource);
        AddString("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", "---");

        _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA");
        AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", _resource);
        AddString("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", "---");
      }
      else
      {
        //   5.1 Cash amount
        AddCurrency("VOUCHER_TOTAL_NATIONAL_BALANCE", CashierSessionStats.final_balance - _balance_b_total);
        // Pending includes balance lost by the mobile bank as well as the pending amount.
        AddCurrency("VOUCHER_PENDING_AMOUNT", CashierSessionStats.mb_pending + CashierSessionStats.mb_total_balance_lost);

        AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

        if (!CashierSessionStats.show_short_over)
        {
          AddString("VOUCHER_TOTAL_COLLECTED_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", "");
        }

        _national_currency = new CurrencyIsoType();
        _national_currency.IsoCode = ParametersOverview.CurrencyIsoCode;
        _national_currency.Type = CurrencyExchangeType.CURRENCY;

        //   5.2 From Balance
        _tmp_amount = CashierSessionStats.final_balance;

        // Collected equals final balance minus shortage plus overage, in the chosen currency. The
        // shortage is the absolute value of the dictionary short minus the kiosk total; for
        // example, final 1000, short 50, kiosk 20 and over 10 give 1000 - 30 + 10 = 980.
        _entrances = 0;
        if (CashierSessionStats.short_currency != null && CashierSessionStats.short_currency.ContainsKey(_national_currency))
        {
          _entrances = CashierSessionStats.short_currency[_national_currency] - CashierSessionStats.external_kiosk_total;
          if (_entrances < 0)
          {
            _entrances = -_entrances;
          }
        }
        _tmp_amount -= _entrances;
        if (_entrances > 0)
        {
          _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING");
          AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", _resource);
          AddCurrency("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", _entrances);
        }
        else
        {
          AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", "");
        }

        //   5.3 Cash difference
        _entrances = 0;
        // A missing dictionary or currency key leaves the overage at zero, and the over caption
        // and value are emptied.
        if (CashierSessionStats.over_currency != null && CashierSessionStats.over_currency.ContainsKey(_national_currency))
        {
          _entrances = CashierSessionStats.over_currency[_national_currency];
          if (_entrances < 0)
          {
            _entrances = -_entrances;
          }
        }
        _tmp_amount += _entrances;
        if (_entrances > 0)
        {
          _resource = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA");
          AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", _resource);
          AddCurrency("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", _entrances);
        }
        else
        {
          AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", "");
        }

        AddCurrency("VOUCHER_TOTAL_COLLECTED_NATIONAL_BALANCE", _tmp_amount);
      }

      // "Shortfall" on cashier sessions registers
      if (MobileBank.GP_GetRegisterShortfallOnDeposit())
      {
        // With shortfall registration on, lost balance counts toward making the pending amount
        // visible; otherwise only positive pending does.
        _mb_pending_visible = (CashierSessionStats.mb_pending + CashierSessionStats.mb_total_balance_lost) > 0;
      }
      else
      {
        _mb_pending_visible = (CashierSessionStats.mb_pending > 0);
      }

      if (_mb_pending_visible && !ParametersOverview.IsFilterMovements)
      {
        this.SetParameterValue("@STR_COLOR_PENDING", "pending");
      }
      else
      {
        AddString("STR_COLOR_PENDING", "");
      }

      // If the summary is from the Open/Close session to cashier Form do not add the expired amounts.
      if (ParametersOverview.FromCashier)
      {
        // From the cashier, the expirations and acceptor deposits stay empty; otherwise the
        // expiration amounts come from the redeemable and not-redeemable expired fields.
        AddString("VOUCHER_EXPIRATION_DEV", "");
        AddString("VOUCHER_EXPIRATION_PRIZE", "");
        AddString("VOUCHER_EXPIRATION_NR", "");
        AddString("VOUCHER_ACCEPTORS_DEPOSITS", "");

      }
      else
      {
        AddCurrency("VOUCHER_EXPIRATION_DEV", CashierSessionStats.redeemable_dev_expired);
        AddCurrency("VOUCHER_EXPIRATION_PRIZE", CashierSessionStats.redeemable_prize_expired);
        AddCurrency("VOUCHER_EXPIRATION_NR", CashierSessionStats.not_redeemable_expired);
        AddCurrency("VOUCHER_ACCEPTORS_DEPOSITS", CashierSessionStats.mb_deposit_amount);
      }

      // Background color
      SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'"
                             + System.Drawing.ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");

      // The liabilities table is built only on request, because it reads the initial and final
      // liability snapshots.
      if (ParametersOverview.WithLiabilities)
      {
        SetParameterValue("@VOUCHER_LIABILITIES", this.LiabilitiesHTML(CashierSessionStats));
      }
      else
      {
        AddString("VOUCHER_LIABILITIES", "");
      }

      if (_tito_mode && !_mico2_mode)
      {
        if (ParametersOverview.UserType == GU_USER_TYPE.NOT_ASSIGNED
          || ParametersOverview.UserType == GU_USER_TYPE.SYS_TITO
          || ParametersOverview.UserType == GU_USER_TYPE.USER
          || ParametersOverview.UserType == GU_USER_TYPE.SYS_REDEMPTION)
        {
          // The TITO block is injected only in TITO mode without Mico2, and only for the user
          // types listed here; every other case empties it.
          SetParameterValue("@VOUCHER_TITO_TICKETS", this.TitoTicketsHTML(CashierSessionStats, ParametersOverview.UserType, (Int32)ParametersOverview.CashierSessionId));
        }
        else
        {
          AddString("VOUCHER_TITO_TICKETS", "");
        }
      }
      else
      {
        AddString("VOUCHER_TITO_TICKETS", "");
      }

      // Separator Others OutputsSummary
      if (Misc.IsVoucherModeTV())
      {
        // The other outputs split is injected only in TV voucher mode.
        SetParameterValue("@VOUCHER_OTHERS_OUTPUTS_SUMMARY", OthersOutputsSummary(CashierSessionStats));
      }
      else
      {
        AddString("VOUCHER_OTHERS_OUTPUTS_SUMMARY", "");
      }

      // 17.8 Voucher Currencies
      _html = new VoucherCurrencyCash(CashierSessionStats, false, ParametersOverview.IsFilterMovements, ParametersOverview.HideChipsAndCurrenciesConcepts, ParametersOverview);
      // The per-currency cash section is another nested voucher whose finished HTML replaces
      // @VOUCHER_CURRENCY_CASH, so it is rendered last.
      SetParameterValue("@VOUCHER_CURRENCY_CASH", _html.VoucherHTML);

    } //CashDeskOverview

    /// <summary>
    /// Shows the tax caption and amount when the amount is non-zero, including negative amounts; a
    /// zero amount empties both the caption and the value.
    /// </summary>
    private void AddTax(String TagName, String TagValue, String TaxName, Decimal TaxAmount)
    {
      if (TaxAmount != 0)
      {
        AddString(TagName, TaxName);
        AddCurrency(TagValue, TaxAmount);
      }
      else
      {
        AddString(TagName, String.Empty);
        AddString(TagValue, String.Empty);
      }
    }

    #endregion Private Methods

    /// <summary>
    /// Fills the company B template using only B inputs and B refunds. The entries, inputs and B
    /// row all repeat the inputs, the outputs repeat the refunds, and the result is their
    /// difference; for example, 300 in and 100 out give 200.
    /// </summary>
    public void CashDeskOverviewB(Cashier_TYPE_CASHIER_SESSION_STATS CashierSessionStats, ParametersCashDeskOverview ParametersOverview)
    {
      // Background color
      SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'"
                             + System.Drawing.ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");

      AddCurrency("VOUCHER_B_TOTAL_IN", CashierSessionStats.b_total_in);
      AddCurrency("VOUCHER_TOTAL_ENTRIES", CashierSessionStats.b_total_in);
      AddCurrency("VOUCHER_B_TOTAL_REFUND", CashierSessionStats.b_total_dev);
      AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.b_total_dev);
      AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.b_total_in);
      AddCurrency("VOUCHER_CASH_DESK_RESULT", CashierSessionStats.b_total_in - CashierSessionStats.b_total_dev);
    }
    #endregion
  }

}
