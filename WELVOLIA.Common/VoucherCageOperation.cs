/*
 * Builds HTML voucher bodies for cage operations. VoucherCageFillInFillOutBody walks the cage
 * amounts per currency or chip key in configured order. For each key it reloads the template and
 * fills it with a denomination table, subtotals and a total, then appends the rendered VoucherHTML
 * to a running string that finally replaces VoucherHTML. VoucherCageNewOperation loads its own
 * template, sets the title from the caller's info array, and then passes the whole array to
 * LoadVoucherCageGeneralDataFromGUI.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using Bralavia.Enums;
  using static WELVOLIA.Common.CageDenominationsItems;
  using System.Data;
  using System.Text;
  using Bralavia.CommonExtended;

  public class VoucherCageFillInFillOutBody : WELVOLIA.CommonA.Voucher
  {

    /// <summary>
    /// Chains to the three-argument constructor with operation id 0.
    /// </summary>
    public VoucherCageFillInFillOutBody(CASHIER_MOVEMENT MovementType,
                                        CageDenominationsDictionary CageAmounts)
      : this(0, MovementType, CageAmounts)
    {
    }

    public VoucherCageFillInFillOutBody(Int64 OperationId,
                                        CASHIER_MOVEMENT MovementType,
                                        CageDenominationsDictionary CageAmounts)
    {
      // Loaded here once and again for each rendered key inside LoadVoucherResources.
      this.LoadVoucher("VoucherCageFillInFillOutBody");

      LoadVoucherResources(MovementType, CageAmounts);
    }

    /// <summary>
    /// Produces VoucherHTML as the opening of an outer table followed by one rendered template per
    /// printed key, with a spacer row between keys.
    /// </summary>
    private void LoadVoucherResources(CASHIER_MOVEMENT MovementType, CageDenominationsDictionary CageAmounts)
    {
      String _text;
      StringBuilder _denominations;
      String _denomination;
      Int16 _entry;
      String _national_currency;
      Decimal _total=0;

      CurrencyExchange _currency;
      _currency = new CurrencyExchange();
      _national_currency = CurrencyExchange.GetNationalCurrency();

      _text = "";
      _entry = 0;
      _denominations = new StringBuilder();
      _denominations.AppendLine("<table border='0' align='left' cellpadding='0' cellspacing='0' width='270'>");
      _denominations.AppendLine("   <tr>");
      _denominations.AppendLine("   <td>");
      // The opening of the outer table goes into _text once, before any key is rendered.
      _text += _denominations.ToString();

      // Keys are visited in the order returned by OrderCurrenciesFromCurrencyConfiguration, not in
      // dictionary order.
      foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _iso_code_x in CurrencyExchange.OrderCurrenciesFromCurrencyConfiguration(CageAmounts))
      {
        // Keys with a zero total add neither a spacer nor a template.
        if (_iso_code_x.Value.TotalAmount == 0)
        {
          continue;
        }
        String _voucher_description_currency;
        // The label starts as the bill description and switches to the coin description when the
        // first non-bill row is met, so each subtotal line names the group it closes.
        _voucher_description_currency = Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL_FULL");

        Currency _currency_total  = 0;
        Boolean _coin_subtotal = false;


        // After the zero check, a key with a negative total is rendered only for FILL_IN or when
        // it has TITO tickets.
        if (MovementType == CASHIER_MOVEMENT.FILL_IN ||
          _iso_code_x.Value.TotalAmount > 0 ||
          _iso_code_x.Value.HasTicketsTito)
        {
          // Codes longer or shorter than three characters are skipped unless the key's string form
          // contains "-2".
          if (_iso_code_x.Key.ISOCode.ToString().Length != 3 && (_iso_code_x.Key.ToString().Contains("-2") == false))
          {
            continue;
          }
        _denominations = new StringBuilder();

        _entry++;

        // Every key after the first gets a blank spacer row first; _entry is reset to 1 after each
        // render, so it reaches 2 again for each later key.
        if (_entry > 1)
        {
          _text = _text + "</td></tr><tr><td><br/></td></tr><tr><td>";
        }

        // The template is reloaded before this key's parameters are set, and the VoucherHTML read
        // after they are set is appended to _text.
        LoadVoucher("VoucherCageFillInFillOutBody");

        // _denomination starts as this key type's column header; getDenominationOther may
        // overwrite it in the rows loop, and its last value becomes @VOUCHER_DESCRIPTION_CHIPS.
        _denomination = VoucherBuilder.GetColumnHeaderByType(_iso_code_x.Key.Type);
        StringBuilder _description_currency = new StringBuilder();

        // The key's code is looked up as plain CURRENCY; its Description is used only for non-chip
        // keys other than the check entry.
        CurrencyExchange.ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, _iso_code_x.Key.ISOCode, out _currency);

        _description_currency.AppendLine("</br>");

        if (FeatureChips.IsCageCurrencyTypeChips(_iso_code_x.Key.Type))
        {
          _description_currency.AppendLine(FeatureChips.GetChipTypeDescription(FeatureChips.ConvertToCurrencyExchangeType(_iso_code_x.Key.Type), _iso_code_x.Key.ISOCode));
        }
        else
        {
          // The national code followed by "-2" marks the check entry, which gets the check label
          // instead of a currency description.
          if (_iso_code_x.Key.ISOCode == _national_currency + "-2")
          {
            _description_currency.AppendLine(Resource.String("STR_VOUCHER_CAGESESSIONREPORT_CHECK"));
          }
          else
          {
            _description_currency.AppendLine(_currency.Description);
          }
        }
        base.SetParameterValue("@VOUCHER_DESCRIPTION_CURRENCY", _description_currency.ToString());
        // Each row is one denomination; negative DENOMINATION values are special entries labelled
        // by getDenominationOther, such as -100 for coins or tips and -200 for TITO tickets.
        foreach (DataRow _amounts in _iso_code_x.Value.ItemAmounts.Rows)
        {

          Decimal _voucher_card_replacement;
          _voucher_card_replacement = (Decimal)_amounts["DENOMINATION"];
          String _voucher_currency_type;
          if (_amounts.IsNull("CURRENCY_TYPE"))
          {
            _voucher_currency_type = "";
          }
          else
          {
            _voucher_currency_type = (String)_amounts["CURRENCY_TYPE"];
          }

          if (!FeatureChips.IsCageCurrencyTypeChips(_iso_code_x.Key.Type))
          {
            // For non-chip keys, the first row whose CURRENCY_TYPE is not the bill label closes
            // the rows so far with a subtotal line, even if that subtotal is still zero.
            // _coin_subtotal then stays true, so this happens at most once per key.
            if (_voucher_currency_type != Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_BILL") && _coin_subtotal == false)
            {
              if (_iso_code_x.Key.Type == CageDenominationType.CASH_CHIP)
              {
                _denominations.AppendLine(@"<tr><td colspan='4' border='1'></br><span style='float:right'><b>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + " " + _voucher_description_currency + @"</b>&nbsp;&nbsp;&nbsp;" + ((Int32)_currency_total).ToString("#,##0") + @"</span></br></br></td><tr>");
              }
              else
              {
                _denominations.AppendLine(@"<tr><td colspan='4' border='1'></br><span style='float:right'><b>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + " " + _voucher_description_currency + @"</b>&nbsp;&nbsp;&nbsp;" + _currency_total.ToString(false) + @"</span></br></br></td><tr>");
              }
              _currency_total = 0;
              _coin_subtotal = true;
              _voucher_description_currency = Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE_COIN_FULL");
            }
          }
          // A null TOTAL is written back into the row as 0, which changes the caller's table as
          // well.
          if (_amounts.IsNull("TOTAL")) { _amounts["TOTAL"] = 0; }
          // A row is shown when UN is a non-zero count or, with UN null, when TOTAL is non-zero;
          // UN null with TOTAL 50 passes, and UN 0 with TOTAL 50 does not.
          if (((_amounts.IsNull("UN") == false && Convert.ToInt32(_amounts["UN"]) != 0) || (_amounts.IsNull("UN") && Convert.ToDecimal(_amounts["TOTAL"]) != 0)))
          {
            // Rows with a negative total are shown only for FILL_IN.
            if (Convert.ToDecimal(_amounts["TOTAL"]) > 0 || MovementType == CASHIER_MOVEMENT.FILL_IN)
            {
                  _denominations.AppendLine("	<tr>  ");
                  // CASH_CHIP rows show CHIP_NAME and CHIP_DRAW where other keys show the
                  // denomination and the count.
                  if (_iso_code_x.Key.Type != CageDenominationType.CASH_CHIP)
                {
                  // Negative denominations print a label instead of an amount; a null UN with a
                  // positive TOTAL is set to 1, so the row shows one unit.
                  if (_voucher_card_replacement < 0)
                  {
                    _denomination = getDenominationOther(_voucher_card_replacement, _amounts["ISO_CODE"].ToString());
                        _denominations.AppendLine("	   <td align='right'>" + _denomination + "</td> ");

                    if (_amounts.IsNull("UN"))
                    {
                      if (Convert.ToDecimal(_amounts["TOTAL"]) > 0)
                      {
                        _amounts["UN"] = 1;
                      }
                    }
                    else
                    {
                      // A -200 row that has a UN count gets its TOTAL zeroed, so it adds nothing
                      // to the subtotal and its amount cell is printed blank.
                      if (_voucher_card_replacement == -200)
                      {
                        _amounts["TOTAL"] = 0;
                      }
                    }
                  }
                  else
                  {
                        _denominations.AppendLine("	   <td align='right'>" + Currency.Format(_voucher_card_replacement, "") + "&nbsp</td> ");
                  }
                }
                else
                {
                      _denominations.AppendLine("	   <td align='left'>" + _amounts["CHIP_NAME"] + "</td> ");
                }
                // The type column is left out for chip keys, so their rows have one cell fewer.
                if (FeatureChips.IsCageCurrencyTypeChips(_iso_code_x.Key.Type) == false)
                {
                      _denominations.AppendLine("	   <td align='center'>" + _voucher_currency_type + "</td> ");
                }
                // UN is set to 0 before it is printed, so a null count shows as 0.
                if (_amounts.IsNull("UN"))
                {
                  _amounts["UN"] = 0;
                }
                // -100 rows leave the count cell empty.
                if (_voucher_card_replacement == -100)
                {
                      _denominations.AppendLine("	   <td align='right'></td> ");
                }
                else
                {
                  if (_iso_code_x.Key.Type == CageDenominationType.CASH_CHIP)
                  {
                        _denominations.AppendLine("	   <td align='left'>" + _amounts["CHIP_DRAW"] + "</td> ");
                        
                    }
                  else
                  {
                        
                        _denominations.AppendLine("	   <td align='right'>" + ((Int32)Convert.ToInt32(_amounts["UN"])).ToString("#,##0") + "&nbsp</td> ");
                  }
                }
                if (_voucher_card_replacement == -200)
                {
                      _denominations.AppendLine("	   <td align='right'> </td> ");
                }
                else
                {
                  if (_iso_code_x.Key.Type == CageDenominationType.CASH_CHIP)
                  {
                        _denominations.AppendLine("	   <td align='right'>" + ((Int32)Convert.ToInt32(_amounts["TOTAL"])).ToString("#,##0") + "</td> ");
                  }
                  else
                  {
                        _denominations.AppendLine("	   <td align='right'>" + ((Currency)Convert.ToDecimal(_amounts["TOTAL"].ToString())).ToString(false) + "</td> ");
                    }
                }
                // Every shown row's TOTAL is added to the running subtotal; zeroed -200 rows add
                // 0.
                _currency_total += Convert.ToDecimal(_amounts["TOTAL"].ToString());

                  _denominations.AppendLine("	</tr> ");
                }
              }
            }
          // A closing subtotal is written only for non-chip keys with a positive running total.
          // The national currency, matched on the first three characters of the key code, uses the
          // money format, and CASH_CHIP uses a whole-number quantity.
          if (FeatureChips.IsCageCurrencyTypeChips(_iso_code_x.Key.Type) == false && _currency_total > 0)
          {
            if (_national_currency == _iso_code_x.Key.ISOCode.Substring(0, 3))
            {
              _denominations.AppendLine(@"<tr><td colspan='4' border='1'></br><span style='float:right'><b>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + " " + _voucher_description_currency + @"</b>&nbsp;&nbsp;&nbsp;" + _currency_total.ToString(false) + @"</span></br></br></td><tr>");
            }
            else
            {
              if (_iso_code_x.Key.Type == CageDenominationType.CASH_CHIP)
              {
                _denominations.AppendLine(@"<tr><td colspan='4' border='1'></br><span style='float:right'><b>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + " " + _voucher_description_currency + @"</b>&nbsp;&nbsp;&nbsp;" + ((Int32)_currency_total).ToString("#,##0") + @"</span></br></br></td><tr>");
              }
              else
              {
                _denominations.AppendLine(@"<tr><td colspan='4' border='1'></br><span style='float:right'><b>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + " " + _voucher_description_currency + @"</b>&nbsp;&nbsp;&nbsp;" + _currency_total.ToString(false) + @"</span></br></br></td><tr>");
              }

            }
          }
          // When no row or subtotal line was written, the section header parameter is blanked.
          if (String.IsNullOrEmpty(_denominations.ToString()))
          {
            base.SetParameterValue("@VOUCHER_DESCRIPTION_CHIPS", "");
          }
          else
          {
            base.SetParameterValue("@VOUCHER_DESCRIPTION_CHIPS", _denomination);
          }

          base.SetParameterValue("@VOUCHER_DENOMINATION_CHIPS", _denominations.ToString());

          base.AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL"));

          // The printed total comes from the key's TotalAmount, not from the summed rows. It uses
          // the money format for the national currency and non-CASH_CHIP keys and a whole number
          // for CASH_CHIP, so 1234 prints as 1,234.
          if (_national_currency == _iso_code_x.Key.ISOCode.Substring(0, 3))
          {
            base.AddString("VOUCHER_CASH_CHIPS_TOTAL", ((Currency)(_iso_code_x.Value.TotalAmount + _total)).ToString(false));
          }
          else
          {
            if (_iso_code_x.Key.Type == CageDenominationType.CASH_CHIP)
            {
              base.AddString("VOUCHER_CASH_CHIPS_TOTAL", ((Int32)(_iso_code_x.Value.TotalAmount + _total)).ToString("#,##0"));
            }
            else
            {
              base.AddString("VOUCHER_CASH_CHIPS_TOTAL", ((Currency)(_iso_code_x.Value.TotalAmount + _total)).ToString(false));
            }
          }
          _total = 0;

          // VoucherHTML here is this key's rendered template.
          _text += VoucherHTML;

          _entry = 1;
        }

      }
      _denominations.Length = 0;
      _denominations.AppendLine("     </td>");
      _denominations.AppendLine("    </tr>");
      _denominations.AppendLine("  </table>");

      // The last key's template output is replaced by the text gathered for all keys.
      VoucherHTML = _text;
    }

    /// <summary>
    /// Maps a special negative denomination to its label. The value is cast to Int16 first, so
    /// fractions are dropped, and an unmatched value returns an empty string.
    /// </summary>
    private String getDenominationOther(Decimal Denomination, String _iso_code)
    {
      String _output = "";
      switch ((Int16)Denomination)
      {
        case (Int16)(-1):
          _output = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_BANK_CARD");
          break;
        case (Int16)(-2):
          _output = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_CHECK_PAYMENT");
          break;
        case (Int16)(-6):
          _output = GeneralParam.GetString("OpenCloseLoop", "Name", "Card2Go");
          break;
        case (Int16)(-100):
          {
            // -100 rows are labelled as tips for the X01 code and as coins for any other code.
            if (_iso_code == "X01")
              _output = Resource.String("STR_CAGE_TIPS");
            else
              _output = Resource.String("STR_CAGE_COINS");
          }
          break;
        case (Int16)(-200):
          _output = Resource.String("STR_FRM_TITO_HANDPAYS_TICKETS");
          break;
        default:
          {
            if (Denomination.ToString() == "X01")
            {
              _output = Resource.String("STR_CAGE_CASINO_CHIPS");
            }
          }
          break;
      }

      return _output;
    }

    /// <summary>
    /// Builds a new dictionary with the national currency entry added first and every other entry
    /// after it in enumeration order, matching on the key's string form. If several keys print as
    /// the national code, only the first is kept.
    /// </summary>
    private CageDenominationsDictionary GetCageCurrenciesOrderByNational(CageDenominationsDictionary CageAmounts)
    {
      String _national_currency_iso_code;
      CageDenominationsDictionary _ordered_currency_amounts;

      _national_currency_iso_code = CurrencyExchange.GetNationalCurrency();
      _ordered_currency_amounts = new CageDenominationsDictionary();
      foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _iso_code_x in CageAmounts)
      {
        if (_iso_code_x.Key.ToString() == _national_currency_iso_code)
        {
          _ordered_currency_amounts.Add(_iso_code_x.Key, _iso_code_x.Value);
          break;
        }
      }
      foreach (KeyValuePair<CageDenominationKey, CageDenominationsItem> _iso_code_x in CageAmounts)
      {
        if (_iso_code_x.Key.ToString() != _national_currency_iso_code)
        {
          _ordered_currency_amounts.Add(_iso_code_x.Key, _iso_code_x.Value);
        }
      }
      return _ordered_currency_amounts;
    }

  } // VoucherCageFillInFillOutBody

  public class VoucherCageNewOperation : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// VcInfo must have at least four elements; element 3 is the title, and a null or empty title
    /// becomes "".
    /// </summary>
    public VoucherCageNewOperation(PrintMode Mode, String[] VcInfo,
                    System.Data.SqlClient.SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      this.LoadVoucher("VoucherCageNewOperation");

      LoadVoucherCageResourcesFromGUI(String.IsNullOrEmpty(VcInfo[3]) ? "" : VcInfo[3]);

      LoadVoucherCageGeneralDataFromGUI(VcInfo);
    }

    // PURPOSE: Load resources from cage operation.
    //
    //  PARAMS:
    //      - INPUT:
    //          - OperationTitle
    //
    // RETURNS:
    //
    private void LoadVoucherCageResourcesFromGUI(String OperationTitle)
    {

      // Sets the title string on the template loaded in the constructor.
      base.AddString("STR_VOUCHER_CAGE_NEW_OPERATION_TITLE", OperationTitle);

    } // LoadVoucherCageResourcesFromGUI


  } // VoucherCageNewOperation

}
