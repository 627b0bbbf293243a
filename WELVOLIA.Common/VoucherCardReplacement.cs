/*
 * Builds the voucher printed when a player card is replaced, or assigned when the card is not
 * paid. The constructor first checks from the old and new track data whether the card is a C2Go
 * card. That flag picks the template, the title and the stored voucher type. Next come the labels,
 * the voucher sequence and the type/base/tax values, chosen by IsCardPlayerToCompanyB, then the
 * general data. VoucherValuesCardReplacement adds the amounts last. The total is the replacement
 * price plus any exchange commission, and an optional commission table row is injected as an HTML
 * fragment. In CardReplacementSplit2 mode, a tax breakdown from the "Split.B.Tax" parameters is
 * added.
 */
using System;
using System.Data;
using System.Text;
using Bralavia.Constants.Legacy;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherCardReplacement : WELVOLIA.CommonA.Voucher
  {
    #region Constructor

    /// <summary>
    /// Overload without an operation id; it forwards OperationId 0.
    /// </summary>
    public VoucherCardReplacement(PrintMode Mode, TYPE_CARD_REPLACEMENT Params, System.Data.SqlClient.SqlTransaction SQLTransaction, Boolean CardPaid)
      : this(0, Mode, Params, SQLTransaction, CardPaid) { }
    public VoucherCardReplacement(Int64 OperationId, PrintMode Mode, TYPE_CARD_REPLACEMENT Params, System.Data.SqlClient.SqlTransaction SQLTransaction, Boolean CardPaid): base(OperationId, Mode, CashierVoucherType.CardReplacement, SQLTransaction)
    {
      // Must be set before LoadVoucher and LoadVoucherResources, since both read m_is_c2go.
      m_is_c2go = Misc.IsCardC2Go(Params.old_track_data, Params.new_track_data);

      // Load specific resources of card replacement
      LoadVoucher(m_is_c2go ? "VoucherC2goCardReplacement" : "VoucherCardReplacement");

      LoadVoucherResources(CardPaid);

      // Both branches store the same base and tax amounts. They differ in the sequence used and,
      // for non-C2Go cards, the voucher type; a C2Go card is stored as C2goCardReplacement either
      // way.
      if (WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB())
      {
        VoucherSequenceId = SequenceId.CompanyB;
        SetValue("CV_TYPE", (Int32)(m_is_c2go ? CashierVoucherType.C2goCardReplacement : CashierVoucherType.CardReplacementCompanyB));
        SetValue("CV_M01_BASE", Params.TotalBaseTaxSplit2);
        SetValue("CV_M01_TAX1", Params.TotalTaxSplit2);
      }
      else
      {
        VoucherSequenceId = SequenceId.Cashier;
        SetValue("CV_TYPE", (Int32)(m_is_c2go ? CashierVoucherType.C2goCardReplacement : CashierVoucherType.CardReplacement));
        SetValue("CV_M01_BASE", Params.TotalBaseTaxSplit2);
        SetValue("CV_M01_TAX1", Params.TotalTaxSplit2);
      }

      LoadVoucherGeneralData(true, false);

      VoucherValuesCardReplacement(Params);

          }

    #endregion  //Constructor

    #region Private Functions

    /// <summary>
    /// Load resources
    /// </summary>
    /// 
    private void LoadVoucherResources(Boolean CardPaid)
    {
      String _str;

      // Voucher Resources

      // Site ID
      _str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _str);

      // Cashier ID
      _str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _str);

      _str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _str);

      // Terminal ID
      _str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _str);

      // Voucher ID
      _str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _str);

      // Title:
      if (CardPaid)
      {
        _str = m_is_c2go ? string.Format("{0} {1}", Resource.String("STR_VOUCHER_CARD_REPLACEMENT_001"), GeneralParam.GetString("OpenCloseLoop", "Name"))
                         : Resource.String("STR_VOUCHER_CARD_REPLACEMENT_001");
      }
      else
      {
        _str = Resource.String("STR_FRM_CARD_ASSIGN_001");
      }
      this.AddString("STR_VOUCHER_TITLE", _str);

      // Card Data:
      // Player Card ID
      _str = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_002") + ":";
      this.AddString("STR_VOUCHER_OLD_CARD_ID", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_006") + ":";
      this.AddString("STR_VOUCHER_NEW_CARD_ID", _str);

      // Player Account ID
      _str = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_003") + ":";
      this.AddString("STR_VOUCHER_ACCOUNT_ID", _str);

      // Card Replacement Price
      _str = CardPaid ? Resource.String("STR_VOUCHER_CARD_REPLACEMENT_004") + ":" : Resource.String("STR_VOUCHER_CARD_REDEEM_PLAYER_CARD") + ":";
      this.AddString("STR_VOUCHER_CARD_REPLACEMENT_PRICE", _str);

      _str = Resource.String("STR_VOUCHER_COMISSION") + ":";
      this.AddString("STR_VOUCHER_COMISSION", _str);

      // Card Replacement Total Amount
      _str = Resource.String("STR_VOUCHER_CARD_REPLACEMENT_005");
      this.AddString("STR_VOUCHER_CARD_REPLACEMENT_TOTAL_AMOUNT", _str);

    }

    /// <summary>
    /// Load values
    /// </summary>
    /// 
    private void VoucherValuesCardReplacement(TYPE_CARD_REPLACEMENT Params)
    {
      Currency _commission;
      String _collected_comissions;

      // Stays 0 when there is no exchange result, so the total equals the price.
      _commission = 0;

      // - Exchange
      if (Params.ExchangeResult != null)
      {
        _commission = Params.ExchangeResult.Comission;
      }

      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", Params.AccountInfo);

      this.AddCurrency("VOUCHER_CARD_REPLACEMENT_PRICE", Params.card_replacement_price);
      // Summed as decimals, for example price 50 and commission 2.5 give 52.5.
      this.AddCurrency("VOUCHER_CARD_REPLACEMENT_TOTAL_AMOUNT", (Decimal)Params.card_replacement_price + (Decimal)_commission);

      _collected_comissions = "";

      // && binds tighter than ||. The row is built when the card does not go to company B and the
      // commission is positive, or whenever the mode is CardReplacementSplit2, even with a zero
      // commission. Otherwise the parameter is set to "" so the placeholder prints nothing.
      if (!WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB() && _commission > 0 || (PrintMode)this.VoucherMode == PrintMode.CardReplacementSplit2)
      {
        _collected_comissions += "<tr>";
        _collected_comissions += "  <td align=\"left\" width=\"50%\">#STR_VOUCHER_COMISSION</td>";
        _collected_comissions += "  <td align=\"right\" width=\"50%\">#VOUCHER_COMISSION_AMOUNT</td>";
        _collected_comissions += "</tr>";

        _collected_comissions = _collected_comissions.Replace("#STR_VOUCHER_COMISSION", Resource.String("STR_VOUCHER_COMISSION"));
        // The amount text is Currency.ToString of the commission.
        _collected_comissions = _collected_comissions.Replace("#VOUCHER_COMISSION_AMOUNT", _commission.ToString());
      }

      this.SetParameterValue("@VOUCHER_CARD_COMISSIONS", _collected_comissions);

      switch ((PrintMode)this.VoucherMode)
      {
        case PrintMode.CardReplacementSplit2:
          {
            String _tax_name;
            Decimal _tax_pct;
            String _pct_string;

            _tax_name = GeneralParam.GetString("Cashier", "Split.B.Tax.Name");
            _tax_pct = GeneralParam.GetDecimal("Cashier", "Split.B.Tax.Pct");

            this.AddString("VOUCHER_TAX_DETAIL_SPLIT2", Resource.String("STR_TAX_DETAIL", _tax_name));
            this.AddString("VOUCHER_BASE_TAX_NAME_SPLIT2", Resource.String("STR_BASE"));

            // The parameter holds a whole percentage, so 16 becomes 0.16 and is formatted with P2,
            // for example "16.00 %" depending on culture. Trim removes any surrounding spaces.
            _pct_string = string.Format("{0:P2}", _tax_pct / 100);
            this.AddString("VOUCHER_TAX_NAME_SPLIT2", _tax_name + " (" + _pct_string.Trim() + ")");
            this.AddCurrency("VOUCHER_BASE_TAX_SPLIT2", Params.TotalBaseTaxSplit2);
            this.AddCurrency("VOUCHER_TAX_SPLIT2", Params.TotalTaxSplit2);

          }
          break;

        // Split1, Preview and any other mode add no tax detail.
        case PrintMode.CardReplacementSplit1:
        case PrintMode.Preview:
        default:
          {
            // Nothing here
          }
          break;

      }
    }

    #endregion //Private Functions

    /// <summary>
    /// True when the old/new track data denote a C2Go card. Set once in the constructor and read by
    /// LoadVoucherResources.
    /// </summary>
    Boolean m_is_c2go;

  } // VoucherCardReplacement
}
