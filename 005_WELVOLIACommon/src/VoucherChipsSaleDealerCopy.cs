/*
 * Builds the dealer copy of a chip-sale voucher with one pending copy, a barcode block and an
 * optional signature area. The constructor sets the copy count, loads the template, and then fills
 * it in three steps: LoadVoucherResources for header, footer, table name, title and total,
 * PrintBarcode, and PrintSignatures. Each step sets its own parameters. GetFormatWithSizeAmount
 * renders the total at a configurable font size.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;

namespace WELVOLIA.Common
{
  public class VoucherChipsSaleDealerCopy : Voucher
  {
    #region Constructor
    /// <summary>
    /// Build voucher chips sale with dealer copy
    /// </summary>
    /// <param name="Splits"></param>
    /// <param name="ChipsAmount"></param>
    /// <param name="BarCodeExternal"></param>
    /// <param name="Mode"></param>
    /// <param name="ExpirationDate"></param>
    /// <param name="Trx"></param>
    public VoucherChipsSaleDealerCopy(string[] VoucherAccountInfo, TYPE_SPLITS Splits
                           , FeatureChips.ChipsOperation ChipsAmount
                           , String BarCodeExternal
                           , PrintMode Mode
                           , DateTime ExpirationDate
                           , SqlTransaction Trx)
          : base(Mode, Trx)
    {
      // One copy is requested, and NumPendingCopies is taken from that value before the template
      // is loaded.
      m_voucher_params.PrintCopy = 1;
      NumPendingCopies = m_voucher_params.PrintCopy;

      LoadVoucher("VoucherChipsSaleDealerCopy");
      LoadVoucherResources(VoucherAccountInfo, Splits, ChipsAmount);
      PrintBarcode(BarCodeExternal, ExpirationDate);
      PrintSignatures();

    }//VoucherChipsSaleDealerCopy

    #endregion

    #region Private
    /// <summary>
    /// Load resources
    /// </summary>
    /// <param name="Splits"></param>
    private void LoadVoucherResources(string[] VoucherAccountInfo, TYPE_SPLITS Splits
                        , FeatureChips.ChipsOperation ChipsAmount)
    {
      String _str;

      _str = "";

      //HEADER
      LoadHeader(Splits.company_a.header);

      // Load this VOUCHER
      LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);
      LoadVoucherGeneralData(true);//Sets VOUCHER_NUMBER and VOUCHER_TIME on a voucher debit without parameters

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // CV_TYPE marks this voucher as a dealer-copy chip sale.
      SetValue("CV_TYPE", (Int32)VoucherValidationNumber.ValidationTypes.DEALER_COPY_SALE_CHIPS);

      // The table name is filled only when both the type name and the table name are non-empty.
      if (!string.IsNullOrEmpty(ChipsAmount.SelectedGamingTable.TypeName) &&
          !string.IsNullOrEmpty(ChipsAmount.SelectedGamingTable.TableName))
      {
        AddString("VOUCHER_GAMING_TABLE_NAME", ChipsAmount.SelectedGamingTable.TypeName + " - " + ChipsAmount.SelectedGamingTable.TableName);
      }
      else
      {
        AddString("VOUCHER_GAMING_TABLE_NAME", "");
      }

      _str = Resource.String("STR_VOUCHER_CASH_CHIPS_SALE_TITLE");
      AddString("STR_VOUCHER_CASH_CHIPS_TITLE", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL");
      AddString("STR_VOUCHER_CASH_CHIPS_TOTAL", _str);
      // The total goes through GetFormatWithSizeAmount, whose result may be an HTML span rather
      // than a plain amount.
      SetParameterValue("@VOUCHER_CASH_CHIPS_TOTAL", GetFormatWithSizeAmount(ChipsAmount.ChipsAmount, ChipsAmount.IsoCode));

      // The dealer-copy title text comes from the GamingTables general parameter.
      AddString("STR_VOUCHER_CASH_CHIPS_DEALER_COPY", GeneralParam.GetString("GamingTables", "Cashier.Mode.DealerCopy.Title"));
    }// LoadVoucherResources

    /// <summary>
    /// Gets the formatted string depending on the amount size and currency
    /// </summary>
    /// <param name="Amount">Amount to format</param>
    /// <param name="IsoCode">Currency</param>
    /// <returns>Formatted string</returns>
    private String GetFormatWithSizeAmount(Currency Amount, String IsoCode)
    {
      Int32 _amount_size_font;
      String _amount_formatted;
      NumberFormatInfo _number_format = Thread.CurrentThread.CurrentCulture.NumberFormat;

      // The configured size is clamped to 14–40: 10 becomes 14, 55 becomes 40 and 20 stays 20.
      _amount_size_font = GeneralParam.GetInt32("GamingTables", "Cashier.Mode.DealerCopy.SizeAmount", 14);
      _amount_size_font = Math.Max(_amount_size_font, 14);
      _amount_size_font = Math.Min(_amount_size_font, 40);

      // At size 14 the standard Currency.Format is used; any other size wraps the amount, with the
      // culture currency symbol removed, in a span with that pixel size, followed by the ISO code,
      // e.g. "<span style='font-size:20px'>…</span> " plus the code.
      if (_amount_size_font != 14)
      {
        _amount_formatted = Amount.ToString();
        // String.Replace throws on an empty search value, so the removal is skipped when the
        // culture has no currency symbol.
        if (!String.IsNullOrEmpty(_number_format.CurrencySymbol))
        {
          //Delete currency symbol
          _amount_formatted = _amount_formatted.Replace(_number_format.CurrencySymbol, "");
        }

        return "<span style='font-size:" + _amount_size_font.ToString() + "px'>" + _amount_formatted + "</span> " + IsoCode;
      }

      return Currency.Format(Amount, IsoCode);

    } // GetFormatWithSizeAmount

    /// <summary>
    /// Creates the format string of signatures
    /// </summary>
    private void PrintSignatures()
    {
      // When enabled, the block is a table with a bold signature label, an 80px blank row for
      // signing and a thick rule; otherwise the signature field is blank.
      if (GeneralParam.GetBoolean("GamingTables", "Cashier.Mode.DealerCopy.Signature"))
      {
        SetParameterValue("@VOUCHER_SIGNATURE_DEALER", "<table border=\'0\' cellpadding=\'0\' cellspacing=\'0\' width=\'100%\'>" +
                                                        "<tr><td></br><b>" + Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE") + ": </b></td></tr>" +
                                                        "<tr style=\'height:80px\'><td>&nbsp;</td></tr>" +
                                                        "</table>" +
                                                        "<hr noshade size='4'>"
                     );
      }
      else
      {
        AddString("VOUCHER_SIGNATURE_DEALER", "");
      }

    }// PrintSignatures

    /// <summary>
    /// Creates the format string of barcode
    /// </summary>
    /// <param name="BarCodeExternal">Barcode data</param>
    /// <param name="ExpirationDate">Expiration date of barcode</param>
    private void PrintBarcode(String BarCodeExternal, DateTime ExpirationDate)
    {
      string _barcode_imports = String.Empty;
      string _barcode_data = String.Empty;
      string _barcode_expiration_date = String.Empty;
      string _barcode_size;

      // The small barcode script is the default; TryParse leaves 0 when the environment variable
      // is missing or not a number, so only a positive value selects the larger script.
      _barcode_size = "<script type='text/javascript' src='barcode_small.js'></script>";

      int _flag_number;

      int.TryParse(Environment.GetEnvironmentVariable("LKS_WITEK_BARCODE_READER"), out _flag_number);

      if (_flag_number > 0)
      {
        _barcode_size = "<script type='text/javascript' src='barcode.js'></script>";
      }

      // The div with id inputdata is the element the barcode script at the end targets.
      _barcode_data += "<br />";
      _barcode_data += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">";
      _barcode_data += "  <tr>";
      _barcode_data += "    <td colspan=\"2\" align=\"center\">";
      _barcode_data += "      <br />";
      _barcode_data += "      <div id='inputdata'/>";
      _barcode_data += "     </td>";
      _barcode_data += "  </tr>";
      _barcode_data += "</table>";

      // The expiration line appears only when dealer-copy expiration days are greater than 0; the
      // date is printed with DateTime.ToString under the current culture.
      if (GamingTableBusinessLogic.GetDealerCopyTicketsExpirationDays() > 0)
      {
        _barcode_expiration_date += "<br />";
        _barcode_expiration_date += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">";
        _barcode_expiration_date += "  <tr>";
        _barcode_expiration_date += "    <td>";
        _barcode_expiration_date += "     <b>" + Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION_EXPIRED_DATE") + ": </b>" + ExpirationDate.ToString();
        _barcode_expiration_date += "   </td>";
        _barcode_expiration_date += " </tr>";
        _barcode_expiration_date += "</table>";
      }

      // The token in the script template is replaced with BarCodeExternal, so the rendered barcode
      // encodes that value.
      _barcode_imports = "<script type='text/javascript'>$('#inputdata').barcode('#PAYMENT_BARCODE_ORDER_ID#', 'int25');</script>";
      _barcode_imports = _barcode_imports.Replace("#PAYMENT_BARCODE_ORDER_ID#", BarCodeExternal);

      // All four barcode parameters are set on every call, with the expiration block possibly
      // empty.
      SetParameterValue("@VOUCHER_BARCODE_SIZE", _barcode_size);
      SetParameterValue("@VOUCHER_BARCODE_STYLE", _barcode_imports);
      SetParameterValue("@VOUCHER_EXPIRATION_DATE", _barcode_expiration_date);
      SetParameterValue("@VOUCHER_BARCODE_DATA", _barcode_data);
    }// PrintBarcode

    #endregion
  }// VoucherChipsSaleDealerCopy
}//WELVOLIA.Common
