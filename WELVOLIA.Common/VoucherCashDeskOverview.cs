/*
 * Builds the cash desk overview voucher for one cashier session by turning a session statistics
 * record and a set of display options into filled-in voucher HTML. The constructor picks a
 * template and then runs one of two pairs of methods. The Company B pair is LoadVoucherResourcesB
 * followed by CashDeskOverviewB; the regular and gaming-hall pair is LoadVoucherResources followed
 * by CashDeskOverview. In each pair the first method writes captions and visibility classes,
 * mostly STR_ tokens, and the second writes amounts, mostly VOUCHER_ tokens, all into the voucher
 * HTML held by the base class. Private helpers build HTML fragments for liabilities, TITO tickets,
 * other outputs and tournaments, and SetParameterValue inserts them; some fragments carry their
 * own tokens for other calls to fill. Many rows follow one rule: a row shows when its feature is
 * enabled or the session has an amount for it, and otherwise both its caption and its value are
 * set to an empty string.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Runtime.InteropServices;
  using System.Text;
  using ThoughtWorks.QRCode.Codec;
  using WELVOLIA.Common.Entrances;
  using System.Drawing;
  using Bralavia.Enums;

  public partial class VoucherCashDeskOverview : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Display options for one voucher. The constructor, both resource passes and both value passes
    /// read this object. The same instance is also handed to VoucherCurrencyCashSummary and
    /// VoucherCurrencyCash, so the nested summaries see the same view, filter and currency choices
    /// as the outer voucher.
    /// </summary>
    public class ParametersCashDeskOverview
    {
      /// <summary>
      /// When true, the expiration captions and values and the acceptor deposits value are left
      /// empty, the mobile-bank deposits row gets the hidden class, and the from-cashier token
      /// resolves to hidden.
      /// </summary>
      public Boolean FromCashier;
      /// <summary>
      /// When true, CashDeskOverview inserts the table built by LiabilitiesHTML; when false, the
      /// liabilities token is emptied.
      /// </summary>
      public Boolean WithLiabilities;
      /// <summary>
      /// When true, the national balance, pending, cash-over and collected values print as "---"
      /// instead of amounts, and the pending colour is never applied. The flag is also passed to
      /// both nested currency summaries.
      /// </summary>
      public Boolean IsFilterMovements;
      /// <summary>
      /// Read only by the TITO ticket table, which adds the expired-paid and swap-chips rows when
      /// TITO mode is off or this value is zero. It is cast to int before that test.
      /// </summary>
      public Int64 CashierSessionId;
      /// <summary>
      /// The constructor does not set this field, so it keeps the default value of Color unless the
      /// caller assigns one. It is written into the voucher body style through
      /// ColorTranslator.ToHtml.
      /// </summary>
      public Color BackColor;
      /// <summary>
      /// Selects the pending, collected and cash-over captions. It also decides whether the
      /// mobile-bank rows, the buffet row and the TITO ticket table appear.
      /// </summary>
      public GU_USER_TYPE UserType;
      public bool HideChipsAndCurrenciesConcepts;
      /// <summary>
      /// Picks the entry of the session's short and over dictionaries used for the missing and
      /// extra amounts. It is also passed to the nested currency summary and defaults to the
      /// national currency.
      /// </summary>
      public String CurrencyIsoCode;
      /// <summary>
      /// ShowCompanyB switches the constructor to the Company B template. Any value other than
      /// ShowDefault removes the Company B amounts from the totals, the result and the national
      /// balance. Only ShowCompanyA and ShowDefault keep the external kiosk total.
      /// </summary>
      public VoucherCashDeskView CashDeskView;
      /// <summary>
      /// Read only by LoadVoucherResourcesB, where ShowBoth appends the Company B label to the cash
      /// balance title.
      /// </summary>
      public ModeCashSummary ModeSummary;

      /// <summary>
      /// Sets every option to its off or default state. A caller that changes nothing gets the
      /// default cash desk view in the national currency, with no liabilities, no filtering, no
      /// cashier session and an unassigned user type.
      /// </summary>
      public ParametersCashDeskOverview()
      {
        FromCashier = false;
        WithLiabilities = false;
        IsFilterMovements = false;
        CashierSessionId = 0;
        UserType = GU_USER_TYPE.NOT_ASSIGNED;
        HideChipsAndCurrenciesConcepts = false;
        CurrencyIsoCode = WELVOLIA.Common.CurrencyExchange.GetNationalCurrency();
        CashDeskView = VoucherCashDeskView.ShowDefault;
        ModeSummary = ModeCashSummary.ShowDefault;
      }
    }

    /// <summary>
    /// The whole voucher is built during construction. The base constructor receives the print mode
    /// and the transaction. LoadVoucher runs before the fill methods, which write their tokens and
    /// fragments into the loaded voucher HTML.
    /// </summary>
    public VoucherCashDeskOverview(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats, PrintMode Mode,
                                   ParametersCashDeskOverview ParametersOverview, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      // The Company B view uses its own template and a shorter pair of fill methods. It returns
      // early so that the regular passes never run against that template.
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowCompanyB)
      {
        LoadVoucher("VoucherCurrencyCashSummaryB");

        LoadVoucherResourcesB(CashierSessionStats, ParametersOverview);
        CashDeskOverviewB(CashierSessionStats, ParametersOverview);
        return;
      }

      // Gaming hall mode selects a separate template. Both templates share the same fill methods,
      // which switch several captions on the same gaming hall test.
      if (!Misc.IsGamingHallMode())
      {
        LoadVoucher("VoucherCashDeskOverview");
      }
      else
      {
        LoadVoucher("VoucherGamingHallCashDeskOverview");
      }
      // Captions and visibility tokens come first, then amounts. LoadVoucherResources inserts the
      // chips sale row whose value token CashDeskOverview fills later, so the order of these two
      // calls matters.
      LoadVoucherResources(CashierSessionStats, ParametersOverview);
      CashDeskOverview(CashierSessionStats, ParametersOverview);
    }

    #region Private Method
    /// <summary>
    /// Fills the captions, the visibility classes and a few amounts of the regular overview. It
    /// starts by splicing in the nested currency cash summary and then resolves split names. After
    /// that it walks each section (entries, exits, taxes, handpays, promotions, balances,
    /// expirations, mobile bank, reception and gaming hall) and writes either a resource caption or
    /// an empty string for each token. Each choice depends on general parameters, feature checks,
    /// the user type and whether the session has an amount.
    /// </summary>
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                      ParametersCashDeskOverview ParametersOverview)
    {
      String _html_voucher_cash;
      String _str_total_pending;
      String _str_pending;
      String _str_collect;
      Boolean _hide_others_out;
      Boolean _is_tito_mode;
      Boolean _is_mico2;
      Boolean _show_mb_pending_and_recollect;
      Boolean _mb_register_shortfall_on_deposit;
      VoucherCurrencyCashSummary.ParametersCurrencyCashSummary _params_cur_cash_sum;
      Boolean _gaming_hall_refill_to_cashier;
      Boolean _gaming_hall_refill_to_cage;
      Boolean _gaming_hall_collect_to_cashier;
      Boolean _gaming_hall_collect_to_cage;
      Boolean _gaming_hall_withdraw_money;
      int _voucher_mode;

      // The voucher mode comes from Misc.GetVoucherMode here. CashDeskOverview reads its mode from
      // the Cashier.Voucher/Mode general parameter, and the mode-8 captions here pair with the
      // mode-8 values there only when both sources return the same number.
      _voucher_mode = WELVOLIA.CommonA.Misc.GetVoucherMode();

      _html_voucher_cash = String.Empty;

      _hide_others_out = GeneralParam.GetBoolean("Cashier", "Summary.ShowOthersOutputs", false);
      _is_tito_mode = Common.TITO.Utils.IsTitoMode();
      _is_mico2 = Common.TITO.Utils.IsMico2();

      // Mobile-bank pending and collected rows are shown for every user type except gaming tables
      // and the system user. Plain users see them only outside TITO mode or under Mico2. For
      // example, a USER in TITO mode without Mico2 gets false, while a USER outside TITO mode gets
      // true.
      _show_mb_pending_and_recollect = (ParametersOverview.UserType != GU_USER_TYPE.SYS_GAMING_TABLE)
                                        && (ParametersOverview.UserType != GU_USER_TYPE.SYS_SYSTEM) && ((ParametersOverview.UserType != GU_USER_TYPE.USER) || !_is_tito_mode || _is_mico2);

      // Chooses between the over/shortfall caption and the plain cash-over caption below.
      // CashDeskOverview reads the same setting again to decide whether lost balance counts toward
      // the pending colour.
      _mb_register_shortfall_on_deposit = MobileBank.GP_GetRegisterShortfallOnDeposit();

      // The nested currency summary gets its own parameter object, which carries only the chips,
      // filter and currency settings. The full overview parameters are passed to it as well.
      _params_cur_cash_sum = new VoucherCurrencyCashSummary.ParametersCurrencyCashSummary();
      _params_cur_cash_sum.HideChipsAndCurrenciesConcepts = ParametersOverview.HideChipsAndCurrenciesConcepts;
      _params_cur_cash_sum.IsFilterMovements = ParametersOverview.IsFilterMovements;
      _params_cur_cash_sum.CurrencyIsoCode = ParametersOverview.CurrencyIsoCode;


      // Builds the nested summary and splices its HTML straight into the template with
      // String.Replace, which replaces every occurrence of the placeholder.
      _html_voucher_cash = new VoucherCurrencyCashSummary(CashierSessionStats,
                                                          _params_cur_cash_sum, ParametersOverview).VoucherHTML;
      this.VoucherHTML = this.VoucherHTML.Replace("@STR_VOUCHER_CASH_DESK_CASH_SUMMARY", _html_voucher_cash);

      AddString("STR_VOUCHER_ENTRIES_TITLE", Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN"));

      // Both company names come from the split parameters whenever the A name is empty. A B name
      // that was already set is overwritten in that case.
      TYPE_SPLITS splits;
      if (String.IsNullOrEmpty(CashierSessionStats.split_a_name))
      {
        Split.ReadSplitParameters(out splits);
        CashierSessionStats.split_a_name = splits.company_a.name;
        CashierSessionStats.split_b_name = splits.company_b.name;
      }

      // A Company B name that is still empty falls back to a configuration caption, so the B rows
      // never carry a blank label.
      if (String.IsNullOrEmpty(CashierSessionStats.split_b_name))
      {
        CashierSessionStats.split_b_name = Resource.String("STR_COMPANY_B_CONCEPT_CONFIG");
      }

      // The Company B rows stay visible when split B is enabled or the session has any B entry or
      // refund. For example, with split B disabled, b_total_in 0 and b_total_dev 25, the token is
      // empty and the rows show. With all three off or zero, the token is "hidden".
      AddString("STR_SPLIT_B_HIDDEN", (CashierSessionStats.split_enabled_b || CashierSessionStats.b_total_in != 0
                                      || CashierSessionStats.b_total_dev != 0) ? "" : "hidden");

      // Mode 8 labels the inputs row with a generic resource caption; every other mode uses the
      // Company A split name.
      if (_voucher_mode == 8)
      {
        _str_total_pending = Resource.String("STR_SPLIT_A_NAME");
      }
      else
      {
        _str_total_pending = CashierSessionStats.split_a_name;
      }
      AddString("STR_VOUCHER_INPUTS", _str_total_pending);
      // The default view captions the Company B entry and refund rows with the Company B name.
      // Every other view clears both the caption and the value of those rows.
      if (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault)
      {
        _str_total_pending = CashierSessionStats.split_b_name;
        AddString("STR_VOUCHER_B_TOTAL_IN", _str_total_pending);
      }
      else
      {
        AddString("VOUCHER_B_TOTAL_IN", "");
        AddString("STR_VOUCHER_B_TOTAL_IN", "");

        AddString("VOUCHER_B_TOTAL_REFUND", "");
        AddString("STR_VOUCHER_B_TOTAL_REFUND", "");
      }
      // Cashdesk Draw
      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
      {
        // TV voucher mode shows draw participation and clears the card usage, commission, encode
        // and print captions. This matches CashDeskOverview, which in the same mode folds card
        // usage and commissions into the Company B entry total.
        AddString("STR_PARTICIPATION_IN_DRAW", Resource.String("STR_FRM_CASH_DESK_DRAW_PARTICIPATION_TITLE"));

        AddString("STR_VOUCHER_CARD_USAGE", "");
        AddString("STR_VOUCHER_COMMISSIONS", "");
        AddString("STR_VOUCHER_CARD_ENCODE", "");
        AddString("STR_VOUCHER_CARD_PRINT", "");
      }
      else
      {
        // Outside TV mode, the card usage, encode, print and commission rows get captions, and
        // both the participation caption and its value are cleared.
        _str_total_pending = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName();
        AddString("STR_VOUCHER_CARD_USAGE", _str_total_pending);

        _str_total_pending = Resource.String("STR_CARD_ENCODE");
        AddString("STR_VOUCHER_CARD_ENCODE", _str_total_pending);

        _str_total_pending = Resource.String("STR_CARD_PRINT");
        AddString("STR_VOUCHER_CARD_PRINT", _str_total_pending);

        _str_total_pending = Resource.String("STR_UC_BANK_COMMISSION");

        AddString("STR_VOUCHER_COMMISSIONS", _str_total_pending);
        AddString("STR_PARTICIPATION_IN_DRAW", "");
        AddString("VOUCHER_PARTICIPATION_IN_DRAW", "");
      }

      _str_total_pending = Resource.String("STR_FRM_LAST_MOVEMENTS_SERVICE_CHARGE");
      AddString("STR_VOUCHER_SERVICE_CHARGE", _str_total_pending);

      _str_total_pending = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      this.AddString("STR_VOUCHER_TOTAL_ENTRIES", _str_total_pending);

      AddString("STR_VOUCHER_EXITS_TITLE", Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT"));

      // A tax caption appears only when that tax total is positive; a zero or negative total
      // leaves it empty. CashDeskOverview applies the same test to the matching values, so caption
      // and amount appear together.
      if (CashierSessionStats.total_tax1 > 0)
        AddString("STR_VOUCHER_TOTAL_TAX_1", CashierSessionStats.prize_taxes_1_name);
      else
        AddString("STR_VOUCHER_TOTAL_TAX_1", string.Empty);

      if (CashierSessionStats.total_tax2 > 0)
        AddString("STR_VOUCHER_TOTAL_TAX_2", CashierSessionStats.prize_taxes_2_name);
      else
        AddString("STR_VOUCHER_TOTAL_TAX_2", string.Empty);

      if (CashierSessionStats.total_tax3 > 0)
        AddString("STR_VOUCHER_TOTAL_TAX_3", CashierSessionStats.prize_taxes_3_name);
      else
        AddString("STR_VOUCHER_TOTAL_TAX_3", string.Empty);

      if (_voucher_mode == 8)
      {
        // In mode 8 the refunds row uses a withdrawals caption and the separate card-usage refund
        // row is removed. CashDeskOverview folds refund_cards_usage into the refund charges amount
        // in that mode.
        _str_total_pending = Resource.String("STR_CUSTOMER_WITHDRAWALS");
        AddString("STR_VOUCHER_REFUND_CARD_USAGE", string.Empty);
      }
      else if (_voucher_mode == 16) // CASHIER MODE
      {
        // The caption comes from a general parameter with an empty default, so the refunds row can
        // print without a label in this mode.
        _str_total_pending = GeneralParam.GetString("Cashier.Voucher.Mode.02", "Refund.Label", string.Empty);
        AddString("STR_VOUCHER_REFUND_CARD_USAGE", WELVOLIA.CommonA.Misc.GetCardPlayerConceptName());
      }
      else //In the rest of the modes(BMP, mobile bank, cashier) and the bank is the ConceptName in the splits
      {
        // Other modes caption the refunds with the Company A split name and keep a separate
        // card-usage refund row.
        _str_total_pending = CashierSessionStats.split_a_name;
        AddString("STR_VOUCHER_REFUND_CARD_USAGE", WELVOLIA.CommonA.Misc.GetCardPlayerConceptName());
      }

      AddString("STR_VOUCHER_REFUND_CHARGES", _str_total_pending);
      // The PSA adjustment, venue netwin and netwin rows share one pattern. Each appears only on
      // the Mexico route with a positive amount, and here both caption and value are written.
      // CashDeskOverview repeats the same tests and writes the values again.
      if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() && CashierSessionStats.psa_adjustment > 0)
      {
        _str_total_pending = Resource.String("STR_TITLE_PSA_ADJUSTMENT");
        AddString("STR_TITLE_PSA_ADJUSTMENT", _str_total_pending);
        AddCurrency("VOUCHER_TOTAL_PSA_ADJUSTMENT", CashierSessionStats.psa_adjustment);
      }
      else
      {
        AddString("STR_TITLE_PSA_ADJUSTMENT", "");
        AddString("VOUCHER_TOTAL_PSA_ADJUSTMENT", "");
      }
      if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() && CashierSessionStats.settlement_venue_newtin > 0)
      {
        _str_total_pending = Resource.String("STR_TITLE_SETTLEMENT_VENUE_NETWIN");
        AddString("STR_TITLE_SETTLEMENT_VENUE_NETWIN", _str_total_pending);
        AddCurrency("VOUCHER_TOTAL_SETTLEMENT_VENUE_NETWIN", CashierSessionStats.settlement_venue_newtin);
      }
      else
      {
        AddString("STR_TITLE_SETTLEMENT_VENUE_NETWIN", "");
        AddString("VOUCHER_TOTAL_SETTLEMENT_VENUE_NETWIN", "");
      }
      if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() && CashierSessionStats.settlement_newtin > 0)
      {
        _str_total_pending = Resource.String("STR_TITLE_SETTLEMENT_NETWIN");
        AddString("STR_TITLE_SETTLEMENT_NETWIN", _str_total_pending);
        AddCurrency("VOUCHER_TOTAL_SETTLEMENT_NETWIN", CashierSessionStats.settlement_newtin);
      }
      else
      {
        AddString("STR_TITLE_SETTLEMENT_NETWIN", "");
        AddString("VOUCHER_TOTAL_SETTLEMENT_NETWIN", "");
      }

      // The Company B refund caption is written here with the split B name resolved above.
      _str_total_pending = CashierSessionStats.split_b_name;
      AddString("STR_VOUCHER_B_TOTAL_REFUND", _str_total_pending);

      _str_total_pending = Resource.String("STR_FRM_CASH_DESK_PRIZE_PAYED");
      AddString("STR_VOUCHER_TOTAL_PRIZES", _str_total_pending);

      // A custody refund row stays on the voucher when the session recorded a positive return,
      // even if tax custody is no longer enabled.
      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody_return > 0)
      {
        _str_total_pending = WELVOLIA.CommonA.Misc.TaxCustodyRefundName();
        AddString("STR_TAX_CUSTODY_RETURN", _str_total_pending);
      }
      else
      {
        AddString("STR_TAX_CUSTODY_RETURN", "");
        AddString("VOUCHER_TAX_CUSTODY_RETURN", "");
      }

      _str_total_pending = Resource.String("STR_FRM_LAST_MOVEMENTS_DECIMAL_ROUNDING");
      AddString("STR_VOUCHER_DECIMAL_ROUNDING", _str_total_pending);

      _str_total_pending = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_OUTPUTS", _str_total_pending);

      // TV mode captions the prizes row as gross prizes; other modes use the general prizes
      // caption.
      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
      {
        _str_total_pending = Resource.String("STR_PRIZES_GROSS");
      }
      else
      {
        _str_total_pending = Resource.String("STR_UC_BANK_PRIZES");
      }

      AddString("STR_VOUCHER_PRIZES", _str_total_pending);

      // The gross prizes caption appears in TV mode, or when cash desk draws are enabled with a
      // cash prize for all draw configurations. Otherwise it is empty.
      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV() || (CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(0)
          && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(Bralavia.Constants.Legacy.ENUM_DRAW_CONFIGURATION.ALL)))
      {
        _str_total_pending = Resource.String("STR_RAFFLE_PRICE_PAYMENT");
      }
      else
      {
        _str_total_pending = "";
      }

      AddString("STR_VOUCHER_GROSS_PRIZES", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_TAXES");
      AddString("STR_VOUCHER_TAXES", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_TAX_RETURNING_ON_PRIZE_COUPON");
      AddString("STR_VOUCHER_ROUNDING", _str_total_pending);

      _str_total_pending = Resource.String("STR_FRM_CASH_DESK_PRIZE_PAYED");
      AddString("STR_VOUCHER_TOTAL_PRIZES", _str_total_pending);

      _str_total_pending = CashierSessionStats.prize_taxes_1_name;
      AddString("STR_VOUCHER_TAX_ON_PRIZE_1", _str_total_pending);

      _str_total_pending = CashierSessionStats.prize_taxes_2_name;
      AddString("STR_VOUCHER_TAX_ON_PRIZE_2", _str_total_pending);

      // The cash-in tax caption comes from a general parameter and falls back to the movement type
      // resource. The row appears when the tax is enabled or split 1 of the tax is positive.
      if (Tax.SpecialTaxes.BillIn.IsCashierCashInTaxEnabled() || CashierSessionStats.cash_in_tax_split1 > 0)
      {
        _str_total_pending = GeneralParam.GetString("Cashier", "CashInTax.Name", Resource.String("STR_MOVEMENT_TYPE_CASH_IN_TAX"));
        AddString("STR_VOUCHER_CASH_IN_TAX", _str_total_pending);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_IN_TAX", "");
        AddString("VOUCHER_CASH_IN_TAX", "");
      }

      // Tax provisions are always cleared, and CashDeskOverview clears them again.
      AddString("STR_VOUCHER_TAX_PROVISIONS", "");
      AddString("VOUCHER_TAX_PROVISIONS", "");

      // The custody row appears when custody is enabled or the session has either a positive
      // custody amount or a positive custody return.
      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody > 0 || CashierSessionStats.tax_custody_return > 0)
      {
        _str_total_pending = WELVOLIA.CommonA.Misc.TaxCustodyName();
        AddString("STR_VOUCHER_CUSTODY", _str_total_pending);
      }
      else
      {
        AddString("STR_VOUCHER_CUSTODY", "");
        AddString("VOUCHER_CUSTODY", "");
      }

      // The bill-in tax row appears when that tax is enabled or the session collected a positive
      // amount. Its caption comes from the tax's own concept text.
      if (WELVOLIA.CommonA.Misc.IsIPLyCCashInTaxEnabled() || CashierSessionStats.tax_bill_in > 0)
      {
        _str_total_pending = Tax.SpecialTaxes.BillIn.TaxConcept();
        AddString("STR_VOUCHER_TAX_RESULT_BILL_IN", _str_total_pending);
      }
      else
      {
        AddString("STR_VOUCHER_TAX_RESULT_BILL_IN", "");
        AddString("VOUCHER_TAX_RESULT_BILL_IN", "");
      }

      _str_total_pending = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_TAXES", _str_total_pending);

      if (_voucher_mode == 8)
      {
        // Mode 8 adds order payment and bank card rows and fills their amounts here. The bank card
        // amount sums card payments and card cash advances, so 300 plus 50 gives 350. Other modes
        // clear all four tokens.
        _str_total_pending = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
        AddString("STR_ORDER_PAYMENT", Resource.String("STR_UC_BANK_CHECK_PAYMENTS"));
        AddString("STR_BANK_CARD_OPERATION", Resource.String("STR_UC_BANK_CREDIT_CARD_PAYMENT"));
        AddCurrency("ORDER_PAYMENT_VALUE", CashierSessionStats.payment_orders);
        AddCurrency("BANK_CARD_OPERATION_VALUE", CashierSessionStats.total_bank_card + CashierSessionStats.total_cash_advance_bank_card);
      }
      else
      {
        _str_total_pending = Resource.String("STR_UC_BANK_TOTAL");
        AddString("STR_ORDER_PAYMENT", string.Empty);
        AddString("STR_BANK_CARD_OPERATION", string.Empty);
        AddString("ORDER_PAYMENT_VALUE", string.Empty);
        AddString("BANK_CARD_OPERATION_VALUE", string.Empty);
      }
      // The result caption is the net balance caption in mode 8 and the general total caption
      // otherwise.
      AddString("STR_VOUCHER_CASH_DESK_RESULT", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_HANDPAYS");
      AddString("STR_VOUCHER_HANDPAYS_TITLE", _str_total_pending);

      // Any payment ticket mode other than Default switches the handpays caption to a different
      // resource.
      if (WELVOLIA.CommonA.PaymentTicket.GetPaymentTicketMode() != WELVOLIA.CommonA.PaymentTicket.PaymentTicketMode.Default)
      {
        _str_total_pending = Resource.String("STR_VOUCHER_CARD_HANDPAY_017");
      }
      else
      {
        _str_total_pending = Resource.String("STR_VOUCHER_CARD_HANDPAY_005");
      }
      AddString("STR_VOUCHER_HANDPAYS", _str_total_pending);

      // Payment Tickets
      _str_total_pending = Resource.String("STR_VOUCHER_PAYMENT_TICKET_TOTAL");
      AddString("STR_VOUCHER_PAYMENT_TICKET_TOTAL", _str_total_pending);

      //Taxes
      if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
      {
        // Uses IsGamingHallModeEnabled, the same test CashDeskOverview uses when it writes the
        // taxes total value and its hidden flag.
        _str_total_pending = Resource.String("STR_VOUCHER_GAMINGHALL_TAXES_TOTAL");
        AddString("STR_VOUCHER_GAMINGHALL_TAXES_TOTAL", _str_total_pending);
      }

      _str_total_pending = Resource.String("STR_FRM_VOUCHERS_REPRINT_082");
      AddString("STR_PAYMENT_TICKETS_VOUCHER_HANDPAYS", _str_total_pending);

      _str_total_pending = Resource.String("STR_VOUCHER_CARD_HANDPAY_014");
      AddString("STR_VOUCHER_CANCELLATION_HANDPAYS", _str_total_pending);

      _str_total_pending = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_HANDPAYS", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_PROMOTION_REDEEMABLE");
      AddString("STR_VOUCHER_PROMO_RE", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_PROMOTION_NON_REDEEMABLE");
      AddString("STR_VOUCHER_PROMO_NR", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_NRE_TO_RE");
      AddString("STR_VOUCHER_NR_TO_RE", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_CANCEL_PROMOTION_REDEEMABLE");
      AddString("STR_VOUCHER_CANCEL_PROMO_RE", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_CANCEL_PROMOTION_NON_REDEEMABLE");
      AddString("STR_VOUCHER_CANCEL_PROMO_NR", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_CANCEL_PROMOTION_NON_REDEEMABLE");
      AddString("STR_VOUCHER_TOTAL_PRIZES", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_DEPOSIT");
      AddString("STR_VOUCHER_DEPOSITS", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_WITHDRAW");
      AddString("STR_VOUCHER_WITHDRAW", _str_total_pending);

      if (CashierTransfer.IsEnabled() || CashierSessionStats.session_transfers_input != 0)
      {
        // Transfer rows show when transfers are enabled or the session has a non-zero amount. The
        // amount is written with ToString rather than AddCurrency, so it goes in as plain text.
        AddString("STR_VOUCHER_CASHIER_TRANSFER_IN", CashierTransferReceive.Concept());
        AddString("VOUCHER_CASHIER_TRANSFER_IN", CashierSessionStats.session_transfers_input.ToString());
      }
      else
      {
        AddString("STR_VOUCHER_CASHIER_TRANSFER_IN", "");
        AddString("VOUCHER_CASHIER_TRANSFER_IN", "");
      }

      if (CashierTransfer.IsEnabled() || CashierSessionStats.session_transfers_output != 0)
      {
        // Same rule for outgoing transfers, using the send concept and the output amount.
        AddString("STR_VOUCHER_CASHIER_TRANSFER_OUT", CashierTransferSend.Concept());
        AddString("VOUCHER_CASHIER_TRANSFER_OUT", CashierSessionStats.session_transfers_output.ToString());
      }
      else
      {
        AddString("STR_VOUCHER_CASHIER_TRANSFER_OUT", "");
        AddString("VOUCHER_CASHIER_TRANSFER_OUT", "");
      }

      AddString("STR_VOUCHER_ENTRIES_TITLE", Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN"));

      AddString("STR_VOUCHER_EXITS_TITLE", Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT"));

      // The parameter is compared as a string, so any value other than "1", including a missing
      // value, clears the kiosk title.
      if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
      {
        _str_total_pending = Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK");
        AddString("STR_VOUCHER_TITLE_EXTERNAL_KIOSK", _str_total_pending);
      }
      else
      {
        AddString("STR_VOUCHER_TITLE_EXTERNAL_KIOSK", "");
      }

      _str_total_pending = Resource.String("STR_UC_BANK_CHECK_PAYMENTS");
      AddString("STR_VOUCHER_CHECK_PAYMENTS", _str_total_pending);

      _str_total_pending = Resource.String("STR_UC_BANK_CREDIT_CARD_PAYMENT");
      AddString("STR_VOUCHER_CREDIT_CARD_RECHARGES", _str_total_pending);

      // In TV mode the check row is hidden when checks, check cash advances and their commissions
      // add up to zero. For example, 0 + 0 + 0 hides the row, while 0 + 40 + 2 shows it. Outside
      // TV mode the caption always appears. Both operands of & are evaluated.
      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV() & ((CashierSessionStats.total_check + CashierSessionStats.cash_advance_check
                                     + CashierSessionStats.cash_advance_check_comissions) == 0))
      {
        AddString("STR_VOUCHER_CHECK_RECHARGES", "");
        AddString("VOUCHER_CHECK_RECHARGES", "");
      }
      else
      {
        _str_total_pending = Resource.String("STR_UC_BANK_CHECK_RECHARGE");
        AddString("STR_VOUCHER_CHECK_RECHARGES", _str_total_pending);
      }

      // Same TV-mode rule for currency exchange: a zero exchange total hides the row, and any
      // other case shows the caption.
      if ((WELVOLIA.CommonA.Misc.IsVoucherModeTV() & (CashierSessionStats.total_currency_exchange == 0)))
      {
        AddString("STR_VOUCHER_CURRENCY_EXCHANGES", "");
        AddString("VOUCHER_CURRENCY_EXCHANGES", "");
      }
      else
      {
        _str_total_pending = Resource.String("STR_CURRENCY_EXCHANGE");
        AddString("STR_VOUCHER_CURRENCY_EXCHANGES", _str_total_pending);
      }

      // The exchange return caption exists only with multi-currency exchange. CashDeskOverview
      // writes the amount under the same test.
      if (WELVOLIA.CommonA.Misc.IsMultiCurrencyExchangeEnabled())
      {
        _str_total_pending = Resource.String("STR_VOUCHER_MULTI_EXCHANGE_DEVOLUTION");
        AddString("STR_VOUCHER_DEVOLUTION_EXCHANGE", _str_total_pending);
      }
      else
      {
        AddString("STR_VOUCHER_DEVOLUTION_EXCHANGE", "");
      }


      // The C2GO row is visible when open/close loop is enabled or the session's
      // recharge-plus-withdraw total is non-zero. Its caption comes from a general parameter that
      // defaults to "Card2Go".
      _str_total_pending = ((Misc.IsOpenCloseLoopEnabled()) || (CashierSessionStats.c2go_total_recharge_plus_withdraw != 0)) ? "" : "hidden";
      AddString("STR_VOUCHER_C2GO_VISIBLE", _str_total_pending);

      _str_total_pending = ((Misc.IsOpenCloseLoopEnabled()) || (CashierSessionStats.c2go_total_recharge_plus_withdraw != 0))
                              ? GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go") : "";
      AddString("STR_VOUCHER_C2GO", _str_total_pending);

      // Table sales without liquidity.
      string _html;
      // When sale registering at tables is enabled or the session has a positive chip sale total,
      // a full table row is built as raw HTML.
      if (GeneralParam.GetBoolean("GamingTables", "Cashier.RegisterChipSaleAtTableEnabled")
        || CashierSessionStats.chips_sale_register_total > 0)
      {
        _html = "<tr>";
        _html += "<td class='left'>";
        _html += Resource.String("STR_VOUCHER_CHIP_SALE_REGISTER") + "</td>";
        _html += "<td class='middle'>";
        _html += "<td class='right'>";
        _html += "@VOUCHER_CHIPS_SALE_REGISTER</td>";
        _html += "</tr>";
        _html += "<tr><td class='separator' colspan='2'>&#32;</td></tr>";
        // SetParameterValue takes the token with its leading @, while AddString calls here pass
        // bare names. The inserted row contains @VOUCHER_CHIPS_SALE_REGISTER, which
        // CashDeskOverview fills afterwards.
        SetParameterValue("@STR_VOUCHER_CHIPS_SALE_REGISTER", _html);
      }
      else
      {
        AddString("STR_VOUCHER_CHIPS_SALE_REGISTER", "");
        AddString("VOUCHER_CHIPS_SALE_REGISTER", "");
      }

      AddString("STR_VOUCHER_POINTS_AS_CASHIN", Resource.String("STR_UC_BANK_REDEEMABLE_CASH_IN"));

      // CREDIT LINE.
      if (WELVOLIA.CommonA.Misc.IsCreditLineEnabled())
      {
        // The credit line marker caption appears only when credit lines are enabled;
        // CashDeskOverview applies the same test to the amount.
        _str_total_pending = Resource.String("STR_CREDIT_LINE_MARKER_VOUCHER");
        AddString("STR_VOUCHER_CREDIT_LINE_MARKER", _str_total_pending);
      }
      else
      {
        AddString("STR_VOUCHER_CREDIT_LINE_MARKER", "");
      }

      // Mode 8 captions the national balance as total cash movement, while other modes use the net
      // balance caption, the reverse of the result caption above.
      if (_voucher_mode == 8)
      {
        _str_total_pending = Resource.String("STR_UC_BANK_TOTAL_CASH_MOVEMENT");
      }
      else
      {
        _str_total_pending = Resource.String("STR_FRM_CASH_DESK_NET_BALANCE");
      }
      this.AddString("STR_VOUCHER_NATIONAL_BALANCE", _str_total_pending);

      CurrencyIsoType _currency = new CurrencyIsoType();
      _currency.IsoCode = ParametersOverview.CurrencyIsoCode;
      _currency.Type = CurrencyExchangeType.CURRENCY;

      // When the session does not show short and over, the short and over captions are cleared.
      // CashDeskOverview clears the matching values under the same flag.
      if (!CashierSessionStats.show_short_over)
      {
        AddString("STR_VOUCHER_COLLECTED_NATIONAL_BALANCE", "");
        AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", "");
        AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", "");
      }

      _str_total_pending = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED");
      AddString("STR_VOUCHER_COLLECTED_NATIONAL_BALANCE", _str_total_pending);

      // Vouchers printed from the cashier leave out the expiration section, both the title and the
      // three captions.
      if (ParametersOverview.FromCashier)
      {
        AddString("STR_VOUCHER_EXPIRATIONS_TITLE", "");
        AddString("STR_VOUCHER_EXPIRATION_DEV", "");
        AddString("STR_VOUCHER_EXPIRATION_PRIZE", "");
        AddString("STR_VOUCHER_EXPIRATION_NR", "");
      }
      else
      {
        _str_total_pending = Resource.String("STR_UC_BANK_EXPIRATION");
        AddString("STR_VOUCHER_EXPIRATIONS_TITLE", _str_total_pending);

        // In TITO mode without Mico2, the expiration rows describe expired tickets, and this
        // method also writes their amounts from the ticket expiration totals.
        if (_is_tito_mode && !_is_mico2)
        {
          _str_total_pending = Resource.String("STR_VOUCHER_TITO_TICKET_REDEEMABLE");
          AddString("STR_VOUCHER_EXPIRATION_DEV", _str_total_pending);
          AddCurrency("VOUCHER_EXPIRATION_DEV", CashierSessionStats.tickets_expired_redeemable);

          _str_total_pending = Resource.String("STR_VOUCHER_TITO_TICKET_PROMO_REDEEMABLE");
          AddString("STR_VOUCHER_EXPIRATION_PRIZE", _str_total_pending);
          AddCurrency("VOUCHER_EXPIRATION_PRIZE", CashierSessionStats.tickets_expired_promo_redeemable);

          _str_total_pending = Resource.String("STR_VOUCHER_TITO_TICKET_PLAYABLE");
          AddString("STR_VOUCHER_EXPIRATION_NR", _str_total_pending);
          AddCurrency("VOUCHER_EXPIRATION_NR", CashierSessionStats.tickets_expired_promo_no_redeemable);
        }
        else
        {
          // Other modes use the account expiration captions only. CashDeskOverview writes their
          // amounts from the redeemable and non-redeemable expiration totals.
          _str_total_pending = Resource.String("STR_UC_BANK_EXPIRED_REDEEMABLE_REFUND");
          AddString("STR_VOUCHER_EXPIRATION_DEV", _str_total_pending);


          _str_total_pending = Resource.String("STR_UC_BANK_EXPIRED_REDEEMABLE_WINNINGS");
          AddString("STR_VOUCHER_EXPIRATION_PRIZE", _str_total_pending);

          _str_total_pending = Resource.String("STR_UC_BANK_EXPIRED_NON_REDEEMABLE");
          AddString("STR_VOUCHER_EXPIRATION_NR", _str_total_pending);
        }
      }

      // Three captions are chosen together: pending, collected and cash over. An empty cash-over
      // caption later hides the overcash row.
      if (_is_tito_mode && !_is_mico2)
      {
        _str_pending = Resource.String("STR_VOUCHER_STACKER_PENDING");

        _str_collect = Resource.String("STR_VOUCHER_STACKER_COLLECTED");
        // The cash over row takes the same caption as a cashier's session.
        if (_mb_register_shortfall_on_deposit)
        {
          _str_total_pending = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL");
        }
        else
        {
          _str_total_pending = Resource.String("STR_VOUCHER_CASH_OVER");
        }
      }
      else
      {
        // Outside TITO-without-Mico2, the captions depend on the kind of user that owns the
        // session.
        switch (ParametersOverview.UserType)
        {
          // An unassigned user gets the backordered and acceptor-collected captions, plus a
          // cash-over caption that follows the shortfall setting.
          case GU_USER_TYPE.NOT_ASSIGNED:
            _str_pending = Resource.String("STR_VOUCHER_BACKORDERED");

            _str_collect = Resource.String("STR_VOUCHER_COLLECTED_MB_ACCEPTOR");
            if (_mb_register_shortfall_on_deposit)
            {
              _str_total_pending = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL");
            }
            else
            {
              _str_total_pending = Resource.String("STR_VOUCHER_CASH_OVER");
            }
            break;

          // Cashier users and redemption users share the pending amount and mobile-bank collected
          // captions.
          case GU_USER_TYPE.USER:
          case GU_USER_TYPE.SYS_REDEMPTION:
            _str_pending = Resource.String("STR_UC_BANK_PENDING_AMOUNT");

            _str_collect = Resource.String("STR_VOUCHER_COLLECTED_MB");
            if (_mb_register_shortfall_on_deposit)
            {
              _str_total_pending = Resource.String("STR_VOUCHER_CASH_OVER_SHORTFALL");
            }
            else
            {
              _str_total_pending = Resource.String("STR_VOUCHER_CASH_OVER");
            }
            break;

          // Acceptors and promo boxes get acceptor captions and no cash-over caption, so their
          // overcash row is hidden.
          case GU_USER_TYPE.SYS_ACCEPTOR:
          case GU_USER_TYPE.SYS_PROMOBOX:
            _str_pending = Resource.String("STR_VOUCHER_PENDING_ACCEPTORS");
            _str_collect = Resource.String("STR_UC_BANK_COLLECTED_ACCEPTORS");
            _str_total_pending = "";
            break;
          // The TITO system user has no cash-over caption. It gets stacker captions only on the
          // Mexico route and empty pending and collected captions otherwise.
          case GU_USER_TYPE.SYS_TITO:
            _str_total_pending = "";
            if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
            {
              _str_pending = Resource.String("STR_VOUCHER_STACKER_PENDING");
              _str_collect = Resource.String("STR_VOUCHER_STACKER_COLLECTED");
              break;
            }
            _str_pending = "";
            _str_collect = "";
            break;
          // Any other user type clears all three captions.
          default:
            _str_pending = "";
            _str_collect = "";
            _str_total_pending = "";
            break;
        }
      }

      // The three captions are written once, after every branch has set each variable.
      AddString("STR_VOUCHER_PENDING_AMOUNT", _str_pending);
      AddString("STR_VOUCHER_CASH_OVER", _str_total_pending);
      AddString("STR_VOUCHER_ACCEPTORS_DEPOSITS", _str_collect);

      if (GeneralParam.Value("ExternalKiosk", "Enabled") == "1")
      {
        // The kiosk balance row writes its amount here, not in CashDeskOverview, using the same
        // string test on the kiosk parameter.
        AddString("STR_BALANCE_TITLE_EXTERNAL_KIOSK", Resource.String("STR_VOUCHER_TITLE_EXTERNAL_KIOSK"));
        AddCurrency("BALANCE_TOTAL_EXTERNAL_KIOSK", CashierSessionStats.external_kiosk_total);
      }
      else
      {
        AddString("STR_BALANCE_TITLE_EXTERNAL_KIOSK", "");
        AddString("BALANCE_TOTAL_EXTERNAL_KIOSK", "");
      }

      // CashAdvance concept
      if (WELVOLIA.CommonA.CurrencyExchange.IsCashAdvanceEnabled() || CashierSessionStats.total_cash_advance.SqlMoney > 0)
      {
        // The cash advance row shows when cash advance is enabled or the session has a positive
        // amount. TV mode still drops it when the amount is zero.
        if (WELVOLIA.CommonA.Misc.IsVoucherModeTV() & (CashierSessionStats.total_cash_advance.SqlMoney == 0))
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


      // The same class token hides every TITO-only cell, including those in the ticket table that
      // CashDeskOverview inserts.
      AddString("STR_TITO_VISIBLE", _is_tito_mode && !_is_mico2 ? "" : "hidden");

      AddString("STR_MB_PENDING_VISIBLE", _show_mb_pending_and_recollect ? "" : "hidden");

      // The overcash row needs both the mobile-bank rows and a non-empty cash-over caption, so
      // acceptors, promo boxes and the TITO user never show it.
      AddString("STR_MB_OVERCASH_VISIBLE",
                _show_mb_pending_and_recollect
                && !string.IsNullOrEmpty(_str_total_pending) ? "" : "hidden");

      // Mobile-bank deposits show only when the voucher is not from the cashier and mobile-bank
      // rows are shown. Both operands of & are evaluated.
      AddString("STR_MB_DEPOSITS_VISIBLE",
          !ParametersOverview.FromCashier
          & _show_mb_pending_and_recollect ? "" : "hidden");

      AddString("STR_FROM_CASHIER_HIDDEN", ParametersOverview.FromCashier ? "hidden" : "");

      // The payment-ticket handpays row is hidden outside TITO mode or when payment tickets run in
      // Default mode.
      AddString("STR_HIDDEN_PAYMENT_TICKETS_VOUCHER_HANDPAYS",
         (!Common.TITO.Utils.IsTitoMode() || WELVOLIA.CommonA.PaymentTicket.GetPaymentTicketMode() == WELVOLIA.CommonA.PaymentTicket.PaymentTicketMode.Default) ? "hidden" : "");

      // The plain payment-tickets handpays row is the gaming hall counterpart. It shows only in
      // gaming hall mode with a non-default payment ticket mode.
      AddString("STR_HIDDEN_PAYMENT_TICKETS_HANDPAYS",
         Misc.IsGamingHallMode()
         && WELVOLIA.CommonA.PaymentTicket.GetPaymentTicketMode() != WELVOLIA.CommonA.PaymentTicket.PaymentTicketMode.Default ? "" : "hidden");
      //
      // Reception.
      //
      if (!Misc.IsGamingHallMode())
      {
        // Gaming hall mode gives reception concepts separate in and out captions; other modes
        // reuse one caption for both.
        _str_total_pending = Resource.String("STR_VOUCHER_CONCEPTS");
      }
      else
      {
        _str_total_pending = Resource.String("STR_VOUCHER_CONCEPTS_IN");
      }
      AddString("STR_VOUCHER_CONCEPTS_IN", _str_total_pending);
      AddCurrency("VOUCHER_CONCEPTS_IN", CashierSessionStats.concepts_input);

      //
      // Split concept
      //
      if (((WELVOLIA.CommonA.Misc.ApplySplitConcept(-1, OperationCode.NOT_SET, Bralavia.Enums.CASHIER_MOVEMENT.OPERATION) && CashierSessionStats.splitconcept_a > 0))
         || (!WELVOLIA.CommonA.Misc.ApplySplitConcept(-1, OperationCode.NOT_SET, Bralavia.Enums.CASHIER_MOVEMENT.OPERATION) && CashierSessionStats.splitconcept_a > 0))
      {
        _str_total_pending = WELVOLIA.CommonA.Misc.GetSplitConceptName();
        AddString("STR_VOUCHER_SPLITCONCEPT", _str_total_pending);
        AddCurrency("VOUCHER_SPLITCONCEPT", CashierSessionStats.splitconcept_a);
      }
      else
      {
        AddString("STR_VOUCHER_SPLITCONCEPT", "");
        AddString("VOUCHER_SPLITCONCEPT", "");
      }

      // Entrance rows show in entrances reception mode or when the session recorded a non-zero
      // entrance amount.
      if (Entrance.GetReceptionMode() == WELVOLIA.Common.Entrances.Enums.ENUM_RECEPTION_MODE.ENTRANCES || CashierSessionStats.entrances_input != 0)
      {
        _str_total_pending = Resource.String("STR_MOVEMENT_TYPE_CUSTOMER_ENTRANCE");
        AddString("STR_VOUCHER_ENTRANCES_IN", _str_total_pending);
        AddCurrency("VOUCHER_ENTRANCES_IN", CashierSessionStats.entrances_input);
      }
      else
      {
        AddString("STR_VOUCHER_ENTRANCES_IN", "");
        AddString("VOUCHER_ENTRANCES_IN", "");
      }

      if (!Misc.IsGamingHallMode())
      {
        _str_total_pending = Resource.String("STR_VOUCHER_CONCEPTS");
      }
      else
      {
        _str_total_pending = Resource.String("STR_VOUCHER_CONCEPTS_OUT");
      }
      AddString("STR_VOUCHER_CONCEPTS_OUT", _str_total_pending);
      AddCurrency("VOUCHER_CONCEPTS_OUT", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.concepts_output);

      //
      // Gaming Hall
      //
      if (Misc.IsGamingHallMode())
      {
        // Every gaming hall visibility flag is set to true, so each hidden token below always
        // resolves to an empty string in this branch.
        _gaming_hall_refill_to_cashier = true;
        _gaming_hall_refill_to_cage = true;
        _gaming_hall_collect_to_cashier = true;
        _gaming_hall_collect_to_cage = true;
        _gaming_hall_withdraw_money = true;

        // Refill, collect, withdraw and kiosk amounts are written here with their captions,
        // because only the gaming hall template carries these tokens.
        _str_total_pending = Resource.String("STR_VOUCHER_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER");
        AddString("STR_VOUCHER_TOTAL_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER", _str_total_pending);
        AddCurrency("VOUCHER_TOTAL_REFILL_TO_CASHIER", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.refill_amount_to_cashier);
        AddString("STR_HIDDEN_VOUCHER_TOTAL_REFILL_TO_CASHIER", (_gaming_hall_refill_to_cashier ? "" : "hidden"));
        AddCurrency("VOUCHER_TOTAL_REFILL_TO_CAGE", CashierSessionStats.refill_amount_to_cage);
        AddString("STR_HIDDEN_VOUCHER_TOTAL_REFILL_TO_CAGE", (_gaming_hall_refill_to_cage ? "" : "hidden"));
        AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CASHIER", CashierSessionStats.collect_amount_to_cashier);
        AddString("STR_HIDDEN_VOUCHER_TOTAL_COLLECT_TO_CASHIER", (_gaming_hall_collect_to_cashier ? "" : "hidden"));
        AddCurrency("VOUCHER_TOTAL_COLLECT_TO_CAGE", CashierSessionStats.collect_amount_to_cage);
        AddString("STR_HIDDEN_VOUCHER_TOTAL_COLLECT_TO_CAGE", (_gaming_hall_collect_to_cage ? "" : "hidden"));
        AddCurrency("VOUCHER_TOTAL_ADD_AMOUNT_TO_COLLECT_FROM_CASHIER", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.add_amount_to_collect_from_cashier);
        // The gaming hall balance is the unadjusted final balance; the Company B deduction applied
        // in CashDeskOverview does not reach it.
        AddCurrency("VOUCHER_GAMING_HALL_BALANCE", CashierSessionStats.final_balance);

        _str_total_pending = Resource.String("STR_VOUCHER_OPERATIONAL_DEPOSITS");
        AddString("STR_VOUCHER_OPERATIONAL_DEPOSITS", _str_total_pending);
        AddString("STR_HIDDEN_VOUCHER_OPERATIONAL_DEPOSITS", "");
        // The operational deposits row is always visible in gaming hall mode, and its value is
        // written with the boolean argument set to true.
        AddCurrency("VOUCHER_OPERATIONAL_DEPOSITS", true, CashierSessionStats.operational_deposits);

        _str_total_pending = Resource.String("STR_VOUCHER_TOTAL_REFILL");
        AddString("STR_VOUCHER_TOTAL_REFILL", _str_total_pending);

        _str_total_pending = Resource.String("STR_VOUCHER_TOTAL_COLLECT");
        AddString("STR_VOUCHER_TOTAL_COLLECT", _str_total_pending);

        _str_total_pending = Resource.String("STR_VOUCHER_TOTAL_WITHDRAWMONEY");
        AddString("STR_VOUCHER_TOTAL_WITHDRAWMONEY", _str_total_pending);
        AddCurrency("VOUCHER_TOTAL_WITHDRAWMONEY", CashierSessionStats.add_withdrawmoney_amount_to_cashier);
        AddString("STR_HIDDEN_VOUCHER_TOTAL_WITHDRAWMONEY", (_gaming_hall_withdraw_money ? "" : "hidden"));

        _str_total_pending = Resource.String("STR_VOUCHER_KIOSK_REFILL");
        AddString("STR_VOUCHER_KIOSK_REFILL", _str_total_pending);
        AddCurrency("VOUCHER_KIOSK_REFILL", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.kiosk_refill);

        _str_total_pending = Resource.String("STR_VOUCHER_KIOSK_WITHDRAWALS");
        AddString("STR_VOUCHER_KIOSK_WITHDRAWALS", _str_total_pending);
        AddCurrency("VOUCHER_KIOSK_WITHDRAWALS", CashierSessionStats.kiosk_withdrawal);
      }


    } // LoadVoucherResources

    /// <summary>
    /// Fills the captions of the Company B template. It shares with CashDeskOverviewB the token
    /// names for entries, refunds, totals and result, so the two calls together complete that
    /// template.
    /// </summary>
    private void LoadVoucherResourcesB(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                        ParametersCashDeskOverview ParametersOverview)
    {
      String _str;
      string _cash_balance;

      _str = Resource.String("STR_VOUCHER_CASH_BALANCE_TITLE");
      // With ShowBoth the title becomes "<title>: <Company B label>" through String.Format; any
      // other summary mode keeps the plain title.
      if (ParametersOverview.ModeSummary == ModeCashSummary.ShowBoth)
      {
        _cash_balance = String.Format("{0}: {1}", _str, Resource.String("STR_COMPANY_B"));
        _str = _cash_balance;

      }
      else
      {
        _cash_balance = _str;
      }
      AddString("STR_VOUCHER_CASH_BALANCE_TITLE", _str);


      _str = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN");
      AddString("STR_VOUCHER_ENTRIES_TITLE", _str);

      // Both the entry and refund captions use the Company B split name as passed in. Unlike the
      // regular pass, no fallback fills it when it is empty.
      _str = CashierSessionStats.split_b_name;
      AddString("STR_VOUCHER_B_TOTAL_IN", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_ENTRIES", _str);

      _str = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT");
      AddString("STR_VOUCHER_EXITS_TITLE", _str);

      _str = CashierSessionStats.split_b_name;
      AddString("STR_VOUCHER_B_TOTAL_REFUND", _str);

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      AddString("STR_VOUCHER_TOTAL_OUTPUTS", _str);

      // TV mode captions the result as net balance, and other modes as total.
      _str = WELVOLIA.CommonA.Misc.IsVoucherModeTV() ? Resource.String("STR_FRM_CASH_DESK_NET_BALANCE") : Resource.String("STR_UC_BANK_TOTAL");
      AddString("STR_VOUCHER_CASH_DESK_RESULT", _str);

    } // LoadVoucherResourcesB

    /// <summary>
    /// Builds a four-column table of liabilities at the session's start and end: redeemable,
    /// promotional redeemable, promotional non-redeemable and their total. Each row shows the start
    /// balance, the end balance and the increment.
    /// </summary>
    private String LiabilitiesHTML(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      // Shown in place of any value whose snapshot has no data.
      const String _EMPTY_BALANCE = "---";

      StringBuilder _sb;
      String _str_from;
      String _str_to;
      String _str_inc;

      _sb = new StringBuilder();
      _sb.AppendLine(" <table border='0' align='left' cellpadding='0' cellspacing='0' width='100%'>");
      _sb.AppendLine("  \t<tr style='height: 15px;'> ");
      _sb.AppendLine("  \t  <td class=\"left\" style='width: 23%;'>" + Resource.String("STR_UC_BANK_LIABILITIES") + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; ' >" + Resource.String("STR_UC_BANK_INITIAL") + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; ' >" + Resource.String("STR_UC_BANK_FINAL") + "</td> ");
      _sb.AppendLine("  \t  <td class=\"right\" style='width: 29%; ' >" + Resource.String("STR_UC_BANK_INCREMENT") + "</td> ");
      _sb.AppendLine("  \t</tr> ");

      _str_from = _EMPTY_BALANCE;
      _str_to = _EMPTY_BALANCE;
      _str_inc = _EMPTY_BALANCE;
      // A side without data prints "---", and the increment needs both sides. For example, from
      // 100 to 150 gives an increment of 50. If only the end snapshot exists, the row reads "---",
      // 150, "---".
      if (CashierSessionStats.liabilities_from.has_data)
      {
        _str_from = CashierSessionStats.liabilities_from.re_balance.ToString();
      }
      if (CashierSessionStats.liabilities_to.has_data)
      {
        _str_to = CashierSessionStats.liabilities_to.re_balance.ToString();
      }
      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        _str_inc = (CashierSessionStats.liabilities_to.re_balance - CashierSessionStats.liabilities_from.re_balance).ToString();
      }
      _sb.AppendLine("  \t<tr style='height: 15px; '> ");
      _sb.AppendLine("  \t  <td class=\"left\" style='width: 23%; '>" + Resource.String("STR_VOUCHER_RE_PROMO_LOST") + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; '>" + _str_from + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; '>" + _str_to + "</td>  ");
      _sb.AppendLine("  \t  <td class=\"right\" style='width: 29%; '>" + _str_inc + "</td> ");
      _sb.AppendLine("  \t</tr> ");

      _str_from = _EMPTY_BALANCE;
      _str_to = _EMPTY_BALANCE;
      _str_inc = _EMPTY_BALANCE;
      if (CashierSessionStats.liabilities_from.has_data)
      {
        _str_from = CashierSessionStats.liabilities_from.promo_re_balance.ToString();
      }
      if (CashierSessionStats.liabilities_to.has_data)
      {
        _str_to = CashierSessionStats.liabilities_to.promo_re_balance.ToString();
      }
      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        _str_inc = (CashierSessionStats.liabilities_to.promo_re_balance - CashierSessionStats.liabilities_from.promo_re_balance).ToString();
      }
      _sb.AppendLine("  \t<tr style='height: 15px; '> ");
      _sb.AppendLine("  \t  <td class=\"left\" style='width: 23%; '>" + Resource.String("STR_UC_BANK_PROMO_RE") + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; '>" + _str_from + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; '>" + _str_to + "</td> ");
      _sb.AppendLine("  \t  <td class=\"right\" style='width: 29%; '>" + _str_inc + "</td> ");
      _sb.AppendLine("  \t</tr> ");

      _str_from = _EMPTY_BALANCE;
      _str_to = _EMPTY_BALANCE;
      _str_inc = _EMPTY_BALANCE;
      if (CashierSessionStats.liabilities_from.has_data)
      {
        _str_from = CashierSessionStats.liabilities_from.promo_nr_balance.ToString();
      }
      if (CashierSessionStats.liabilities_to.has_data)
      {
        _str_to = CashierSessionStats.liabilities_to.promo_nr_balance.ToString();
      }
      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        _str_inc = (CashierSessionStats.liabilities_to.promo_nr_balance - CashierSessionStats.liabilities_from.promo_nr_balance).ToString();
      }
      _sb.AppendLine("  \t<tr style='height: 15px; '> ");
      _sb.AppendLine("  \t  <td class=\"left\" style='width: 23%; '>" + Resource.String("STR_UC_BANK_PROMO_NR") + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; '>" + _str_from + "</td>   ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='width: 24%; '>" + _str_to + "</td>     ");
      _sb.AppendLine("  \t  <td class=\"right\" style='width: 29%; '>" + _str_inc + "</td> ");
      _sb.AppendLine("  \t</tr> ");

      _str_from = _EMPTY_BALANCE;
      _str_to = _EMPTY_BALANCE;
      _str_inc = _EMPTY_BALANCE;
      if (CashierSessionStats.liabilities_from.has_data)
      {
        // The total row adds the three balances of each snapshot. For example, 100 + 20 + 5 gives
        // a start total of 125.
        _str_from = (CashierSessionStats.liabilities_from.re_balance + CashierSessionStats.liabilities_from.promo_re_balance
                                                                     + CashierSessionStats.liabilities_from.promo_nr_balance).ToString();
      }
      if (CashierSessionStats.liabilities_to.has_data)
      {
        _str_to = (CashierSessionStats.liabilities_to.re_balance + CashierSessionStats.liabilities_to.promo_re_balance
                                                                     + CashierSessionStats.liabilities_to.promo_nr_balance).ToString();
      }
      if (CashierSessionStats.liabilities_from.has_data && CashierSessionStats.liabilities_to.has_data)
      {
        // The total increment sums the three per-row differences, which equals the end total minus
        // the start total. For example, (150-100) + (30-20) + (5-5) gives 60.
        _str_inc = ((CashierSessionStats.liabilities_to.re_balance - CashierSessionStats.liabilities_from.re_balance)
                    + (CashierSessionStats.liabilities_to.promo_re_balance - CashierSessionStats.liabilities_from.promo_re_balance)
                    + (CashierSessionStats.liabilities_to.promo_nr_balance - CashierSessionStats.liabilities_from.promo_nr_balance)).ToString();
      }
      _sb.AppendLine("  \t<tr style='height: 15px; '> ");
      _sb.AppendLine("  \t  <td class=\"left\" style='border-top: solid 2px black; width: 23%; '>" + Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_TOTAL") + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='border-top: solid 2px black; width: 24%; '> " + _str_from + "</td> ");
      _sb.AppendLine("  \t  <td class=\"middle\" style='border-top: solid 2px black; width: 24%; '>" + _str_to + "</td> ");
      _sb.AppendLine("  \t  <td class=\"right\" style='border-top: solid 2px black; width: 29%; '>" + _str_inc + "</td> ");
      _sb.AppendLine("  \t</tr> ");
      _sb.AppendLine(" </table> ");

      return _sb.ToString();
    }

    private String TitoTicketsHTML(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats, GU_USER_TYPE UserType, int CashierSessionId)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("<tr> ");
      _sb.AppendLine("   <td colspan=\"3\" style=\"height:15px;\"> ");
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("</tr> ");
      _sb.AppendLine("<tr> ");
      _sb.AppendLine("   <td colspan=\"3\" align=\"center\"> ");
      _sb.AppendLine("       <span style=\"font-weight:bold\"> ");
      _sb.AppendLine("           " + Resource.String("STR_VOUCHER_TITO_TICKETS_TITLE"));
      // With dual floor currency, the title is followed by the national currency, because these
      // ticket amounts are in that currency.
      if (WELVOLIA.Common.Misc.IsFloorDualCurrencyEnabled())
      {
        _sb.AppendLine(" - " + WELVOLIA.Common.CurrencyExchange.GetNationalCurrency());
      }
      _sb.AppendLine("       </span> ");
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("</tr> ");

      // The detailed per-kind rows appear only for cashier, unassigned and redemption users. The
      // SYS_TITO user, also allowed by the caller, gets only the title and the optional rows.
      if (UserType == GU_USER_TYPE.USER || UserType == GU_USER_TYPE.NOT_ASSIGNED || UserType == GU_USER_TYPE.SYS_REDEMPTION)
      {
        _sb.AppendLine("<tr> ");
        _sb.AppendLine("   <td class=\"left @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("       " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_TITLE"));
        _sb.AppendLine("   </td> ");
        _sb.AppendLine("   <td class=\"middle @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("   </td> ");
        _sb.AppendLine("   <td class=\"right @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("   </td> ");
        _sb.AppendLine("</tr> ");

        _sb.AppendLine("<tr>");
        _sb.AppendLine("   <td colspan=\"3\">");
        _sb.AppendLine("       <table> ");
        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_RE_CREATED"));
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        // Each detail row pairs a ticket count in the middle cell with its amount in the right
        // cell, both written with ToString.
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_printed_cashable_count.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_printed_cashable.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");

        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_PROMO_RE_CREATED"));
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_printed_promo_redeemable_count.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_printed_promo_redeemable.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");

        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_PROMO_NR_CREATED"));
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_printed_promo_no_redeemable_count.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_printed_promo_no_redeemable.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");

        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_RE_PAID"));
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE \">");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_paid_cashable_count.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_paid_cashable.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");
        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_PROMO_RE_PAID"));
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_paid_promo_redeemable_count.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cashier_paid_promo_redeemable.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");


        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_HANPAY_PAID"));
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cancelled_redeemable_handpay_count.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cancelled_redeemable_handpay.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");

        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_JACKPOT_PAID"));
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cancelled_redeemable_jackpot_count.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cancelled_redeemable_jackpot.ToString());
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");

        _sb.AppendLine("       </table> ");
        _sb.AppendLine("   </td>");
        _sb.AppendLine("</tr>");
      }

      // The expired-paid and swap-chips rows need TITO mode to be off or the session id to be
      // zero.
      if (!Common.TITO.Utils.IsTitoMode() || CashierSessionId == 0)
      {
        // The expired-paid row appears when the session paid a positive amount of expired tickets
        // or a grace-period mode is configured as non-zero.
        if (CashierSessionStats.tickets_cashier_expired_redeemed > 0 || GeneralParam.GetInt32("TITO", "Payment.GracePeriod.Mode") != 0)
        {
          _sb.AppendLine("<tr>");
          _sb.AppendLine("   <td colspan=\"3\">");
          _sb.AppendLine("       <table> ");
          _sb.AppendLine("         <tr> ");
          _sb.AppendLine("           <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
          _sb.AppendLine("             " + Resource.String("STR_PAID_EXPIRED") ?? "");
          _sb.AppendLine("           </td> ");
          _sb.AppendLine("           <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
          _sb.AppendLine("             " + CashierSessionStats.tickets_cashier_expired_redeemed_count.ToString());
          _sb.AppendLine("           </td> ");
          _sb.AppendLine("           <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
          _sb.AppendLine("             " + CashierSessionStats.tickets_cashier_expired_redeemed.ToString());
          _sb.AppendLine("           </td> ");
          _sb.AppendLine("         </tr> ");
          _sb.AppendLine("       </table> ");
          _sb.AppendLine("   </td>");
          _sb.AppendLine("</tr>");
        }

        // Swap-chips rows depend only on the TITA general parameter, which defaults to false.
        if (GeneralParam.GetBoolean("TITA", "Enabled", false))
        {
          _sb.AppendLine("<tr>");
          _sb.AppendLine("   <td colspan=\"3\">");
          _sb.AppendLine("       <table> ");
          _sb.AppendLine("         <tr> ");
          _sb.AppendLine("           <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
          _sb.AppendLine("             " + Resource.String("STR_SWAP_CHIPS") ?? "");
          _sb.AppendLine("           </td> ");
          _sb.AppendLine("           <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
          _sb.AppendLine("             " + CashierSessionStats.tickets_swap_chips_count.ToString());
          _sb.AppendLine("           </td> ");
          _sb.AppendLine("           <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
          _sb.AppendLine("             " + CashierSessionStats.tickets_swap_chips.ToString());
          _sb.AppendLine("           </td> ");
          _sb.AppendLine("         </tr> ");
          _sb.AppendLine("       </table> ");
          _sb.AppendLine("   </td>");
          _sb.AppendLine("</tr>");
        }
      }

      // The bold created and cancelled totals, followed by a separator row, use the same three
      // user types as the detail rows.
      if (UserType == GU_USER_TYPE.USER || UserType == GU_USER_TYPE.NOT_ASSIGNED || UserType == GU_USER_TYPE.SYS_REDEMPTION)
      {
        _sb.AppendLine("<tr>");
        _sb.AppendLine("   <td colspan=\"3\">");
        _sb.AppendLine("       <table class=\" border \">");
        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO  @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  <span style=\"font-weight:bold\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_TOTAL_CREATED") ?? "");
        _sb.AppendLine("                  </span> ");
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO  @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  <span style=\"font-weight:bold\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_created_count.ToString());
        _sb.AppendLine("                  </span> ");
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO  @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  <span style=\"font-weight:bold\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_created_amount.ToString());
        _sb.AppendLine("                  </span> ");
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");

        _sb.AppendLine("           <tr> ");
        _sb.AppendLine("              <td class=\"sub-leftTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  <span style=\"font-weight:bold\"> ");
        _sb.AppendLine("                  " + Resource.String("STR_VOUCHER_TITO_TICKETS_CASHIER_TOTAL_CANCELLED") ?? "");
        _sb.AppendLine("                  </span> ");
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"middleTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  <span style=\"font-weight:bold\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cancelled_count.ToString());
        _sb.AppendLine("                  </span> ");
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("              <td class=\"rightTITO @STR_TITO_VISIBLE\"> ");
        _sb.AppendLine("                  <span style=\"font-weight:bold\"> ");
        _sb.AppendLine("                  " + CashierSessionStats.tickets_cancelled_amount.ToString());
        _sb.AppendLine("                  </span> ");
        _sb.AppendLine("              </td> ");
        _sb.AppendLine("           </tr> ");

        _sb.AppendLine("       </table> ");
        _sb.AppendLine("   </td>");
        _sb.AppendLine("</tr> ");

        _sb.AppendLine("<tr>");
        _sb.AppendLine("  <td class='separator' colspan='3'>");
        _sb.AppendLine("&#32;</td>");
        _sb.AppendLine("</tr>");
      }

      return _sb.ToString();

    } // TitoTicketsHTML

    private string AdaptNegative(String Text)
    {
      String _ret;
      int _cont;
      Boolean _changed;
      int _n;

      _ret = "";

      _cont = 0;
      _changed = false;
      foreach (char _char in Text)
      {
        if (Int32.TryParse(_char.ToString(), out _n))
        {
          if (_cont == 0)
          {
            _ret = _ret + "<span>";
            _changed = true;
            _cont = 1;
          }
          if (_cont != 1)
            _ret = _ret + "</span><span>";
          _ret = _ret + _char;
          _cont = 1;
        }
        else
        {
          if (_cont == 0)
          {
            _ret = _ret + "<span>";
            _changed = true;
            _cont = 2;
          }
          if (_cont != 2)
            _ret = _ret + "</span><span>";
          _ret = _ret + _char;
          _cont = 2;
        }
      }

      if (_changed)
        _ret = _ret + "</span>";

      return _ret;
    }

    /// <summary>
    /// Builds the cash-out breakdown used only in TV voucher mode. It has a heading, cash payments,
    /// check payments and a total row under a top border.
    /// </summary>
    private string OthersOutputsSummary(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      StringBuilder _sb = new StringBuilder();
      string _str;

      _str = Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_OUT");
      _sb.AppendLine("<tr> ");
      _sb.AppendLine("   <td class=\"left\"> ");
      _sb.AppendLine("       " + _str ?? "");
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("   <td class=\"right\"> ");
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("</tr> ");

      _str = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_CASH_PAYMENT");
      // Cash payments are total cash out minus payment orders, converted to Currency before
      // subtracting. For example, 1000 out with 200 in orders prints 800 for cash and 200 for
      // checks, and the total row shows 1000.
      string _cash_payments = ((Currency)CashierSessionStats.total_cash_out - CashierSessionStats.payment_orders).ToString();
      _sb.AppendLine("<tr> ");
      _sb.AppendLine("   <td class=\"sub-left\"> ");
      _sb.AppendLine("       " + _str);
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("   <td class=\"right\"> ");
      _sb.AppendLine("       " + _cash_payments);
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("</tr> ");

      _str = Resource.String("STR_UC_BANK_CHECK_PAYMENTS");
      string _payment_orders = CashierSessionStats.payment_orders.ToString();
      _sb.AppendLine("<tr> ");
      _sb.AppendLine("   <td class=\"sub-left\"> ");
      _sb.AppendLine("       " + _str);
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("   <td class=\"right\"> ");
      _sb.AppendLine("       " + _payment_orders);
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("</tr> ");

      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_TOTAL");
      string _total_cash_out = CashierSessionStats.total_cash_out.ToString();
      _sb.AppendLine("<tr> ");
      _sb.AppendLine("   <td class=\"left\" style=\"border-top: solid 2px black\"> ");
      _sb.AppendLine("       " + _str);
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("   <td class=\"right\" style=\"border-top: solid 2px black\"> ");
      _sb.AppendLine("       " + _total_cash_out);
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("</tr> ");

      _sb.AppendLine("<tr> ");
      _sb.AppendLine("   <td class=\"separator\" colspan=\"2\"> ");
      _sb.AppendLine("       &#32;");
      _sb.AppendLine("   </td> ");
      _sb.AppendLine("</tr> ");

      return _sb.ToString();
    }

    /// <summary>
    /// Builds the tournaments summary rows: enrolments and rebuys under cash in, prize payments
    /// under cash out. The amounts are concatenated straight into the HTML, so they use their own
    /// ToString formatting.
    /// </summary>
    private String TournamentsSummaryHTML(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("   <tr>");
      _sb.AppendLine("     <td colspan=\"3\">");
      _sb.AppendLine("       <p align=\"center\"><b>" + Resource.String("STR_VOUCHER_OVERVIEW_GT_TOURNAMENTS_TITLE") + "</b></p>");
      _sb.AppendLine("     </td>");
      _sb.AppendLine("   </tr>");

      _sb.AppendLine("   <tr>");
      _sb.AppendLine("     <td class=\"left\"><b>" + Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_IN") + "</b></td>");
      _sb.AppendLine("     <td class=\"middle\"></td>");
      _sb.AppendLine("     <td class=\"right\"></td>");
      _sb.AppendLine("   </tr>");
      _sb.AppendLine("   <tr valign=top>");
      _sb.AppendLine("     <td class=\"sub-left\">" + Resource.String("STR_VOUCHER_OVERVIEW_GT_TOURNAMENTS_ENROLL_IN") + "</td>");
      _sb.AppendLine("     <td class=\"middle\"></td> ");
      _sb.AppendLine("     <td class=\"right\" align=\"right\">" + CashierSessionStats.gt_tournaments_enroll_in + "</td>");
      _sb.AppendLine("   </tr>");
      _sb.AppendLine("   <tr valign=top>");
      _sb.AppendLine("     <td class=\"sub-left\">" + Resource.String("STR_VOUCHER_OVERVIEW_GT_TOURNAMENTS_REBUY_IN") + "</td>");
      _sb.AppendLine("     <td class=\"middle\"></td> ");
      _sb.AppendLine("     <td class=\"right\" align=\"right\">" + CashierSessionStats.gt_tournaments_rebuy_in + "</td>");
      _sb.AppendLine("   </tr>");

      _sb.AppendLine("   <tr>");
      _sb.AppendLine("     <td class=\"left\"><b>" + Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_MOV_SUMMARY_CASH_OUT") + "</b></td>");
      _sb.AppendLine("     <td class=\"middle\"></td>");
      _sb.AppendLine("     <td class=\"right\"></td>");
      _sb.AppendLine("   </tr>");
      _sb.AppendLine("   <tr valign=top>");
      _sb.AppendLine("     <td class=\"sub-left\">" + Resource.String("STR_VOUCHER_OVERVIEW_GT_TOURNAMENTS_PRIZE_PAYMENT_OUT") + "</td>");
      _sb.AppendLine("     <td class=\"middle\"></td> ");
      _sb.AppendLine("     <td class=\"right\" align=\"right\">" + CashierSessionStats.gt_tournaments_payment_prizes + "</td>");
      _sb.AppendLine("   </tr>");

      return _sb.ToString();
    } //TournamentsSummaryHTML

    /// <summary>
    /// Fills the amounts of the regular overview after LoadVoucherResources has set its captions.
    /// Values follow the same feature and amount tests as their captions. Two adjustments run
    /// through the method: in views other than default, Company B amounts are removed from totals,
    /// the result and the national balance; and mode 8 also takes bank card payments out of the
    /// result. It then fills the short/over balances, inserts the HTML fragments and nested
    /// currency cash summary, and finishes with tournaments and gaming hall taxes.
    /// </summary>
    public void CashDeskOverview(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                 ParametersCashDeskOverview ParametersOverview)
    {
      Voucher _curr_cash_summary;
      string _str;
      Boolean _hide_others_out;
      Boolean _is_tito_mode;
      Boolean _is_mico2;
      Boolean _is_mico3;
      CurrencyIsoType _currency;
      int _voucher_mode;
      Currency _mb_pending_and_recollect;
      Currency _missing;

      // A missing parameter gives 0, so none of the mode-8 branches below apply.
      _voucher_mode = GeneralParam.GetInt32("Cashier.Voucher", "Mode", 0);

      _hide_others_out = GeneralParam.GetBoolean("Cashier", "Summary.ShowOthersOutputs", false);
      _is_tito_mode = Common.TITO.Utils.IsTitoMode();
      _is_mico2 = Common.TITO.Utils.IsMico2();
      _is_mico3 = Common.TITO.Utils.IsMico3();
      _mb_pending_and_recollect = 0;

      if (CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(0)
          && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(Bralavia.Constants.Legacy.ENUM_DRAW_CONFIGURATION.ALL))
      {
        // With cash-prize desk draws, draw participation counts as Company A input. For example,
        // a_total_in 500 plus participation 20 gives 520.
        AddCurrency("VOUCHER_IMPUTS", CashierSessionStats.a_total_in + CashierSessionStats.participation_in_draw);
      }
      else
      {
        AddCurrency("VOUCHER_IMPUTS", CashierSessionStats.a_total_in);
      }

      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
      {
        // TV mode folds card usage and commissions into the Company B entry. For example, 100 + 10
        // + 5 gives 115, and the separate card and commission values are cleared.
        AddCurrency("VOUCHER_B_TOTAL_IN", CashierSessionStats.b_total_in
            + CashierSessionStats.cards_usage + CashierSessionStats.total_commission);

        AddString("VOUCHER_CARD_USAGE", "");
        AddString("VOUCHER_COMMISSIONS", "");
        AddString("VOUCHER_CARD_ENCODE", "");
        AddString("VOUCHER_CARD_PRINT", "");

        // Participation is shown as its own value only in TV mode, matching the caption written by
        // LoadVoucherResources.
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

      if ((ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault))
      {
        AddCurrency("VOUCHER_TOTAL_ENTRIES", CashierSessionStats.total_cash_in);
      }
      else
      {
        // Views other than default drop Company B from total entries. For example, total_cash_in
        // 1000 with b_total_in 200 gives 800.
        AddCurrency("VOUCHER_TOTAL_ENTRIES", CashierSessionStats.total_cash_in - CashierSessionStats.b_total_in);
      }

      if (_voucher_mode == 8)
      {
        // Mode 8 merges card-usage refunds into the refund charges. For example, 300 + 15 gives
        // 315, and the separate card-usage refund value is cleared.
        AddCurrency("VOUCHER_REFUND_CHARGES", CashierSessionStats.a_total_dev + CashierSessionStats.refund_cards_usage);
        AddString("VOUCHER_REFUND_CARD_USAGE", string.Empty);
      }
      else
      {
        AddCurrency("VOUCHER_REFUND_CHARGES", CashierSessionStats.a_total_dev);
        AddCurrency("VOUCHER_REFUND_CARD_USAGE", CashierSessionStats.refund_cards_usage);
      }
      // The captions were written by LoadVoucherResources under the same test, so only the value
      // is set here. The else branch clears both tokens again.
      if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() && CashierSessionStats.psa_adjustment > 0)
      {
        AddCurrency("VOUCHER_TOTAL_PSA_ADJUSTMENT", CashierSessionStats.psa_adjustment);
      }
      else
      {
        AddString("STR_TITLE_PSA_ADJUSTMENT", "");
        AddString("VOUCHER_TOTAL_PSA_ADJUSTMENT", "");
      }
      if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() && CashierSessionStats.settlement_venue_newtin > 0)
      {
        AddCurrency("VOUCHER_TOTAL_SETTLEMENT_VENUE_NETWIN", CashierSessionStats.settlement_venue_newtin);
      }
      else
      {
        AddString("STR_TITLE_SETTLEMENT_VENUE_NETWIN", "");
        AddString("VOUCHER_TOTAL_SETTLEMENT_VENUE_NETWIN", "");
      }
      if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled() && CashierSessionStats.settlement_newtin > 0)
      {
        AddCurrency("VOUCHER_TOTAL_SETTLEMENT_NETWIN", CashierSessionStats.settlement_newtin);
      }
      else
      {
        AddString("STR_TITLE_SETTLEMENT_NETWIN", "");
        AddString("VOUCHER_TOTAL_SETTLEMENT_NETWIN", "");
      }

      // The Company B refund amount is written in every view. In non-default views the caption and
      // value were already cleared by LoadVoucherResources.
      AddCurrency("VOUCHER_B_TOTAL_REFUND", CashierSessionStats.b_total_dev);

      //TOTAL PRIZES Bruto
      AddCurrency("VOUCHER_TOTAL_PRIZES", CashierSessionStats.prize_payment);
      //TOTAL PRIZES Neto
      AddCurrency("OUTPUT_VOUCHER_TOTAL_PRIZES", CashierSessionStats.prize_payment_without_payment_tickets);

      // Custody return uses the same test as its caption, so a session with a positive return
      // still shows it after custody is disabled.
      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody_return > 0)
      {
        _str = WELVOLIA.CommonA.Misc.TaxCustodyRefundName();
        AddString("STR_TAX_CUSTODY_RETURN", _str);
        AddCurrency("VOUCHER_TAX_CUSTODY_RETURN", CashierSessionStats.tax_custody_return);
      }
      else
      {
        AddString("STR_TAX_CUSTODY_RETURN", "");
        AddString("VOUCHER_TAX_CUSTODY_RETURN", "");
      }

      AddCurrency("VOUCHER_DECIMAL_ROUNDING", CashierSessionStats.decimal_rounding);

      // This total always carries the full cash out, whatever the view, unlike
      // VOUCHER_TOTAL_OUTPUTS just below.
      AddCurrency("VOUCHER_TOTAL_OUTPUTS_NO_WITHDRAW_CARD", CashierSessionStats.total_cash_out);
      if ((ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault))
      {
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out);
      }
      else
      {
        // Views other than default drop Company B refunds from total outputs. For example, 900 out
        // with 100 of B refunds gives 800.
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out - CashierSessionStats.b_total_dev);
      }

      // Each tax value follows the same positive-only test as its caption in LoadVoucherResources.
      if (CashierSessionStats.total_tax1 > 0)
        AddCurrency("VOUCHER_TOTAL_TAX_1", CashierSessionStats.total_tax1);
      else
        AddString("VOUCHER_TOTAL_TAX_1", string.Empty);

      if (CashierSessionStats.total_tax2 > 0)
        AddCurrency("VOUCHER_TOTAL_TAX_2", CashierSessionStats.total_tax2);
      else
        AddString("VOUCHER_TOTAL_TAX_2", string.Empty);

      if (CashierSessionStats.total_tax3 > 0)
        AddCurrency("VOUCHER_TOTAL_TAX_3", CashierSessionStats.total_tax3);
      else
        AddString("VOUCHER_TOTAL_TAX_3", string.Empty);

      Currency _prize_gross = CashierSessionStats.prize_gross;
      Currency _gross_value = 0;
      AddCurrency("VOUCHER_PRIZES", CashierSessionStats.prize_gross);
      if (CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(0)
          && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(Bralavia.Constants.Legacy.ENUM_DRAW_CONFIGURATION.ALL))
      {
        AddCurrency("VOUCHER_GROSS_PRIZES", CashierSessionStats.prize_gross_other);
      }
      else
      {
        if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
        {
          AddCurrency("VOUCHER_GROSS_PRIZES", 0);
        }
        else
        {
          AddString("VOUCHER_GROSS_PRIZES", "");
        }
      }
      AddCurrency("VOUCHER_PRIZES", _prize_gross);
      AddCurrency("VOUCHER_GROSS_PRIZES", _gross_value);

      // Prize taxes feed both the taxes row and the total taxes row.
      AddCurrency("VOUCHER_TAXES", CashierSessionStats.prize_taxes);
      AddCurrency("VOUCHER_ROUNDING", CashierSessionStats.tax_returning_on_prize_coupon);

      AddCurrency("VOUCHER_TOTAL_PRIZES", CashierSessionStats.prize_payment);

      AddCurrency("VOUCHER_TAX_ON_PRIZE_1", CashierSessionStats.prize_taxes_1);

      AddCurrency("VOUCHER_TAX_ON_PRIZE_2", CashierSessionStats.prize_taxes_2);

      AddCurrency("VOUCHER_TOTAL_TAXES", CashierSessionStats.prize_taxes);

      // UNR
      if (GeneralParam.GetBoolean("Cashier", "Promotion.HideUNR", true)
         && CashierSessionStats.unr_k1_gross == 0
         && CashierSessionStats.unr_k2_gross == 0
         && CashierSessionStats.ure_k1_gross == 0
         && CashierSessionStats.ure_k2_gross == 0)
      {
        // UNR rows are removed only when the HideUNR parameter, default true, is on and all four
        // gross amounts are zero.
        AddString("STR_VOUCHER_UNR_KIND1", "");
        AddString("STR_VOUCHER_UNR_KIND2", "");
        AddString("VOUCHER_UNR_KIND1", "");
        AddString("VOUCHER_UNR_KIND2", "");
      }
      else
      {
        // Otherwise both kinds get captions and amounts. Each kind adds its UNR and URE gross
        // amounts, so 40 + 10 gives 50 for kind 1.
        _str = Resource.String("STR_FRM_CASH_DESK_UNR_KIND", 1);
        AddString("STR_VOUCHER_UNR_KIND1", _str);

        _str = Resource.String("STR_FRM_CASH_DESK_UNR_KIND", 2);
        AddString("STR_VOUCHER_UNR_KIND2", _str);

        AddCurrency("VOUCHER_UNR_KIND1", CashierSessionStats.unr_k1_gross + CashierSessionStats.ure_k1_gross);
        AddCurrency("VOUCHER_UNR_KIND2", CashierSessionStats.unr_k2_gross + CashierSessionStats.ure_k2_gross);
      }

      if ((ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault))
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out);
      }
      else
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in - CashierSessionStats.b_total_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out - CashierSessionStats.b_total_dev);
      }

      // External Kiosk  
      if ((ParametersOverview.CashDeskView == VoucherCashDeskView.ShowCompanyA)
        || (ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault))
      {
        // The external kiosk total appears only in the Company A and default views, and only when
        // the kiosk parameter is the string "1".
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

      // Each prize tax gets its caption and value from AddTax, which shows them for any non-zero
      // amount, negative included.
      AddTax("STR_VOUCHER_TAX_ON_PRIZE_1", "VOUCHER_TAX_ON_PRIZE_1", CashierSessionStats.prize_taxes_1_name, CashierSessionStats.prize_taxes_1);
      AddTax("STR_VOUCHER_TAX_ON_PRIZE_2", "VOUCHER_TAX_ON_PRIZE_2", CashierSessionStats.prize_taxes_2_name, CashierSessionStats.prize_taxes_2);
      AddTax("STR_VOUCHER_TAX_ON_PRIZE_3", "VOUCHER_TAX_ON_PRIZE_3", CashierSessionStats.prize_taxes_3_name, CashierSessionStats.prize_taxes_3);

      // Cash In Tax
      if (Tax.SpecialTaxes.BillIn.IsCashierCashInTaxEnabled() || CashierSessionStats.cash_in_tax_split1 > 0)
      {
        // The amount adds both splits of the tax, although the visibility test looks only at split
        // 1. For example, 12 + 3 gives 15.
        _str = GeneralParam.GetString("Cashier", "CashInTax.Name", Resource.String("STR_MOVEMENT_TYPE_CASH_IN_TAX"));
        AddString("STR_VOUCHER_CASH_IN_TAX", _str);
        AddCurrency("VOUCHER_CASH_IN_TAX", CashierSessionStats.cash_in_tax_split1 + CashierSessionStats.cash_in_tax_split2);
      }
      else
      {
        AddString("STR_VOUCHER_CASH_IN_TAX", "");
        AddString("VOUCHER_CASH_IN_TAX", "");
      }
      // Tax provisions
      AddString("STR_VOUCHER_TAX_PROVISIONS", "");
      AddString("VOUCHER_TAX_PROVISIONS", "");

      // Tax Custody
      if (TaxCustody.IsEnabled() || CashierSessionStats.tax_custody > 0)
      {
        // VOUCHER_CUSTODY is net of returns, while VOUCHER_TAX_CUSTODY is gross. For example,
        // custody 50 with a return of 20 gives 30 and 50.
        _str = WELVOLIA.CommonA.Misc.TaxCustodyName();
        AddString("STR_VOUCHER_CUSTODY", _str);
        AddString("STR_VOUCHER_TAX_CUSTODY", _str);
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

      // Tax result Bill In
      if (WELVOLIA.CommonA.Misc.IsIPLyCCashInTaxEnabled() || CashierSessionStats.tax_bill_in > 0)
      {
        // The same bill-in amount and concept fill two token pairs, one for the result section and
        // one for the tax section.
        _str = Tax.SpecialTaxes.BillIn.TaxConcept();
        AddString("STR_VOUCHER_TAX_RESULT_BILL_IN", _str);
        AddString("STR_VOUCHER_TAX_BILL_IN", _str);
        AddCurrency("VOUCHER_TAX_RESULT_BILL_IN", CashierSessionStats.tax_bill_in);
        AddCurrency("VOUCHER_TAX_BILL_IN", CashierSessionStats.tax_bill_in);
      }
      else
      {
        AddString("STR_VOUCHER_TAX_RESULT_BILL_IN", "");
        AddString("STR_VOUCHER_TAX_BILL_IN", "");
        AddString("VOUCHER_TAX_RESULT_BILL_IN", "");
        AddString("VOUCHER_TAX_BILL_IN", "");
      }

      // The Company B net amount to take out of the result and the national balance; it stays zero
      // in the default view.
      _missing = 0;

      if (ParametersOverview.CashDeskView != VoucherCashDeskView.ShowDefault)
      {
        // For example, b_total_in 200 with b_total_dev 50 gives 150 to remove.
        _missing = CashierSessionStats.b_total_in - CashierSessionStats.b_total_dev;
      }

      if (_voucher_mode == 8)
      {
        // Mode 8 also removes card payments and card cash advances from the result. For example,
        // result 1000, B net 150 and cards 300 plus 50 give 500.
        AddCurrency("VOUCHER_CASH_DESK_RESULT", CashierSessionStats.result_cashier - _missing
          - (CashierSessionStats.total_bank_card + CashierSessionStats.total_cash_advance_bank_card));
      }
      else
      {
        AddCurrency("VOUCHER_CASH_DESK_RESULT", CashierSessionStats.result_cashier - _missing);
      }

      // The negative class follows the unadjusted result_cashier, not the adjusted amount printed
      // above.
      if (CashierSessionStats.result_cashier < 0)
      {
        SetParameterValue("@STR_NEGATIVE", "negative");
      }
      else
      {
        AddString("STR_NEGATIVE", "");
      }

      AddCurrency("VOUCHER_HANDPAYS", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.handpay_payment);
      AddCurrency("VOUCHER_PAYMENT_TICKETS_HANDPAYS", CashierSessionStats.handpay_ticket_payment_gross_amount);
      // Cancellations include both ordinary handpay cancellations and payment-ticket
      // cancellations.
      AddCurrency("VOUCHER_CANCELLATION_HANDPAYS", CashierSessionStats.handpay_canceled + CashierSessionStats.handpay_ticket_payment_gross_amount_cancelation);
      if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
      {
        // Gaming hall totals subtract cancellations from handpays. Outside gaming hall, ticket
        // payments are added in and ticket cancellations are subtracted as well.
        AddCurrency("VOUCHER_TOTAL_HANDPAYS", true, CashierSessionStats.handpay_payment - CashierSessionStats.handpay_canceled);
      }
      else
      {
        // For example, 100 handpay + 40 ticket - 10 cancelled - 5 ticket cancellation gives 125.
        AddCurrency("VOUCHER_TOTAL_HANDPAYS", false, CashierSessionStats.handpay_payment + CashierSessionStats.handpay_ticket_payment_gross_amount
                                                    - CashierSessionStats.handpay_canceled - CashierSessionStats.handpay_ticket_payment_gross_amount_cancelation);
      }

      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
      {
        // TV mode prints promotion amounts without the currency symbol.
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

      AddCurrency("VOUCHER_DEPOSITS", CashierSessionStats.deposits);

      AddCurrency("VOUCHER_WITHDRAW", WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled(), CashierSessionStats.withdraws);

      if ((ParametersOverview.CashDeskView == VoucherCashDeskView.ShowDefault))
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out);
      }
      else
      {
        AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.total_cash_in - CashierSessionStats.b_total_in);
        AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.total_cash_out - CashierSessionStats.b_total_dev);
      }

      //CHECK PAYMENTS
      AddCurrency("VOUCHER_CHECK_PAYMENTS", CashierSessionStats.payment_orders);
      //CREDIT CARD RECHARGE
      AddCurrency("VOUCHER_CREDIT_CARD_RECHARGES", CashierSessionStats.total_bank_card + CashierSessionStats.total_cash_advance_bank_card);
      //CHECK RECHARGE
      AddCurrency("VOUCHER_CHECK_RECHARGES", CashierSessionStats.total_check
                           + CashierSessionStats.cash_advance_check + CashierSessionStats.cash_advance_check_comissions);

      //CURRENCY EXCHANGE BUY
      AddCurrency("VOUCHER_CURRENCY_EXCHANGES", CashierSessionStats.total_currency_exchange);
      // CREDIT LINE.
      if (WELVOLIA.CommonA.Misc.IsCreditLineEnabled())
      {
        AddCurrency("VOUCHER_CREDIT_LINE_MARKER", CashierSessionStats.total_credit_line_marker);
      }
      else
      {
        AddString("VOUCHER_CREDIT_LINE_MARKER", "");
      }

      if (WELVOLIA.CommonA.Misc.IsBuffetTerminalDrawEnabled())
      {
        // The buffet row is shown only for the system or an unassigned user, and only when buffet
        // terminal draws are enabled. Its title comes from a general parameter with a resource
        // fallback.
        if (ParametersOverview.UserType == GU_USER_TYPE.SYS_SYSTEM || ParametersOverview.UserType == GU_USER_TYPE.NOT_ASSIGNED)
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

      // The value is recharge minus withdraw, while visibility in LoadVoucherResources tests
      // recharge plus withdraw.
      AddCurrency("VOUCHER_C2GO_VALUE", CashierSessionStats.c2go_total_recharge_minus_withdraw);

      if (WELVOLIA.CommonA.Misc.IsMultiCurrencyExchangeEnabled())
      {
        AddCurrency("VOUCHER_DEVOLUTION_EXCHANGE", CashierSessionStats.cash_in_currency_exchange);
      }
      else
      {
        AddString("VOUCHER_DEVOLUTION_EXCHANGE", "");
      }

      // This fills the value token inside the chips sale row inserted earlier; when that row was
      // not inserted, the token had already been cleared.
      AddCurrency("VOUCHER_CHIPS_SALE_REGISTER", CashierSessionStats.chips_sale_register_total);
      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
      {
        AddCurrencyWithOutSymbol("VOUCHER_POINTS_AS_CASHIN", CashierSessionStats.points_as_cashin);
      }
      else
      {
        AddCurrency("VOUCHER_POINTS_AS_CASHIN", CashierSessionStats.points_as_cashin);
      }

      // Any non-zero game profit shows the row. The style token gets "display: none;" otherwise,
      // so the row is hidden by CSS rather than by a class.
      if (CashierSessionStats.national_game_profit != 0)
      {
        SetParameterValue("@STR_VISIBILITY", "");
        _str = Resource.String("STR_VOUCHER_OVERVIEW_GAME_PROFIT");
        AddString("STR_VOUCHER_GAME_PROFIT", _str);

        AddCurrency("VOUCHER_GAME_PROFIT", CashierSessionStats.national_game_profit);
      }
      else
      {
        SetParameterValue("@STR_VISIBILITY", "display: none;");
        AddString("STR_VOUCHER_GAME_PROFIT", "");
        AddString("VOUCHER_GAME_PROFIT", "");
      }

      // Total National
      if (ParametersOverview.IsFilterMovements)
      {
        // Filtered movements have no meaningful balance, so every balance value prints "---" and
        // the short and over rows keep their captions.
        AddString("VOUCHER_TOTAL_NATIONAL_BALANCE", "---");
        AddString("VOUCHER_PENDING_AMOUNT", "---");
        AddString("VOUCHER_CASH_OVER", "---");

        AddString("VOUCHER_TOTAL_NATIONAL_BALANCE", "---");
        AddString("VOUCHER_TOTAL_COLLECTED_NATIONAL_BALANCE", "---");
        AddString("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", "---");
        AddString("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", "---");

        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING");
        AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", _str);

        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA");
        AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", _str);
      }
      else
      {
        // The national balance is the final balance minus the Company B net amount.
        AddCurrency("VOUCHER_TOTAL_NATIONAL_BALANCE", CashierSessionStats.final_balance - _missing);
        // The pending value always includes lost mobile-bank balance, whatever the shortfall
        // setting; that setting affects only the pending colour.
        AddCurrency("VOUCHER_PENDING_AMOUNT", CashierSessionStats.mb_pending + CashierSessionStats.mb_total_balance_lost);
        AddCurrency("VOUCHER_CASH_OVER", CashierSessionStats.total_cash_over);

        //Missing and extra
        if (!CashierSessionStats.show_short_over)
        {
          AddString("VOUCHER_TOTAL_COLLECTED_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", "");
        }

        // The lookup key pairs the requested ISO code with the plain currency type, so chips and
        // other types of the same ISO code are not matched.
        _currency = new CurrencyIsoType();
        _currency.IsoCode = ParametersOverview.CurrencyIsoCode;
        _currency.Type = CurrencyExchangeType.CURRENCY;

        Currency _total_collected_national_balance = CashierSessionStats.final_balance;
        Currency _missing_currency = 0;

        //Missing
        if (CashierSessionStats.short_currency != null && CashierSessionStats.short_currency.ContainsKey(_currency))
        {
          // Missing is the short amount minus the kiosk total, taken as an absolute value. For
          // example, short 60 with kiosk 10 gives 50, and short 10 with kiosk 30 gives 20. A null
          // dictionary or an absent key leaves 0.
          _missing_currency = CashierSessionStats.short_currency[_currency] - CashierSessionStats.external_kiosk_total;
          if (_missing_currency < 0)
          {
            _missing_currency = -_missing_currency;
          }
        }
        // Missing cash lowers the collected amount; a zero result clears the short caption and
        // value.
        _total_collected_national_balance -= _missing_currency;
        if (_missing_currency > 0)
        {
          _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING");
          AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", _str);
          AddCurrency("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", _missing_currency);
        }
        else
        {
          AddString("STR_VOUCHER_SHORT_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_SHORT_NATIONAL_BALANCE", "");
        }

        //Extra
        _missing_currency = 0;
        // Extra cash comes from the over dictionary under the same key and is also taken as an
        // absolute value.
        if (CashierSessionStats.over_currency != null && CashierSessionStats.over_currency.ContainsKey(_currency))
        {
          _missing_currency = CashierSessionStats.over_currency[_currency];
          if (_missing_currency < 0)
          {
            _missing_currency = -_missing_currency;
          }
        }
        _total_collected_national_balance += _missing_currency;
        if (_missing_currency > 0)
        {
          _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA");
          AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", _str);
          AddCurrency("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", _missing_currency);
        }
        else
        {
          AddString("STR_VOUCHER_OVER_NATIONAL_BALANCE", "");
          AddString("VOUCHER_TOTAL_OVER_NATIONAL_BALANCE", "");
        }

        // Collected is final balance minus missing plus extra. For example, 1000 - 50 + 0 gives
        // 950.
        AddCurrency("VOUCHER_TOTAL_COLLECTED_NATIONAL_BALANCE", _total_collected_national_balance);
      }

      // Total and color for pending
      if (MobileBank.GP_GetRegisterShortfallOnDeposit())
      {
        // With shortfall registered on deposit, lost balance joins pending when deciding the
        // colour. For example, pending 0 with lost 5 colours the row; without the setting it would
        // not.
        _mb_pending_and_recollect = (CashierSessionStats.mb_pending + CashierSessionStats.mb_total_balance_lost);
      }
      else
      {
        _mb_pending_and_recollect = CashierSessionStats.mb_pending;
      }

      // The pending colour needs a positive amount and no movement filter.
      if (_mb_pending_and_recollect > 0 && !ParametersOverview.IsFilterMovements)
      {
        SetParameterValue("@STR_COLOR_PENDING", "pending");
      }
      else
      {
        AddString("STR_COLOR_PENDING", "");
      }

      if (ParametersOverview.FromCashier)
      {
        AddString("VOUCHER_EXPIRATION_DEV", "");
        AddString("VOUCHER_EXPIRATION_PRIZE", "");
        AddString("VOUCHER_EXPIRATION_NR", "");

        AddString("VOUCHER_ACCEPTORS_DEPOSITS", "");
      }
      else
      {
        // Outside the cashier, expiration values come from the account expiration totals and the
        // acceptor row from mobile-bank deposits.
        AddCurrency("VOUCHER_EXPIRATION_DEV", CashierSessionStats.redeemable_dev_expired);
        AddCurrency("VOUCHER_EXPIRATION_PRIZE", CashierSessionStats.redeemable_prize_expired);
        AddCurrency("VOUCHER_EXPIRATION_NR", CashierSessionStats.not_redeemable_expired);

        AddCurrency("VOUCHER_ACCEPTORS_DEPOSITS", CashierSessionStats.mb_deposit_amount);
      }

      // The background colour is written as an HTML colour inside a CSS rule. For example,
      // Color.FromArgb(255, 0, 0) gives "#FF0000", and a known named colour gives its name.
      SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'"
          + System.Drawing.ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");
      if (ParametersOverview.WithLiabilities)
      {
        SetParameterValue("@VOUCHER_LIABILITIES", LiabilitiesHTML(CashierSessionStats));
      }
      else
      {
        AddString("VOUCHER_LIABILITIES", "");
      }

      // The ticket table needs TITO mode together with either no Mico2 or Mico3. The | evaluates
      // both operands.
      if (_is_tito_mode && (!_is_mico2 | _is_mico3))
      {
        if (ParametersOverview.UserType == GU_USER_TYPE.NOT_ASSIGNED || ParametersOverview.UserType == GU_USER_TYPE.SYS_TITO || ParametersOverview.UserType == GU_USER_TYPE.USER || ParametersOverview.UserType == GU_USER_TYPE.SYS_REDEMPTION)
        {
          // The session id is cast from Int64 to int. In an unchecked context only the low 32 bits
          // reach the zero test inside TitoTicketsHTML.
          SetParameterValue("@VOUCHER_TITO_TICKETS", TitoTicketsHTML(CashierSessionStats, ParametersOverview.UserType, (int)ParametersOverview.CashierSessionId));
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

      if (WELVOLIA.CommonA.Misc.IsVoucherModeTV())
      {
        // The other outputs breakdown appears only in TV voucher mode.
        SetParameterValue("@VOUCHER_OTHERS_OUTPUTS_SUMMARY", OthersOutputsSummary(CashierSessionStats));
      }
      else
      {
        AddString("VOUCHER_OTHERS_OUTPUTS_SUMMARY", "");
      }

      // The nested currency cash voucher is built with the filter and chips flags and the full
      // parameters, and its HTML is inserted whole.
      _curr_cash_summary = new VoucherCurrencyCash(CashierSessionStats, false, ParametersOverview.IsFilterMovements, ParametersOverview.HideChipsAndCurrenciesConcepts, ParametersOverview);
      SetParameterValue("@VOUCHER_CURRENCY_CASH", _curr_cash_summary.VoucherHTML);

      //////   GT TOURNAMENTS
      if (CashierSessionStats.gt_tournaments_enroll_in != 0)
      {
        AddString("STR_VOUCHER_GT_TOURNAMENTS_ENROLLS_IN", Resource.String("STR_VOUCHER_OVERVIEW_GT_TOURNAMENTS_ENROLL_IN"));
        AddCurrency("VOUCHER_GT_TOURNAMENTS_ENROLLS_IN", CashierSessionStats.gt_tournaments_enroll_in);
      }
      else
      {
        AddString("STR_VOUCHER_GT_TOURNAMENTS_ENROLLS_IN", "");
        AddString("VOUCHER_GT_TOURNAMENTS_ENROLLS_IN", "");
      }
      // Rebuys need a positive amount, while enrolments and prize payments need only a non-zero
      // one.
      if (CashierSessionStats.gt_tournaments_rebuy_in > 0)
      {
        AddString("STR_VOUCHER_GT_TOURNAMENTS_REBUYS_IN", Resource.String("STR_VOUCHER_OVERVIEW_GT_TOURNAMENTS_REBUY_IN"));
        AddCurrency("VOUCHER_GT_TOURNAMENTS_REBUYS_IN", CashierSessionStats.gt_tournaments_rebuy_in);
      }
      else
      {
        AddString("STR_VOUCHER_GT_TOURNAMENTS_REBUYS_IN", "");
        AddString("VOUCHER_GT_TOURNAMENTS_REBUYS_IN", "");
      }
      if (CashierSessionStats.gt_tournaments_payment_prizes != 0)
      {
        AddString("STR_VOUCHER_GT_TOURNAMENTS_PAYAOUT_WINNER_OUT", Resource.String("STR_VOUCHER_OVERVIEW_GT_TOURNAMENTS_PRIZE_PAYMENT_OUT"));
        AddCurrency("VOUCHER_GT_TOURNAMENTS_PAYAOUT_WINNER_OUT", CashierSessionStats.gt_tournaments_payment_prizes);
      }
      else
      {
        AddString("STR_VOUCHER_GT_TOURNAMENTS_PAYAOUT_WINNER_OUT", "");
        AddString("VOUCHER_GT_TOURNAMENTS_PAYAOUT_WINNER_OUT", "");
      }

      // The tournaments summary block appears when any of the three amounts is non-zero,
      // independently of the single rows above.
      if (CashierSessionStats.gt_tournaments_enroll_in != 0 || CashierSessionStats.gt_tournaments_rebuy_in != 0
        || CashierSessionStats.gt_tournaments_payment_prizes != 0)
      {
        SetParameterValue("@VOUCHER_GT_TOURNAMENTS_SUMMARY", TournamentsSummaryHTML(CashierSessionStats));
      }
      else
      {
        AddString("VOUCHER_GT_TOURNAMENTS_SUMMARY", "");
      }
      //////   GT TOURNAMENTS

      AddCurrency("VOUCHER_TICKET_PAYMENT", -CashierSessionStats.tickets_cancelled_amount);

      //Gaming hall Total 
      if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
      {
        // The gaming hall taxes total equals the prize taxes.
        AddCurrency("VOUCHER_GAMINGHALL_TAXES_TOTAL", CashierSessionStats.prize_taxes);

        // The row is hidden only when the three configured prize tax percentages sum to zero and
        // no tax was collected. For example, 0 + 0 + 0 with zero taxes hides it, while a 10
        // percent rate shows it.
        Boolean _taxes_are_zero = ((GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.1.Pct", 0)
                                  + GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.2.Pct", 0)
                                  + GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.3.Pct", 0)) == 0)
                                  && CashierSessionStats.prize_taxes == 0;

        AddString("STR_GAMINGHALL_TAXES_TOTAL_HIDDEN", (_taxes_are_zero) ? "hidden" : "");

      }

    } // CashDeskOverview
    /// <summary>
    /// Writes a tax's caption and amount when the amount is non-zero, negative included, and clears
    /// both tokens when it is zero.
    /// </summary>
    private void AddTax(String TagName, String TagValue, String TaxName, decimal TaxAmount)
    {
      if (TaxAmount != 0)
      {
        AddString(TagName, TaxName);
        AddCurrency(TagValue, TaxAmount);
      }
      else
      {
        AddString(TagName, string.Empty);
        AddString(TagValue, string.Empty);
      }
    }

    /// <summary>
    /// Fills the amounts of the Company B template. Entries, refunds and inputs all use the Company
    /// B totals, and the result is their difference.
    /// </summary>
    public void CashDeskOverviewB(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                     ParametersCashDeskOverview ParametersOverview)
    {
      // Writes the same body style rule as CashDeskOverview, so both templates take the background
      // colour from the parameters.
      SetParameterValue("@VOUCHER_STYLE", "BODY{background-color:'" + System.Drawing.ColorTranslator.ToHtml(ParametersOverview.BackColor) + "';}");

      AddCurrency("VOUCHER_B_TOTAL_IN", CashierSessionStats.b_total_in);
      AddCurrency("VOUCHER_TOTAL_ENTRIES", CashierSessionStats.b_total_in);

      AddCurrency("VOUCHER_B_TOTAL_REFUND", CashierSessionStats.b_total_dev);
      AddCurrency("VOUCHER_TOTAL_OUTPUTS", CashierSessionStats.b_total_dev);

      AddCurrency("VOUCHER_TOTAL_INPUTS", CashierSessionStats.b_total_in);

      // For example, b_total_in 300 with b_total_dev 120 gives a result of 180.
      AddCurrency("VOUCHER_CASH_DESK_RESULT", CashierSessionStats.b_total_in - CashierSessionStats.b_total_dev);
    }

    #endregion
  }
}
