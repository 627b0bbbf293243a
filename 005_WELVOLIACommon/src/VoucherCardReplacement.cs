/*
 * Builds the card-replacement voucher. The constructor first decides from the old and new track
 * data whether this is a C2Go replacement and keeps the result in m_is_c2go. That flag picks the
 * template, the title wording and the CV_TYPE. Next, Misc.IsCardPlayerToCompanyB picks the voucher
 * sequence (split B or A) and the non-C2Go type. After the general data is loaded,
 * VoucherValuesCardReplacement adds the account info, the price and the total including
 * commission, plus an optional HTML commission row. In preview mode it also adds the split-2 tax
 * detail.
 */
namespace WELVOLIA.Common
{
  using System;
  using WELVOLIA.Common;
  using System.Data.SqlClient;

  public class VoucherCardReplacement : Voucher
  {
    /// <summary>
    /// This flag is set once in the constructor. It must be set before LoadVoucherResources, which
    /// reads it to build the title.
    /// </summary>
    private bool m_is_c2go;

    public VoucherCardReplacement(PrintMode Mode, TYPE_CARD_REPLACEMENT Params, SqlTransaction SQLTransaction, Boolean CardPaid)
      : base(Mode, CashierVoucherType.CardReplacement, SQLTransaction)
    {
      m_is_c2go = Misc.IsCardC2Go(Params.old_track_data, Params.new_track_data);

      // New voucher to C2GO
      LoadVoucher(m_is_c2go ? "VoucherC2goCardReplacement" : "VoucherCardReplacement");
      LoadVoucherResources(CardPaid);

      // Both branches store the same split-2 base and tax in CV_M01_BASE and CV_M01_TAX1. They
      // differ only in the sequence id and the non-C2Go CV_TYPE. A C2Go replacement gets
      // CardReplacement_C2GO either way.
      if (Misc.IsCardPlayerToCompanyB())
      {
        VoucherSequenceId = SequenceId.VouchersSplitB;
        SetValue("CV_TYPE", (m_is_c2go) ? (int)VoucherTypes.CardReplacement_C2GO : (int)VoucherTypes.CompanyBCardReplacement);
        SetValue("CV_M01_BASE", Params.TotalBaseTaxSplit2);
        SetValue("CV_M01_TAX1", Params.TotalTaxSplit2);
      }
      else
      {
        VoucherSequenceId = SequenceId.VouchersSplitA;
        SetValue("CV_TYPE", (m_is_c2go) ? (int)VoucherTypes.CardReplacement_C2GO : (int)VoucherTypes.CompanyACardReplacement);
        SetValue("CV_M01_BASE", Params.TotalBaseTaxSplit2);
        SetValue("CV_M01_TAX1", Params.TotalTaxSplit2);
      }

      // Values are added after the general data. VoucherValuesCardReplacement also checks
      // VoucherMode, which the base constructor receives.
      LoadVoucherGeneralData(true);
      VoucherValuesCardReplacement(Params);
    } // VoucherCardReplacement

    //------------------------------------------------------------------------------
    // PURPOSE: Loads all resources included in the voucher
    //
    //  PARAMS:
    //    - CardPaid
    //
    private void LoadVoucherResources(Boolean CardPaid)
    {
      String _resource;

      _resource = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _resource);

      _resource = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _resource);

