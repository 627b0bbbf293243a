/*
 * Builds the HTML cash-summary voucher for one cashier session from its stats, expanding per-row
 * templates for each non-zero currency, card, check, chip and Card2Go balance.
 * LoadVoucherResources, run from the constructor, loads the base template and fills its title and
 * national-cash placeholders. It then collects row HTML into one accumulator string per concept
 * group and substitutes each into its placeholder. Short and over amounts come from the session's
 * per-currency dictionaries and adjust the delivered value shown. When the "Cashier.Voucher"
 * "Mode" parameter is 8, it also prints a total row per ISO code, summed across every balance type
 * sharing that code.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class VoucherCurrencyCashSummary : Voucher
  {
    /// <summary>
    /// Additional parameters to control concepts in the currency cash summary voucher
    /// </summary>
    public class ParametersCurrencyCashSummary
    {
      /// <summary>
      /// When true, every amount derived from the session is printed as "---" and the short/over
      /// rows under each currency are left out.
      /// </summary>
      public Boolean IsFilterMovements = false;
      /// <summary>
      /// Drops the currency and chip rows from the output, although their amounts still count
      /// towards the per-ISO totals built in mode 8.
      /// </summary>
      public Boolean HideChipsAndCurrenciesConcepts = false;
      public string CurrencyIsoCode = "";

      /// <summary>
      /// Defaults to the national currency, so rows for that ISO code are treated as local cash and
      /// formatted with the plain currency format.
      /// </summary>
      public ParametersCurrencyCashSummary() : base()
      {
        IsFilterMovements = false;
        HideChipsAndCurrenciesConcepts = false;
        CurrencyIsoCode = CurrencyExchange.GetNationalCurrency();
      }
    }

    /// <summary>
    /// All voucher content is produced while the object is constructed, so the resulting
    /// VoucherHTML is complete once the constructor returns.
    /// </summary>
    public VoucherCurrencyCashSummary(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData, ParametersCurrencyCashSummary ParametersCashSummary, VoucherCashDeskOverview.ParametersCashDeskOverview ParametersOverview)
    {
      LoadVoucherResources(CashierSessionData, ParametersCashSummary, ParametersOverview);
    } // VoucherCurrencyCashSummary
    private void LoadVoucherResources(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData, ParametersCurrencyCashSummary ParametersCashSummary, VoucherCashDeskOverview.ParametersCashDeskOverview ParametersOverview)
    {
      String _cur_desc;
      Decimal _value;

      String _voucher_curr = "";
      Voucher _voucher_aux;
      String _str_concepts_currency = "";
      String _str_concepts_bank_card = "";
      String _str_concepts_check = "";
      String _str_concepts_chip_re = "";
      String _str_concepts_chip_nre = "";
      String _str_concepts_chip_color = "";
      Decimal _short_curr;
      Decimal _over_curr;

      String _str_short_over = "";
      Decimal _value_aux;
      String _str_card2go = string.Empty;
      String _str_total = String.Empty;
      Dictionary<String, Decimal> _auxDictionaryCurrencies = new Dictionary<String, Decimal>();
      int _general_param_cashier_voucher_mode;

      // The mode defaults to 0 when the parameter is absent; only the value 8 changes behaviour,
      // in the net-cash titles and the final totals table.
      _general_param_cashier_voucher_mode = GeneralParam.GetInt32("Cashier.Voucher", "Mode", 0);

      LoadVoucher("VoucherCurrencyCashSummary");

      string _curr_iso_code = ParametersCashSummary.CurrencyIsoCode;

      // With ShowBoth, the title gets the company string appended after a colon.
      if (ParametersOverview.ModeSummary == ModeCashSummary.ShowBoth)
      {
        AddString("STR_VOUCHER_CASH_BALANCE_TITLE", Resource.String("STR_VOUCHER_CASH_BALANCE_TITLE") + " : " + Resource.String("STR_COMPANY_A"));
      }
      else
      {
        AddString("STR_VOUCHER_CASH_BALANCE_TITLE", Resource.String("STR_VOUCHER_CASH_BALANCE_TITLE"));
      }

      if (ParametersOverview.CashDeskView == CashDeskOverviewViewType.NetCash)
      {
        if (_general_param_cashier_voucher_mode == 8)
        {
          AddString("STR_VOUCHER_CASH_SUMMARY_TITLE", Resource.String("STR_UC_BANK_MOVEMENTS_SUMMARY_CASH_IN"));
          AddString("STR_VOUCHER_CASH_SUMMARY_CASH", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_CASH_PAYMENT"));
        }
        else
        {
          AddString("STR_VOUCHER_CASH_SUMMARY_TITLE", Resource.String("STR_FRM_CASH_DESK_NET_BALANCE"));
          AddString("STR_VOUCHER_CASH_SUMMARY_CASH", CurrencyExchange.GetDescription(CurrencyExchangeType.CURRENCY, _curr_iso_code, ""));
        }
      }
      else
      {
        // Outside the net-cash view, the title, cash and concept placeholders are all set to
        // empty.
        AddString("STR_VOUCHER_CASH_SUMMARY_TITLE", "");
        AddString("STR_VOUCHER_CASH_SUMMARY_CASH", "");
        AddString("VOUCHER_CASH_SUMMARY_CASH", "");
        AddString("VOUCHER_CASH_SUMMARY_CURRENCIES", "");
        AddString("VOUCHER_CASH_SUMMARY_BANK_CARD", "");
        AddString("VOUCHER_CASH_SUMMARY_CHECK", "");
        AddString("VOUCHER_CASH_SUMMARY_CHIPS_RE", "");
        AddString("VOUCHER_CASH_SUMMARY_CHIPS_NR", "");
        AddString("VOUCHER_CASH_SUMMARY_CHIPS_COLOR", "");
        AddString("VOUCHER_CASH_SUMMARY_TOTAL", "");
      }

      // The national cash balance is seeded into the totals dictionary first, while it is still
      // empty, so this Add cannot collide with an existing key.
      if (!ParametersCashSummary.IsFilterMovements)
      {
        this.AddCurrency("VOUCHER_CASH_SUMMARY_CASH", CashierSessionData.final_balance);
        _auxDictionaryCurrencies.Add(_curr_iso_code, CashierSessionData.final_balance);
      }
      else
      {
        AddString("VOUCHER_CASH_SUMMARY_CASH", "---");
      }
      // Lookup key for the national cash entry in the short_currency and over_currency
      // dictionaries, which are keyed by ISO code and type together.
      var _key_cash = new CurrencyIsoType();
      _key_cash.IsoCode = _curr_iso_code;
      _key_cash.Type = CurrencyExchangeType.CURRENCY;

      // Short over row
      if (CashierSessionData.show_short_over)
      {
        // A separate Voucher instance expands the delivered/short/over rows for national cash;
        // only its resulting HTML is kept, and it is later placed before the other currency rows.
        _voucher_aux = new Voucher();
        _voucher_curr = "<tr valign=top>";
        _voucher_curr += " <td class=\"sub-left-subitem\"><span style=\"font-size:90%\">@DELIVERED_NAME</span></td>";
        _voucher_curr += " <td class=\"right\"><span style=\"font-size:90%\">@DELIVERED_VALUE</span></td>";
        _voucher_curr += "</tr>";
        _voucher_curr += "<tr valign=top>";
        _voucher_curr += " <td class=\"sub-left-subitem\"><span style=\"font-size:90%\">@SHORT_NAME</span></td>";
        _voucher_curr += " <td class=\"right\"><span style=\"font-size:90%\">@SHORT_VALUE</span></td>";
        _voucher_curr += "</tr>";
        _voucher_curr += "<tr valign=top>";
        _voucher_curr += " <td class=\"sub-left-subitem\"><span style=\"font-size:90%\">@OVER_NAME</span></td>";
        _voucher_curr += " <td class=\"right\"><span style=\"font-size:90%\">@OVER_VALUE</span></td>";
        _voucher_curr += "</tr>";
        _voucher_aux.VoucherHTML = _voucher_curr;

        _short_curr = 0;
        if (CashierSessionData.short_currency.ContainsKey(_key_cash))
        {
          // The external kiosk total is taken out of the national shortfall. Example: short 50 and
          // kiosk 20 give _short_curr 30.
          _short_curr = CashierSessionData.short_currency[_key_cash] - CashierSessionData.external_kiosk_total; //External kiosk total to deduct
        }

        _over_curr = 0;
        if (CashierSessionData.over_currency.ContainsKey(_key_cash))
        {
          _over_curr = CashierSessionData.over_currency[_key_cash];
        }

        // Delivered equals the final balance plus the overage minus the adjusted shortfall.
        // Example: balance 1000, over 0, short 30 gives 970.
        _value = CashierSessionData.final_balance + _over_curr - _short_curr;

        _voucher_aux.AddString("DELIVERED_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED"));
        // When filtering movements, the labels are kept but every value shows "---".
        if (ParametersCashSummary.IsFilterMovements)
        {
          _voucher_aux.AddString("DELIVERED_VALUE", "---");
          _voucher_aux.AddString("SHORT_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));
          _voucher_aux.AddString("SHORT_VALUE", "---");
          _voucher_aux.AddString("OVER_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
          _voucher_aux.AddString("OVER_VALUE", "---");
        }
        else
        {
          _voucher_aux.AddCurrency("DELIVERED_VALUE", _value);

          // A shortfall row is labelled only when it is positive; zero or negative values blank
          // both the name and the value. The overage row below follows the same rule.
          if (_short_curr > 0)
          {
            _voucher_aux.AddString("SHORT_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));
            _voucher_aux.AddCurrency("SHORT_VALUE", _short_curr);
          }
          else
          {
            _voucher_aux.AddString("SHORT_NAME", "");
            _voucher_aux.AddString("SHORT_VALUE", "");
          }

          if (_over_curr > 0)
          {
            _voucher_aux.AddString("OVER_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
            _voucher_aux.AddCurrency("OVER_VALUE", _over_curr);
          }
          else
          {
            _voucher_aux.AddString("OVER_NAME", "");
            _voucher_aux.AddString("OVER_VALUE", "");
          }
        }
        _str_short_over = _voucher_aux.VoucherHTML;
      }


      // If there is no balance dictionary, only the national cash line and its optional short/over
      // block reach the voucher.
      if (CashierSessionData.currencies_balance != null)
      {
        // Short/over rows for card entries are suppressed if the pinpad-and-conciliation check
        // asks for it, or if the session had any pinpad operation.
        Boolean _hide_short_over = Misc.HasToHideShortOrOverOnBankCardWithPinpadAndConciliation(ParametersOverview) || CashierSessionData.m_cashier_session_has_pinpad_operations;

        foreach (KeyValuePair<CurrencyIsoType, Decimal> _curr in CashierSessionData.currencies_balance)
        {
          // National cash was already printed from final_balance, so its entry in the balance
          // dictionary is skipped to avoid listing it twice.
          if (_curr.Key.Type == CurrencyExchangeType.CURRENCY && _curr.Key.IsoCode == _curr_iso_code)
          {
            continue;
          }

          // Zero balances are dropped, except Card2Go, whose row depends on the session's Card2Go
          // totals rather than on this value.
          if (_curr.Value == 0 && _curr.Key.Type != CurrencyExchangeType.CARD2GO)
          {
            continue;
          }

          _voucher_aux = new Voucher();
          _cur_desc = CurrencyExchange.GetDescription(_curr.Key.Type, _curr.Key.IsoCode, _curr.Key.IsoCode);
          _value = _curr.Value;

          // Totals are keyed by ISO code only, so different types that share a code are summed
          // together. Example: a card of 200 and a check of 50 under one code total 250. This
          // happens before the switch, so rows that are hidden or skipped still count.
          if (_auxDictionaryCurrencies.ContainsKey(_curr.Key.IsoCode))
          {
            _auxDictionaryCurrencies[_curr.Key.IsoCode] += _value;
          }
          else
          {
            _auxDictionaryCurrencies.Add(_curr.Key.IsoCode, _value);
          }

          // Each row template keeps @CURRENCY_LEVEL and @SHORT_OVER_LEVEL unresolved; the switch
          // below fills them in with the indentation class for the row's group.
          _voucher_curr = "<tr valign=top>";
          _voucher_curr += " <td class=\"@CURRENCY_LEVEL\">@CURRENCY_NAME</td>";
          _voucher_curr += " <td class=\"right\">@CURRENCY_VALUE</td>";
          _voucher_curr += "</tr>";
          // SHORT OVER ROWS (if neccessary...)
          if (CashierSessionData.show_short_over && !ParametersCashSummary.IsFilterMovements)
          {
            _voucher_curr += "<tr valign=top>";
            _voucher_curr += " <td class=\"@SHORT_OVER_LEVEL\"><span style=\"font-size: 90%;\">@DELIVERED_NAME</span></td>";
            _voucher_curr += " <td class=\"right\"><span style=\"font-size: 90%;\">@DELIVERED_VALUE</span></td>";
            _voucher_curr += "</tr>";
            _voucher_curr += "<tr valign=top>";
            _voucher_curr += " <td class=\"@SHORT_OVER_LEVEL\"><span style=\"font-size: 90%;\">@SHORT_NAME</span></td>";
            _voucher_curr += " <td class=\"right\"><span style=\"font-size: 90%;\">@SHORT_VALUE</span></td>";
            _voucher_curr += "</tr>";
            _voucher_curr += "<tr valign=top>";
            _voucher_curr += " <td class=\"@SHORT_OVER_LEVEL\"><span style=\"font-size: 90%;\">@OVER_NAME</span></td>";
            _voucher_curr += " <td class=\"right\"><span style=\"font-size: 90%;\">@OVER_VALUE</span></td>";
            _voucher_curr += "</tr>";
          }
          _voucher_aux.VoucherHTML = _voucher_curr;

          _voucher_aux.AddString("CURRENCY_NAME", _cur_desc);
          // Only a Card2Go entry can arrive here with a zero value, and in that case the name and
          // value are blanked.
          if (_value != 0)
          {
            // In Multi-site center MultiCurrency total by currency and national currency
            // Currency.Format(VALUE, Currency NAME/ISO_CODE) callback to Center for change format currency
            if (CurrencyMultisite.IsCenterAndMultiCurrency() || _curr.Key.IsoCode == _curr_iso_code)
            {
              _voucher_aux.AddCurrency("CURRENCY_VALUE", _value);
            }
            else
            {
              if (_curr.Key.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
              {
                // The cast to Int32 truncates any fractional part of a colour-chip amount.
                _voucher_aux.AddInteger("CURRENCY_VALUE", (Int32)(_value));
              }
              else
              {
                _voucher_aux.AddString("CURRENCY_VALUE", Currency.Format(_value, _curr.Key.IsoCode));
              }
            }
          }
          else
          {
            _voucher_aux.AddString("CURRENCY_NAME", "");
            _voucher_aux.AddString("CURRENCY_VALUE", "");
          }

          // Short over columns if neccessary...
          if (_hide_short_over && _curr.Key.Type == CurrencyExchangeType.CARD) // Only for cards
          {
            _voucher_aux.AddString("DELIVERED_NAME", string.Empty);
            _voucher_aux.AddString("DELIVERED_VALUE", string.Empty);
            _voucher_aux.AddString("OVER_NAME", string.Empty);
            _voucher_aux.AddString("OVER_VALUE", string.Empty);
            _voucher_aux.AddString("SHORT_NAME", string.Empty);
            _voucher_aux.AddString("SHORT_VALUE", string.Empty);
          }
          else
          {
            if (CashierSessionData.show_short_over && !ParametersCashSummary.IsFilterMovements)
            {
              _voucher_aux.AddString("DELIVERED_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLLECTED"));

              // Delivered is the balance minus the shortfall plus the overage for this exact key.
              // Example: 500, short 20 and over 5 give 485. Unlike national cash, no kiosk
              // deduction applies here.
              _value_aux = _curr.Value;
              _short_curr = 0;
              if (CashierSessionData.short_currency.ContainsKey(_curr.Key))
              {
                _short_curr = CashierSessionData.short_currency[_curr.Key];
              }
              _value_aux = _value_aux - _short_curr;

              if (_short_curr > 0)
              {
                _voucher_aux.AddString("SHORT_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_MISSING"));

                // In Multi-site center MultiCurrency total by currency and national currency
                // Currency.Format(VALUE, Currency NAME/ISO_CODE) callback to Center for change format currency
                if (CurrencyMultisite.IsCenterAndMultiCurrency() || _curr.Key.IsoCode == _curr_iso_code)
                {
                  _voucher_aux.AddCurrency("SHORT_VALUE", _short_curr);
                }
                else
                {
                  if (_curr.Key.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
                  {
                    _voucher_aux.AddInteger("SHORT_VALUE", (Int32)(_short_curr));
                  }
                  else
                  {
                    _voucher_aux.AddString("SHORT_VALUE", Currency.Format(_short_curr, _curr.Key.IsoCode));
                  }
                }
              }
              else
              {
                _voucher_aux.AddString("SHORT_NAME", "");
                _voucher_aux.AddString("SHORT_VALUE", "");
              }

              _over_curr = 0;
              if (CashierSessionData.over_currency.ContainsKey(_curr.Key))
              {
                _over_curr = CashierSessionData.over_currency[_curr.Key];
              }
              _value_aux = _value_aux + _over_curr;

              if (_over_curr > 0)
              {
                _voucher_aux.AddString("OVER_NAME", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA"));
                // In Multi-site center MultiCurrency total by currency and national currency
                // Currency.Format(VALUE, Currency NAME/ISO_CODE) callback to Center for change format currency
                if (CurrencyMultisite.IsCenterAndMultiCurrency() || _curr.Key.IsoCode == _curr_iso_code)
                {
                  _voucher_aux.AddCurrency("OVER_VALUE", _over_curr);
                }
                else
                {
                  if (_curr.Key.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
                  {
                    _voucher_aux.AddInteger("OVER_VALUE", (Int32)(_over_curr));
                  }
                  else
                  {
                    _voucher_aux.AddString("OVER_VALUE", Currency.Format(_over_curr, _curr.Key.IsoCode));
                  }
                }
              }
              else
              {
                _voucher_aux.AddString("OVER_NAME", "");
                _voucher_aux.AddString("OVER_VALUE", "");
              }

              // In Multi-site center MultiCurrency total by currency and national currency
              // Currency.Format(VALUE, Currency NAME/ISO_CODE) callback to Center for change format currency
              if (CurrencyMultisite.IsCenterAndMultiCurrency() || _curr.Key.IsoCode == _curr_iso_code)
              {
                _voucher_aux.AddCurrency("DELIVERED_VALUE", _value_aux);
              }
              else
              {
                if (_curr.Key.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
                {
                  _voucher_aux.AddInteger("DELIVERED_VALUE", (Int32)(_value_aux));
                }
                else
                {
                  _voucher_aux.AddString("DELIVERED_VALUE", Currency.Format(_value_aux, _curr.Key.IsoCode));
                }
              }
            }
          }

          // Each row is routed into its group's accumulator. FREE and TICKET rows are built but
          // never appended, and a continue inside the switch moves straight to the next dictionary
          // entry.
          switch (_curr.Key.Type)
          {
            case CurrencyExchangeType.FREE:
            case CurrencyExchangeType.TICKET:
              break;

            case CurrencyExchangeType.CURRENCY:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              // Foreign currencies use a sub-left indent, so they appear nested under the cash
              // line.
              _voucher_aux.AddString("CURRENCY_LEVEL", "sub-left");
              _voucher_aux.AddString("SHORT_OVER_LEVEL", "sub-left-subitem");

              _str_concepts_currency += _voucher_aux.VoucherHTML;
              break;

            case CurrencyExchangeType.CARD:
              _voucher_aux.AddString("CURRENCY_LEVEL", "left");
              _voucher_aux.AddString("SHORT_OVER_LEVEL", "sub-left");

              // Every CARD entry in the balance dictionary is appended to the slip.
              _str_concepts_bank_card += _voucher_aux.VoucherHTML;
              break;

            case CurrencyExchangeType.CHECK:
              _voucher_aux.AddString("CURRENCY_LEVEL", "left");
              _voucher_aux.AddString("SHORT_OVER_LEVEL", "sub-left");

              // Every CHECK entry is appended.
              _str_concepts_check += _voucher_aux.VoucherHTML;
              break;

            case CurrencyExchangeType.CASINOCHIP:
            case CurrencyExchangeType.CASINO_CHIP_RE:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              _voucher_aux.AddString("CURRENCY_LEVEL", "left");
              _voucher_aux.AddString("SHORT_OVER_LEVEL", "sub-left");

              _str_concepts_chip_re += _voucher_aux.VoucherHTML;
              break;

            case CurrencyExchangeType.CASINO_CHIP_NRE:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              _voucher_aux.AddString("CURRENCY_LEVEL", "left");
              _voucher_aux.AddString("SHORT_OVER_LEVEL", "sub-left");

              _str_concepts_chip_nre += _voucher_aux.VoucherHTML;
              break;

            case CurrencyExchangeType.CASINO_CHIP_COLOR:
              if (ParametersCashSummary.HideChipsAndCurrenciesConcepts)
              {
                continue;
              }

              _voucher_aux.AddString("CURRENCY_LEVEL", "left");
              _voucher_aux.AddString("SHORT_OVER_LEVEL", "sub-left");

              _str_concepts_chip_color += _voucher_aux.VoucherHTML;
              break;

            // Card2Go uses a simpler template with no short/over rows and shows the
            // recharge-minus-withdraw total instead of the dictionary value. It is shown only when
            // the recharge-plus-withdraw total is positive. The result is assigned rather than
            // appended, so the last Card2Go entry wins.
            case CurrencyExchangeType.CARD2GO:
              if (CashierSessionData.c2go_total_recharge_plus_withdraw > 0)
              {
                _voucher_curr = "";
                _voucher_curr = "<tr valign=top>";
                _voucher_curr += " <td class=\"@CURRENCY_LEVEL\">@CURRENCY_NAME</td>";
                _voucher_curr += " <td class=\"right\">@CURRENCY_VALUE</td>";
                _voucher_curr += "</tr>";
                _voucher_aux.VoucherHTML = _voucher_curr;

                _cur_desc = CurrencyExchange.GetDescription(CurrencyExchangeType.CARD2GO, _curr.Key.IsoCode, "");
                _voucher_aux.AddString("CURRENCY_NAME", _cur_desc);
                _voucher_aux.AddCurrency("CURRENCY_VALUE", CashierSessionData.c2go_total_recharge_minus_withdraw);
                _voucher_aux.AddString("CURRENCY_LEVEL", "left");
                _str_card2go = _voucher_aux.VoucherHTML;
              }
              break;
          } // switch
        } // foreach
      }

      // The national short/over block goes before the foreign-currency rows, so it sits directly
      // under the cash line.
      _str_concepts_currency = _str_short_over + _str_concepts_currency;

      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CURRENCIES", _str_concepts_currency);
      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_BANK_CARD", _str_concepts_bank_card);
      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHECK", _str_concepts_check);

      // When hiding, the NRE and colour accumulators are empty because the loop skipped those
      // types, so all three chip placeholders resolve to nothing.
      if (!ParametersCashSummary.HideChipsAndCurrenciesConcepts)
      {
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_RE", _str_concepts_chip_re);
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_NR", _str_concepts_chip_nre);
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_COLOR", _str_concepts_chip_color);
      }
      else
      {
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_RE", "");
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_NR", _str_concepts_chip_nre);
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CHIPS_COLOR", _str_concepts_chip_color);
      }

      VoucherHTML = VoucherHTML.Replace("@VOUCHER_CASH_SUMMARY_CARD2GO", _str_card2go);

      // Mode 8 adds one total row per ISO code from the dictionary; only the first row gets the
      // top border that separates the totals from the rows above.
      if (_general_param_cashier_voucher_mode == 8)
      {
        var _show_tag_divisa = true;

        foreach (var _auxCurrency in _auxDictionaryCurrencies)
        {
          _str_total += "<tr>";

          if (_show_tag_divisa)
          {
            _str_total += "<td class='left' style='border-top: solid 2px black'>";
          }
          else
          {
            _str_total += "<td class='left'>";
          }

          // The "X02" key is labelled through the colour-chip type description and its total is
          // printed as a truncated integer instead of a currency amount.
          if (_auxCurrency.Key == "X02")
          {
            _str_total += String.Format("Total ({0})", FeatureChips.GetChipTypeDescription(CurrencyExchangeType.CASINO_CHIP_COLOR, "X02"));
          }
          else
          {
            _str_total += String.Format("Total ({0})", _auxCurrency.Key);
          }

          if (_show_tag_divisa)
          {
            _show_tag_divisa = false;
            _str_total += "<td class='right' style='border-top: solid 2px black'>";
          }
          else
          {
            _str_total += "<td class='right'>";
          }

          if (_auxCurrency.Key == "X02")
          {
            _str_total += (Int32)_auxCurrency.Value;
          }
          else if (_auxCurrency.Key != _curr_iso_code)
          {
            // Foreign codes are formatted with their own ISO code; the national code falls through
            // to the default Currency formatting.
            _str_total += Currency.Format(_auxCurrency.Value, _auxCurrency.Key);
          }
          else
          {
            _str_total += new Currency(_auxCurrency.Value).ToString();
          }

          _str_total += "</td>";
          _str_total += "</tr>";
        }

        // Without mode 8 the totals placeholder is set to an empty string, so no totals section
        // appears.
        this.SetParameterValue("@VOUCHER_CASH_SUMMARY_TOTAL", _str_total);
      }
      else
      {
        this.SetParameterValue("@VOUCHER_CASH_SUMMARY_TOTAL", String.Empty);
      }
    } // LoadVoucherResources Multi-Currency
  } // VoucherCurrencyCashSummary
}
