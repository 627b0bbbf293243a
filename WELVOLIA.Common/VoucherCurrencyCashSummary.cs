/*
 * Builds the HTML cash summary voucher for one cashier session, with one currency chosen as the
 * main cash currency. The constructor loads the "VoucherCurrencyCashSummary" template and fills
 * its title and cash tokens. It then adds an optional delivered/short/over block for the main
 * currency and one fragment for each other entry in the session's currency balances, and in
 * bank-movements mode a per-currency totals table. Small Voucher instances act as row templates:
 * HTML is assigned to their VoucherHTML, the keys given to AddString, AddCurrency and AddInteger
 * match its @-tokens, and the resulting HTML is concatenated per section. Those section strings
 * are then substituted into this voucher's HTML. ParametersCurrencyCashSummary carries the filter
 * and hide flags and the main currency code.
 */
using System.Collections.Generic;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Database;
using System;
using Bralavia.CommonExtended;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Everything is built in the constructor, so a new instance holds finished voucher HTML and
  /// there is no later step to call.
  /// </summary>
  public class VoucherCurrencyCashSummary : WELVOLIA.CommonA.Voucher
  {
    //------/------------------------------------------------------------------ 
    // PURPOSE : VoucherCurrencyCashSummary constructor.
    //
    //  PARAMS : Cashier Data / Parameters 
    //
    //  RETURNS : 
    public VoucherCurrencyCashSummary(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData, ParametersCurrencyCashSummary ParametersCashSummary, VoucherCashDeskOverview.ParametersCashDeskOverview ParametersOverview)
    {
      // All three arguments are read during construction and are not kept.
      LoadVoucherResources(CashierSessionData, ParametersCashSummary, ParametersOverview);
    }

    //------,------------------------------------------------------------------
    // PURPOSE : Load the voucher's layout with its parameters.
    // 
    //  PARAMS : 
    //      - CashierSessionData
    //      - ParametersCashSummary
    //      - ParametersOverview
    //
    // RETURNS :
    // 
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData, ParametersCurrencyCashSummary ParametersCashSummary, 
                                     VoucherCashDeskOverview.ParametersCashDeskOverview ParametersOverview)
    {
      String _currency_cash;
      Decimal _currency_value;
      Decimal _short;
      Decimal _over;
      Decimal _deliver;
      // Holds the delivered/short/over rows for the main currency; they are placed ahead of the
      // other currency rows at the end.
      String _vouchers_etx;
      String _vouchers_currency;
      String _vouchers_bank;
      String _vouchers_check;
      String _vouchers_chips_re;
      String _vouchers_chips_nr;
      String _vouchers_chips_color;
      String _vouchers_card2go;
      String _vouchers_total_currencies;
      String _field;
      StringBuilder _sb;
      // Sums amounts per ISO code string only, ignoring the exchange type, for the bank-movements
      // totals table. A bank card entry and a cash entry with the same ISO code therefore add into
      // one total.
      Dictionary<String, Decimal> _totals;
      CurrencyIsoType _currency_cash_type;
      // Configure the way we print the ticket.
      Int32 _operation_voucher_mode;

      _sb = new StringBuilder();
      _vouchers_etx = String.Empty;
      _totals = new Dictionary<String, Decimal>();

      // Sections start empty, so a section with no qualifying entries replaces its token with
      // nothing.
      _vouchers_currency = "";
      _vouchers_bank = "";
      _vouchers_check = "";
      _vouchers_chips_re = "";
      _vouchers_chips_nr = "";
      _vouchers_chips_color = "";
      _vouchers_card2go = "";
      _vouchers_total_currencies = "";

      // Configure the way we print the ticket.
      _operation_voucher_mode = GeneralParam.GetInt32("Cashier.Voucher", "Mode", 0);

      // The template is loaded before any token is filled, and the Replace calls at the end
      // operate on the HTML this load leaves in VoucherHTML.
      this.LoadVoucher("VoucherCurrencyCashSummary");

      _currency_cash = ParametersCashSummary.CurrencyIsoCode;

      // With ModeCashSummary.ShowBoth the company name is appended to the balance title after " :
      // ".
      if (ParametersOverview.ModeSummary == ModeCashSummary.ShowBoth )
      {
        this.AddString("STR_VOUCHER_CASH_BALANCE_TITLE", Resource.String("STR_VOUCHER_CASH_BALANCE_TITLE") + " : " + Resource.String("STR_COMPANY_A")); // TITULO CAJERO
      }
      else
      {
        this.AddString("STR_VOUCHER_CASH_BALANCE_TITLE", Resource.String("STR_VOUCHER_CASH_BALANCE_TITLE"));
      }
      

      // Only the grouped-by-cash-desk view gets a summary title and cash label, and those depend
      // on the voucher mode. Any other view gives empty values to the title, the cash label and
      // every section key.
      if( ParametersOverview.CashDeskView == VoucherCashDeskOverview.CASH_DESK_VIEW_TYPE.GROUPED_BY_CASH_DESK)
      { 
        if (_operation_voucher_mode == (Int32)CashierVoucherType.BANK_MOVEMENTS)
        {
          this.AddString("STR_VOUCHER_CASH_SUMMARY_TITLE", Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN"));
          this.AddString("STR_VOUCHER_CASH_SUMMARY_CASH", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_CASH_PAYMENT"));
        }
        else
        {
          this.AddString("STR_VOUCHER_CASH_SUMMARY_TITLE", Resource.String("STR_FRM_CASH_DESK_NET_BALANCE"));
          this.AddString("STR_VOUCHER_CASH_SUMMARY_CASH", WELVOLIA.CommonA.CurrencyExchange.GetDescription(CurrencyExchangeType.CURRENCY, _currency_cash, ""));
        }
      } 
      else
      {
        this.AddString("STR_VOUCHER_CASH_SUMMARY_TITLE", "");
        this.AddString("STR_VOUCHER_CASH_SUMMARY_CASH", "");

        this.AddString("VOUCHER_CASH_SUMMARY_CASH", "");
        this.AddString("VOUCHER_CASH_SUMMARY_CURRENCIES", "");
        this.AddString("VOUCHER_CASH_SUMMARY_BANK_CARD", "");
        this.AddString("VOUCHER_CASH_SUMMARY_CHECK", "");
        this.AddString("VOUCHER_CASH_SUMMARY_CHIPS_RE", "");
        this.AddString("VOUCHER_CASH_SUMMARY_CHIPS_NR", "");
        this.AddString("VOUCHER_CASH_SUMMARY_CHIPS_COLOR", "");
        this.AddString("VOUCHER_CASH_SUMMARY_TOTAL", "");
      }

      // Unless movements are filtered, the main cash row shows final_balance and that amount seeds
      // the totals under the main ISO code. With a filter the row shows "---", and the main code
      // enters the totals only if another entry carries it.
      if (!ParametersCashSummary.IsFilterMovements)
      {
        this.AddCurrency("VOUCHER_CASH_SUMMARY_CASH", CashierSessionData.final_balance);
        _totals.Add(_currency_cash, (Decimal)CashierSessionData.final_balance);
      }
      else
      {
        this.AddString("VOUCHER_CASH_SUMMARY_CASH", "---");
      }
      // Key used to read the short and over dictionaries for the main currency as a plain CURRENCY
      // entry.
      _currency_cash_type = new CurrencyIsoType();
      _currency_cash_type.IsoCode = _currency_cash;
      _currency_cash_type.Type = CurrencyExchangeType.CURRENCY;


      // The main currency's delivered/short/over rows are built in a separate Voucher so that they
      // can be prepended to the currencies section as plain HTML.
      if (CashierSessionData.show_short_over)
      {
        WELVOLIA.CommonA.Voucher _voucher_ex = new WELVOLIA.CommonA.Voucher();

        // The condition reduces to "gaming hall mode off, or application name not CASHIER". The
        // delivered row is therefore left out only for the CASHIER application in gaming hall
        // mode. Its tokens are still filled below, but the template then has no place for them.
        if ( !WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() || (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && WGDB.GetApplicationName != "CASHIER"))
        {
          _sb.AppendLine("<tr valign=top>");
          _sb.AppendLine(" <td class=\"sub-left-subitem\"><span style=\"font-size:90%\">@DELIVERED_NAME</span></td>");
          _sb.AppendLine(" <td class=\"right\"><span style=\"font-size:90%\">@DELIVERED_VALUE</span></td>");
          _sb.AppendLine("</tr>");
        }

        _sb.AppendLine("<tr valign=top>");
        _sb.AppendLine(" <td class=\"sub-left-subitem\"><span style=\"font-size:90%\">@SHORT_NAME</span></td>");
        _sb.AppendLine(" <td class=\"right\"><span style=\"font-size:90%\">@SHORT_VALUE</span></td>");
        _sb.AppendLine("</tr>");
        _sb.AppendLine("<tr valign=top>");
        _sb.AppendLine(" <td class=\"sub-left-subitem\"><span style=\"font-size:90%\">@OVER_NAME</span></td>");
        _sb.AppendLine(" <td class=\"right\"><span style=\"font-size:90%\">@OVER_VALUE</span></td>");
        _sb.AppendLine("</tr>");

        // The row template must be assigned before the AddString and AddCurrency calls that fill
        // it.
        _voucher_ex.VoucherHTML = _sb.ToString();

        _short = 0;
        if (CashierSessionData.short_currency.ContainsKey(_currency_cash_type))
        {
          // The short amount for the main currency has the external kiosk total taken off. For
          // example, short 50 with a kiosk total of 20 gives 30.
          _short = (CashierSessionData.short_currency[_currency_cash_type] - (Decimal)CashierSessionData.external_kiosk_total);
        }
        _over = 0;
        if (CashierSessionData.over_currency.ContainsKey(_currency_cash_type))
        {
          _over = CashierSessionData.over_currency[_currency_cash_type];
        }

        // Current cash balance is shown as delivered.
        _deliver = (Decimal)CashierSessionData.final_balance + _over - _short;
        // Worked example for the value below: final_balance 1000, over 10, short 30 gives
        // delivered 980.
        _voucher_ex.AddString("DELIVERED_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED"));

        // With filtered movements all three values show "---", under the missing and extra
        // labels.
        if (ParametersCashSummary.IsFilterMovements)
        {
          // All three values are replaced by "---", while the short and over labels stay.
          _voucher_ex.AddString("DELIVERED_VALUE", "---");
          _voucher_ex.AddString("SHORT_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));
          _voucher_ex.AddString("SHORT_VALUE", "---");
          _voucher_ex.AddString("OVER_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
          _voucher_ex.AddString("OVER_VALUE", "---");
        }
        else
        {
          _voucher_ex.AddCurrency("DELIVERED_VALUE", _deliver);
          // Only a positive short or over amount gets a labelled row. Zero or negative amounts
          // leave both tokens empty.
          if (_short > 0)
          {
            _voucher_ex.AddString("SHORT_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));
            _voucher_ex.AddCurrency("SHORT_VALUE", _short);
          }
          else
          {
            _voucher_ex.AddString("SHORT_NAME", "");
            _voucher_ex.AddString("SHORT_VALUE", "");
          }
          if (_over > 0)
          {
            _voucher_ex.AddString("OVER_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
            _voucher_ex.AddCurrency("OVER_VALUE", _over);
          }
          else
          {
            _voucher_ex.AddString("OVER_NAME", "");
            _voucher_ex.AddString("OVER_VALUE", "");
          }
        }

        // The filled HTML is copied out here; this sub-voucher is not used again.
        _vouchers_etx = _voucher_ex.VoucherHTML;
      }

      // A null balance dictionary skips every per-currency row, so the bank, check, chip and
      // CARD2GO sections stay empty.
      if (CashierSessionData.currencies_balance != null)
      {
        Boolean _hide_short_or_over;

        // Computed once per voucher, but it only takes effect on BANKCARD entries, whose
        // delivered/short/over tokens are then blanked.
        _hide_short_or_over = WELVOLIA.CommonA.Misc.HasToHideShortOrOverOnBankCardWithPinpadAndConciliation(ParametersOverview) 
                              || CashierSessionData.m_cashier_session_has_pinpad_operations;

        foreach (KeyValuePair<CurrencyIsoType, Decimal> _currency_key_value_pair in CashierSessionData.currencies_balance)
        {
          WELVOLIA.CommonA.Voucher _voucher_cur;
          
          // The main currency as a CURRENCY entry is already shown as the cash row, so it is
          // skipped. Entries with the same ISO code but another type, such as bank card, are still
          // listed.
          if (_currency_key_value_pair.Key.Type == CurrencyExchangeType.CURRENCY
              && _currency_key_value_pair.Key.IsoCode == _currency_cash)
          {
            continue;
          }

          // Zero balances are skipped except for CARD2GO, whose row depends on the session's
          // CARD2GO totals instead. Any entry with a zero value that gets further is therefore
          // CARD2GO.
          if (_currency_key_value_pair.Value == 0
              && _currency_key_value_pair.Key.Type != CurrencyExchangeType.CARD2GO)
          {
            continue;
          }

          _voucher_cur = new WELVOLIA.CommonA.Voucher();
          
          _field = WELVOLIA.CommonA.CurrencyExchange.GetDescription(_currency_key_value_pair.Key.Type, _currency_key_value_pair.Key.IsoCode, _currency_key_value_pair.Key.IsoCode);

          _currency_value = _currency_key_value_pair.Value;

          // Totals are added before the hide checks in the switch, so entries later skipped by
          // HideChipsAndCurrenciesConcepts still count. For example, cash 1000 plus a bank card
          // entry of 200 in the same code gives 1200.
          if (_totals.ContainsKey(_currency_key_value_pair.Key.IsoCode))
          {
            _totals[_currency_key_value_pair.Key.IsoCode] += _currency_value;
          }
          else
          {
            _totals.Add(_currency_key_value_pair.Key.IsoCode, _currency_value);
          }

          // A new builder for each entry keeps the previous entry's rows out of this template.
          _sb = new StringBuilder();

          _sb.AppendLine("<tr valign=top>");
          _sb.AppendLine(" <td class=\"@CURRENCY_LEVEL\">@CURRENCY_NAME</td>");
          _sb.AppendLine(" <td class=\"right\">@CURRENCY_VALUE</td>");
          _sb.AppendLine("</tr>");

          // The three extra rows are added only when short/over is shown and movements are not
          // filtered. Their tokens are filled further down.
          if (CashierSessionData.show_short_over && !ParametersCashSummary.IsFilterMovements)
          {
            _sb.AppendLine("<tr valign=top>");
            _sb.AppendLine(" <td class=\"@SHORT_OVER_LEVEL\"><span style=\"font-size: 90%;\">@DELIVERED_NAME</span></td>");
            _sb.AppendLine(" <td class=\"right\"><span style=\"font-size: 90%;\">@DELIVERED_VALUE</span></td>");
            _sb.AppendLine("</tr>");
            _sb.AppendLine("<tr valign=top>");
            _sb.AppendLine(" <td class=\"@SHORT_OVER_LEVEL\"><span style=\"font-size: 90%;\">@SHORT_NAME</span></td>");
            _sb.AppendLine(" <td class=\"right\"><span style=\"font-size: 90%;\">@SHORT_VALUE</span></td>");
            _sb.AppendLine("</tr>");
            _sb.AppendLine("<tr valign=top>");
            _sb.AppendLine(" <td class=\"@SHORT_OVER_LEVEL\"><span style=\"font-size: 90%;\">@OVER_NAME</span></td>");
            _sb.AppendLine(" <td class=\"right\"><span style=\"font-size: 90%;\">@OVER_VALUE</span></td>");
            _sb.AppendLine("</tr>");
          }

          _voucher_cur.VoucherHTML = _sb.ToString();
          _voucher_cur.AddString("CURRENCY_NAME", (String)_field);
          // Formatting follows a three-way rule reused for value, short, over and delivered
          // amounts. Center multi-currency mode or the main ISO code uses AddCurrency. Casino
          // chips are cast to Int32, which drops any fraction (12.7 gives 12) and throws
          // OverflowException if the value is out of range. Everything else is formatted with its
          // own ISO code.
          if (_currency_value != 0)
          {
            if (CurrencyMultisite.IsCenterAndMultiCurrency() || _currency_key_value_pair.Key.IsoCode == _currency_cash)
            {
              _voucher_cur.AddCurrency("CURRENCY_VALUE", _currency_value);
            }
            else if (_currency_key_value_pair.Key.Type == CurrencyExchangeType.CASINOCHIP)
            {
              _voucher_cur.AddInteger("CURRENCY_VALUE", (Int32)_currency_value);
            }
            else
            {
              _voucher_cur.AddString("CURRENCY_VALUE", Currency.Format(_currency_value, _currency_key_value_pair.Key.IsoCode));
            }
          }
          else
          {
            // Reached only by a zero CARD2GO entry, whose name and value are blanked.
            _voucher_cur.AddString("CURRENCY_NAME", ""); 
            _voucher_cur.AddString("CURRENCY_VALUE", ""); 
          }

          // This check comes before the short/over check, so for bank cards the hiding rule wins
          // even when short/over display is on.
          if (_hide_short_or_over && _currency_key_value_pair.Key.Type == CurrencyExchangeType.BANKCARD)
          {
            _voucher_cur.AddString("DELIVERED_NAME", String.Empty);
            _voucher_cur.AddString("DELIVERED_VALUE", String.Empty);
            _voucher_cur.AddString("OVER_NAME", String.Empty);
            _voucher_cur.AddString("OVER_VALUE", String.Empty);
            _voucher_cur.AddString("SHORT_NAME", String.Empty);
            _voucher_cur.AddString("SHORT_VALUE", String.Empty);
          }
          else if (CashierSessionData.show_short_over && !ParametersCashSummary.IsFilterMovements)
          {
            _voucher_cur.AddString("DELIVERED_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED"));
            // Delivered starts from the entry's balance, subtracts its short and adds its over.
            // Unlike the main currency, no kiosk total is subtracted. For example, balance 500,
            // short 20 and over 5 give 485.
            _deliver = _currency_key_value_pair.Value;
            _short = 0;
            if (CashierSessionData.short_currency.ContainsKey(_currency_key_value_pair.Key))
            {
              _short = CashierSessionData.short_currency[_currency_key_value_pair.Key];
            }
            _deliver = _deliver - _short;
            if (_short > 0)
            {
              _voucher_cur.AddString("SHORT_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));
              if (CurrencyMultisite.IsCenterAndMultiCurrency() || _currency_key_value_pair.Key.IsoCode == _currency_cash)
              {
                _voucher_cur.AddCurrency("SHORT_VALUE", _short);
              }
              else if (_currency_key_value_pair.Key.Type == CurrencyExchangeType.CASINOCHIP)
              {
                _voucher_cur.AddInteger("SHORT_VALUE", (Int32)_short);
              }
              else
              {
                _voucher_cur.AddString("SHORT_VALUE", Currency.Format(_short, _currency_key_value_pair.Key.IsoCode));
              }
            }
            else
            {
              _voucher_cur.AddString("SHORT_NAME", "");
              _voucher_cur.AddString("SHORT_VALUE", "");
            }
            // The over amount is looked up with the full key (type and ISO code), so a currency
            // and a card in the same ISO code keep separate over values.
            _over = 0;
            if (CashierSessionData.over_currency.ContainsKey(_currency_key_value_pair.Key))
            {
              _over = CashierSessionData.over_currency[_currency_key_value_pair.Key];
            }
            _deliver = _deliver + _over;
            if (_over > 0)
            {
              _voucher_cur.AddString("OVER_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
              if (CurrencyMultisite.IsCenterAndMultiCurrency() || _currency_key_value_pair.Key.IsoCode == _currency_cash)
              {
                _voucher_cur.AddCurrency("OVER_VALUE", _over);
              }
              else if (_currency_key_value_pair.Key.Type == CurrencyExchangeType.CASINOCHIP)
              {
                _voucher_cur.AddInteger("OVER_VALUE", (Int32)_over);
              }
              else
              {
                _voucher_cur.AddString("OVER_VALUE", Currency.Format(_over, _currency_key_value_pair.Key.IsoCode));
              }
            }
            else
            {
              _voucher_cur.AddString("OVER_NAME", "");
              _voucher_cur.AddString("OVER_VALUE", "");
            }
            // Delivered is formatted last because it needs both the short and the over amounts
            // first.
            if (CurrencyMultisite.IsCenterAndMultiCurrency() || _currency_key_value_pair.Key.IsoCode == _currency_cash)
            {
              _voucher_cur.AddCurrency("DELIVERED_VALUE", _deliver);
            }
            else if (_currency_key_value_pair.Key.Type == CurrencyExchangeType.CASINOCHIP)
            {
              _voucher_cur.AddInteger("DELIVERED_VALUE", (Int32)_deliver);
            }
            else
            {
              _voucher_cur.AddString("DELIVERED_VALUE", Currency.Format(_deliver, _currency_key_value_pair.Key.IsoCode));
            }
          }

          // Each entry's HTML goes to one section by exchange type, and the CSS classes set its
          // indent. A continue inside this switch moves on to the next balance entry and drops the
          // fragment already built.
          switch (_currency_key_value_pair.Key.Type)
          {
            case CurrencyExchangeType.CURRENCY:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              _voucher_cur.AddString("CURRENCY_LEVEL", "sub-left");
              _voucher_cur.AddString("SHORT_OVER_LEVEL", "sub-left-subitem");
              _vouchers_currency += _voucher_cur.VoucherHTML;
              break;

            case CurrencyExchangeType.BANKCARD:
              _voucher_cur.AddString("CURRENCY_LEVEL", "left");
              _voucher_cur.AddString("SHORT_OVER_LEVEL", "sub-left");
              _vouchers_bank += _voucher_cur.VoucherHTML;
              break;

            case CurrencyExchangeType.CHECK:
              _voucher_cur.AddString("CURRENCY_LEVEL", "left");
              _voucher_cur.AddString("SHORT_OVER_LEVEL", "sub-left");
              _vouchers_check += _voucher_cur.VoucherHTML;
              break;

            // CASINOCHIP_RE and CASINOCHIP_COLOR entries both go to the chips_re section.
            case CurrencyExchangeType.CASINOCHIP_RE:
            case CurrencyExchangeType.CASINOCHIP_COLOR:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              _voucher_cur.AddString("CURRENCY_LEVEL", "left");
              _voucher_cur.AddString("SHORT_OVER_LEVEL", "sub-left");
              _vouchers_chips_re += _voucher_cur.VoucherHTML;
              break;

            case CurrencyExchangeType.CASINOCHIP_NR:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              _voucher_cur.AddString("CURRENCY_LEVEL", "left");
              _voucher_cur.AddString("SHORT_OVER_LEVEL", "sub-left");
              _vouchers_chips_nr += _voucher_cur.VoucherHTML;
              break;
            // Plain CASINOCHIP entries go to the chips_color section.
            case CurrencyExchangeType.CASINOCHIP:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              _voucher_cur.AddString("CURRENCY_LEVEL", "left");
              _voucher_cur.AddString("SHORT_OVER_LEVEL", "sub-left");
              _vouchers_chips_color += _voucher_cur.VoucherHTML;
              break;
            // The row is shown only when the recharge-plus-withdraw total is positive, and the
            // value shown is the recharge-minus-withdraw total, not the entry's balance. The
            // template is rebuilt with a single row, and the result is assigned rather than
            // appended, so only the last qualifying CARD2GO entry remains.
            case CurrencyExchangeType.CARD2GO:
              if ((Decimal)CashierSessionData.c2go_total_recharge_plus_withdraw > 0)
              {
                _sb = new StringBuilder();
                _sb.AppendLine("<tr valign=top>");
                _sb.AppendLine(" <td class=\"@CURRENCY_LEVEL\">@CURRENCY_NAME</td>");
                _sb.AppendLine(" <td class=\"right\">@CURRENCY_VALUE</td>");
                _sb.AppendLine("</tr>");
                _voucher_cur.VoucherHTML = _sb.ToString();
                _field = WELVOLIA.CommonA.CurrencyExchange.GetDescription(CurrencyExchangeType.CARD2GO, _currency_key_value_pair.Key.IsoCode, "");
                _voucher_cur.AddString("CURRENCY_NAME", _field);
                _voucher_cur.AddCurrency("CURRENCY_VALUE", CashierSessionData.c2go_total_recharge_minus_withdraw);

                _voucher_cur.AddString("CURRENCY_LEVEL", "left");
                _vouchers_card2go = _voucher_cur.VoucherHTML;
              }
              break;

            // Any other exchange type gets a fragment that is never added to a section.
            default:
              break;
          }

        }
      }

      // The main currency's delivered/short/over rows end up first in the currencies section.
      _vouchers_currency = _vouchers_etx + _vouchers_currency;

      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CURRENCIES", _vouchers_currency);
      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_BANK_CARD", _vouchers_bank);
      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHECK", _vouchers_check);

      // When hiding is on, the loop has already skipped every chip type, so the NR and COLOR
      // strings are still empty and all three chip tokens become empty.
      if (!ParametersCashSummary.HideChipsAndCurrenciesConcepts)
      {
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_RE", _vouchers_chips_re);
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_NR", _vouchers_chips_nr);
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_COLOR", _vouchers_chips_color);
      }
      else
      {
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_RE", "");
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_NR", _vouchers_chips_nr);
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_COLOR", _vouchers_chips_color);
      }
      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CARD2GO", _vouchers_card2go);

      // The totals table is built only in bank-movements mode, with one row per key in _totals.
      // The first row enumerated gets a top border that separates it from the sections above.
      if (_operation_voucher_mode == (Int32)CashierVoucherType.BANK_MOVEMENTS)
      {
        // Group the totals by currency
        _vouchers_total_currencies = "";
        Boolean _is_first_total = true;

        foreach (KeyValuePair<String, Decimal> _total_key_value_pair in _totals)
        {
          _vouchers_total_currencies += "<tr>";

          if (_is_first_total == true)
          {
            _vouchers_total_currencies += "<td class='left' style='border-top: solid 2px black'>";
          }
          else
          {
            _vouchers_total_currencies += "<td class='left'>";
          }

          // The key "X02" is labelled with the chip-type description from FeatureChips; every
          // other key shows its ISO code in the label.
          if( _total_key_value_pair.Key == "X02")
          {
            _vouchers_total_currencies += string.Format("Total ({0})", FeatureChips.GetChipTypeDescription(CurrencyExchangeType.CASINOCHIP, "X02") );  
          }
          else
          {
            _vouchers_total_currencies += string.Format("Total ({0})", _total_key_value_pair.Key);
          }

          
          if (_is_first_total == true)
          {
            _is_first_total = false;
            _vouchers_total_currencies += "<td class='right' style='border-top: solid 2px black'>";
          }
          else
          {
            _vouchers_total_currencies += "<td class='right'>";
          }

          // "X02" totals are shown as a whole number, other codes use Currency.Format with their
          // own code, and the main code uses the string form of a Currency value.
          if ( _total_key_value_pair.Key == "X02" )
          {
            _vouchers_total_currencies += (Int32)_total_key_value_pair.Value; 
          }
          else if (_total_key_value_pair.Key != _currency_cash)
          {
            _vouchers_total_currencies += Currency.Format(_total_key_value_pair.Value, _total_key_value_pair.Key);
          }
          else
          {
            _vouchers_total_currencies += "" + (Currency)_total_key_value_pair.Value;
          }

          _vouchers_total_currencies += "</td>";
          _vouchers_total_currencies += "</tr>";
        }

        SetParameterValue("@VOUCHER_CASH_SUMMARY_TOTAL", _vouchers_total_currencies);
      }
      else
      {
        // In every other mode the totals token gets an empty value.
        SetParameterValue("@VOUCHER_CASH_SUMMARY_TOTAL", String.Empty);
      }
          

    }

    /// <summary>
    /// Options read by the summary voucher. The constructor sets its defaults, so callers only
    /// change the fields they need.
    /// </summary>
    public class ParametersCurrencyCashSummary
    {
      /// <summary>
      /// When true, the main cash, delivered, short and over amounts show "---", and other
      /// currencies get no short/over rows.
      /// </summary>
      public Boolean IsFilterMovements;
      /// <summary>
      /// When true, CURRENCY and all chip-type entries are left out of the sections but still count
      /// in the totals.
      /// </summary>
      public Boolean HideChipsAndCurrenciesConcepts;
      /// <summary>
      /// The main currency. Its CURRENCY entry supplies the cash row and is skipped in the
      /// per-currency loop.
      /// </summary>
      public String CurrencyIsoCode;

      public ParametersCurrencyCashSummary()
      {
        IsFilterMovements = false;
        HideChipsAndCurrenciesConcepts = false;
        // Defaults to the national currency.
        CurrencyIsoCode = CurrencyExchange.GetNationalCurrency();
      }

    }    

  }
}