      _resource = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _resource);

      // A paid replacement gets the replacement title. For C2Go, the OpenCloseLoop name is
      // appended after a space, e.g. "<title> <name>". An unpaid one gets the card-assign title
      // instead.
      if (CardPaid)
      {
        // New voucher to C2GO
        _resource = (m_is_c2go) ? String.Format("{0} {1}", Resource.String("STR_VOUCHER_CARD_REPLACEMENT_001"), GeneralParam.GetString("OpenCloseLoop", "Name")) : Resource.String("STR_VOUCHER_CARD_REPLACEMENT_001");
      }
      else
      {
        _resource = Resource.String("STR_FRM_CARD_ASSIGN_001");
      }

      AddString("STR_VOUCHER_TITLE", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_002") + ":";
      AddString("STR_VOUCHER_OLD_CARD_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_006") + ":";
      AddString("STR_VOUCHER_NEW_CARD_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_003") + ":";
      AddString("STR_VOUCHER_ACCOUNT_ID", _resource);

      // CardPaid also switches the price label between the replacement-price text and the
      // player-card text. Both get a colon.
      _resource = (CardPaid) ? Resource.String("STR_VOUCHER_CARD_REPLACEMENT_004") + ":" : Resource.String("STR_VOUCHER_CARD_REDEEM_PLAYER_CARD") + ":";
      AddString("STR_VOUCHER_CARD_REPLACEMENT_PRICE", _resource);

      _resource = Resource.String("STR_VOUCHER_COMISSION") + ":";
      AddString("STR_VOUCHER_COMISSION", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_005");
      AddString("STR_VOUCHER_CARD_REPLACEMENT_TOTAL_AMOUNT", _resource);
    } // LoadVoucherResources


    //------------------------------------------------------------------------------
    // PURPOSE: To load all voucher values in to replacement meters
    //
    //  PARAMS:
    //    - TYPE_CARD_REPLACEMENT
    //
    private void VoucherValuesCardReplacement(TYPE_CARD_REPLACEMENT Params)
    {
      Currency _comission;
      String _comission_html;

      // The commission stays zero when there is no ExchangeResult, so the total then equals the
      // replacement price.
      _comission = 0;
      if (Params.ExchangeResult != null)
      {
        _comission = Params.ExchangeResult.Comission;
      }

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", Params.AccountInfo);
      AddCurrency("VOUCHER_CARD_REPLACEMENT_PRICE", Params.card_replacement_price);

      // The sum is done in decimal and cast back to Currency. For example, a price of 50 and a
      // commission of 2.5 give a total of 52.5.
      AddCurrency("VOUCHER_CARD_REPLACEMENT_TOTAL_AMOUNT", (Currency)((decimal)Params.card_replacement_price + (decimal)_comission));

      _comission_html = "";
      // && binds tighter than ||, so the row is built when the voucher is not company B and the
      // commission is above zero. It is also built in Preview mode, even when the commission is
      // zero.
      if (!Misc.IsCardPlayerToCompanyB() && _comission > 0
          || VoucherMode == (Int32)PrintMode.Preview)
      {
        _comission_html += "<tr>";
        _comission_html += "  <td align=\"left\" width=\"50%\">#STR_VOUCHER_COMISSION</td>";
        _comission_html += "  <td align=\"right\" width=\"50%\">#VOUCHER_COMISSION_AMOUNT</td>";
        _comission_html += "</tr>";

        _comission_html = _comission_html.Replace("#STR_VOUCHER_COMISSION", Resource.String("STR_VOUCHER_COMISSION"));
        // The amount is written with Currency.ToString, directly into the HTML row.
        _comission_html = _comission_html.Replace("#VOUCHER_COMISSION_AMOUNT", _comission.ToString());
      }

      // The parameter is always set. It is an empty string when no commission row was built.
      SetParameterValue("@VOUCHER_CARD_COMISSIONS", _comission_html);

      // Only Preview adds the split-2 tax breakdown. The constructor has already stored the same
      // base and tax as CV_M01 values.
      switch (VoucherMode)
      {
        case (int)PrintMode.Preview:
          {
            String _tax_name;
            Decimal _tax_pct;

            _tax_name = GeneralParam.GetString("Cashier", "Split.B.Tax.Name");
            _tax_pct = GeneralParam.GetDecimal("Cashier", "Split.B.Tax.Pct");

            AddString("VOUCHER_TAX_DETAIL_SPLIT2", Resource.String("STR_TAX_DETAIL", _tax_name));
            AddString("VOUCHER_BASE_TAX_NAME_SPLIT2", Resource.String("STR_BASE"));

            // Pct Tax Split2
            String _tax_pct_text;
            // The setting holds a whole percentage, so it is divided by 100 before the P2 format.
            // For example, 16 becomes 0.16, which formats as about "16.00 %" depending on culture,
            // and is trimmed inside the parentheses.
            _tax_pct_text = String.Format("{0:P2}", _tax_pct / 100);
            AddString("VOUCHER_TAX_NAME_SPLIT2", _tax_name + " (" + _tax_pct_text.Trim() + ")");

            AddCurrency("VOUCHER_BASE_TAX_SPLIT2", Params.TotalBaseTaxSplit2);
            AddCurrency("VOUCHER_TAX_SPLIT2", Params.TotalTaxSplit2);
          }
          break;

        // Every other print mode adds no tax-detail entries.
        default:
          {
          }
          break;
      }
    }
  } // VoucherCardReplacement
}
