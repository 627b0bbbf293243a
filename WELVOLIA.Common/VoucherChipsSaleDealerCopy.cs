/*
 * Builds the dealer copy of a chips sale voucher. The constructor sets a single print copy, loads
 * the template and fills the resources, then adds the barcode block and finally the optional
 * signature block. LoadVoucherResources writes the header, footer, general data, account info,
 * gaming table name and title, plus the total, whose size comes from GetFormatWithSizeAmount. The
 * font size, signature switch and title come from GamingTables general parameters, and the
 * expiration line depends on the configured expiration days.
 */
using System.Data.SqlClient;
using WELVOLIA.Common;
using System.Data;
using System;
using System.Globalization;
using System.Text;
using Bralavia.CommonExtended;


  /// <summary>
  /// Class for creating Chips Sale voucher
  /// </summary>
namespace WELVOLIA.Common
{
  public class VoucherChipsSaleDealerCopy : WELVOLIA.CommonA.Voucher
  {

    /// <summary>
    /// Convenience overload that forwards with an operation id of 0.
    /// </summary>
    public VoucherChipsSaleDealerCopy(String[] VoucherAccountInfo,
                                      TYPE_SPLITS Splits,
                                      FeatureChips.ChipsOperation ChipsAmount,
                                      String BarCodeExternal,
                                      PrintMode Mode,
                                      DateTime ExpirationDate,
                                      SqlTransaction Trx)
                                      : this(0,
                                             VoucherAccountInfo,
                                             Splits,
                                             ChipsAmount,
                                             BarCodeExternal,
                                             Mode,
                                             ExpirationDate,
                                             Trx)
    {
    } 

    public VoucherChipsSaleDealerCopy(Int64 OperationId,
                                      String[] VoucherAccountInfo,
                                      TYPE_SPLITS Splits,
                                      FeatureChips.ChipsOperation ChipsAmount,
                                      String BarCodeExternal,
                                      PrintMode Mode,
                                      DateTime ExpirationDate,
                                      SqlTransaction Trx)
                                      : base(OperationId,
                                             Mode, 
                                             Trx)
    {
      // One copy is configured and NumPendingCopies mirrors it, so the pending count starts at 1.
      this.m_voucher_params.PrintCopy = 1;
      this.NumPendingCopies = m_voucher_params.PrintCopy;

      LoadVoucher("VoucherChipsSaleDealerCopy");
      LoadVoucherResources(VoucherAccountInfo, 
                           Splits,
                           ChipsAmount);
      // The barcode and signature parameters are set after LoadVoucherResources, once the template
      // is loaded.
      PrintBarcode(BarCodeExternal, ExpirationDate);
      PrintSignatures();
    }

    /// <summary>
    /// Load specific resources of VoucherChipsSaleDealerCopy
    /// </summary>
    private void LoadVoucherResources(String[] VoucherAccountInfo,
                                      TYPE_SPLITS Splits,
                                      FeatureChips.ChipsOperation ChipsAmount)


    {
      String _header;
      StringBuilder _voucher_sale_purchase;

      _header = "";
      _voucher_sale_purchase = new StringBuilder();

      LoadHeader(Splits.company_a.header);
      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);
      
      LoadVoucherGeneralData(true, false);

      // Account's id
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      SetValue("CV_TYPE", 11); //Dealer copy

      // The table label is set only when both names are non-empty; otherwise it is blank.
      if (!string.IsNullOrEmpty(ChipsAmount.SelectedGamingTable.TypeName) && !string.IsNullOrEmpty(ChipsAmount.SelectedGamingTable.TableName))
      {
        AddString("VOUCHER_GAMING_TABLE_NAME", ChipsAmount.SelectedGamingTable.TypeName + " - " + ChipsAmount.SelectedGamingTable.TableName);
      }
      else
      {
        AddString("VOUCHER_GAMING_TABLE_NAME", "");
      }

      _header = Resource.String("STR_VOUCHER_CASH_CHIPS_SALE_TITLE");
      AddString("STR_VOUCHER_CASH_CHIPS_TITLE", _header);

      _header = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _header);
      // The total goes through SetParameterValue with the "@" name, carrying the HTML span that
      // GetFormatWithSizeAmount may return.
      SetParameterValue("@VOUCHER_CASH_CHIPS_TOTAL", GetFormatWithSizeAmount(ChipsAmount.ChipsAmount, ChipsAmount.IsoCode));
      AddString("STR_VOUCHER_CASH_CHIPS_DEALER_COPY", GeneralParam.GetString("GamingTables", "Cashier.Mode.DealerCopy.Title"));
      
    }

    private string GetFormatWithSizeAmount(Currency Amount, string IsoCode)
    {
      int _amount_size;
      string _amount_number;

      NumberFormatInfo _nfi = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat;

      // The configured size is clamped to the range 14 to 40, with 14 as default; e.g. 10 becomes
      // 14 and 50 becomes 40.
      _amount_size = GeneralParam.GetInt32("GamingTables", "Cashier.Mode.DealerCopy.SizeAmount", 14);
      _amount_size = System.Math.Max(_amount_size, 14);
      _amount_size = System.Math.Min(_amount_size, 40);

      // Only a size other than 14 wraps the amount in a sized span. At 14 the standard
      // Currency.Format output is returned.
      if (_amount_size != 14)
      {
        // Uses Amount.ToString with the current culture's currency symbol stripped, then appends a
        // space and the ISO code; e.g. size 20 gives a 20px span followed by the code.
        _amount_number = Amount.ToString();

        // Removes currency symbol
        if (!string.IsNullOrEmpty(_nfi.CurrencySymbol))
        {
          _amount_number = _amount_number.Replace(_nfi.CurrencySymbol, "");
        }

        return "<span style='font-size:"
                + _amount_size.ToString()  
                + "px'>"
                + _amount_number
                + "</span> " + IsoCode;
      }

      //To normalize size of text
      return Currency.Format(Amount, IsoCode);
    }

    /// <summary>
    /// Sets signature parameter for the authorized signature. If not active, it empties the parameter
    /// </summary>
    private void PrintSignatures()
    {
      // When the signature parameter is true, a table with the authorized signature label, an 80px
      // blank row and a thick rule is inserted; otherwise the signature value is emptied.
      if (GeneralParam.GetBoolean("GamingTables", "Cashier.Mode.DealerCopy.Signature"))
      {
        SetParameterValue("@VOUCHER_SIGNATURE_DEALER", "<table border='0' cellpadding='0' cellspacing='0' width='100%'>" 
                                                       + "<tr>" 
                                                       + "<td></br><b>" 
                                                       + Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE") 
                                                       + ": </b></td>" 
                                                       + "</tr>" 
                                                       + "<tr style='height:80px'><td>&nbsp;</td></tr>" 
                                                       + "</table>" 
                                                       + "<hr noshade size='4'>");
      }
      else
      {
        this.AddString("VOUCHER_SIGNATURE_DEALER", "");
      }
    }

    /// <summary>
    /// Sets the value for the barcode and the footer parameters
    /// </summary>
    /// <param name="BarCodeExternal">Texts of the barcode</param>
    /// <param name="ExpirationDate">Expiration date of the chips</param>
    private void PrintBarcode(String BarCodeExternal, DateTime ExpirationDate)
    {
      string _js_barcode;
      string _html_barcode;
      string _html_barcode_expiration;
      string _js_script_include;

      _html_barcode = string.Empty;
      _js_barcode = string.Empty;
      _html_barcode_expiration = string.Empty;
      _js_script_include = "<script type='text/javascript' src='barcode_small.js'></script>";

      int _props_big;

      // TryParse leaves _props_big at 0 when the environment variable is missing or not numeric,
      // so barcode_small.js stays selected. Any positive value switches to barcode.js.
      Int32.TryParse(System.Environment.GetEnvironmentVariable("LKS_WITEK_BARCODE_READER"), out _props_big);

      if (_props_big > 0)
      {
        _js_script_include = "<script type='text/javascript' src='barcode.js'></script>";
      }

      _html_barcode += "<br />";
      _html_barcode += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">";
      _html_barcode += "  <tr>";
      _html_barcode += "    <td colspan=\"2\" align=\"center\">";
      _html_barcode += "      <br />";
      // The empty div with id inputdata is the element that the script in _js_barcode targets to
      // draw the barcode.
      _html_barcode += "      <div id='inputdata'/>";
      _html_barcode += "     </td>";
      _html_barcode += "  </tr>";
      _html_barcode += "</table>";

      // If it has a value different of zero, it prints the date of expiry in the footer
      // Otherwise the expiration parameter stays empty
      if (GamingTableBusinessLogic.GetDealerCopyTicketsExpirationDays() > 0)
      {
        // The expiry block appears only when the configured expiration days are above zero. The
        // date is printed with DateTime.ToString in the current culture.
        _html_barcode_expiration += "<br />";
        _html_barcode_expiration += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">";
        _html_barcode_expiration += "  <tr>";
        _html_barcode_expiration += "    <td>";
        _html_barcode_expiration += "     <b>" + Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION_EXPIRED_DATE") + ": </b>" + ExpirationDate.ToString();
        _html_barcode_expiration += "   </td>";
        _html_barcode_expiration += " </tr>";
        _html_barcode_expiration += "</table>";
      }

      // The order id token is replaced by BarCodeExternal, and the script draws it in the 'int25'
      // format on the #inputdata element.
      _js_barcode = "<script type='text/javascript'>$('#inputdata').barcode('#PAYMENT_BARCODE_ORDER_ID#', 'int25');</script>";
      _js_barcode = _js_barcode.Replace("#PAYMENT_BARCODE_ORDER_ID#", BarCodeExternal);

      // The script include goes into the size parameter and the barcode call into the style
      // parameter, alongside the expiration and data blocks.
      SetParameterValue("@VOUCHER_BARCODE_SIZE", _js_script_include);
      SetParameterValue("@VOUCHER_BARCODE_STYLE", _js_barcode);
      SetParameterValue("@VOUCHER_EXPIRATION_DATE", _html_barcode_expiration);
      SetParameterValue("@VOUCHER_BARCODE_DATA", _html_barcode);
    }
  }
}
