/*
 * Builds the reception voucher. The constructor fills the template with the account information,
 * the received amount, an optional difference line, foreign exchange details, the coupon and the
 * expiration date, then adds a barcode. InitializeVoucher loads the template, sets the account and
 * the VoucherEntrances sequence, hands all text to LoadVoucherResources, and then loads the footer
 * and general data. PrintBarcode runs last: it creates the barcode from VoucherSeqNumber and
 * places a script that draws its external code.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Data;
    using System.Text;
    using System.Data.SqlTypes;
    using System.Data.SqlClient;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.IO;
    using System.Web;
    using WELVOLIA.Common.Entrances;

    public class VoucherReception : Voucher
    {
        #region " Constructor "

        public VoucherReception(String[] VoucherAccountInfo, // Voucher data
                                         CashierVoucherType VoucherType,
                                         Int64 AccountId,
                                         Currency[] Amount,
                                         CurrencyExchangeResult ExchangeResult,
                                         String Coupon,
            Int32 ValidGamingDays,
                                         PrintMode Mode,                  // Printing mode: Header weights, information fields
                                         SqlTransaction SQLTransaction)   // DB Transaction
            : base(Mode, VoucherType, SQLTransaction)
        {

            // Initialization comes first, so PrintBarcode reads VoucherSeqNumber only after the
            // template is loaded and the sequence id is set.
            InitializeVoucher(VoucherAccountInfo, AccountId, Amount, ExchangeResult, Coupon, ValidGamingDays);

            // Adding barcode
            PrintBarcode();
        } // VoucherReception

        #endregion

        #region " Private "

        private void InitializeVoucher(String[] VoucherAccountInfo, // Voucher data
                                                       Int64 AccountId,
                                                       Currency[] Amount,
                                                       CurrencyExchangeResult ExchangeResult,
                                                       String Coupon,
                                                       Int32 ValidGamingDays)
        {
            // The template is loaded before any value below is set, and the sequence id is
            // assigned before LoadVoucherGeneralData runs.
            LoadVoucher("VoucherReception");

            // Account Id
            SetValue("CV_ACCOUNT_ID", AccountId);

            LoadVoucherResources(VoucherAccountInfo, Amount, Coupon, ExchangeResult, ValidGamingDays);
            VoucherSequenceId = SequenceId.VoucherEntrances;
            // The configured footer is passed as the second argument, with an empty first one.
            LoadFooter(string.Empty, GeneralParam.GetString("Cashier.Voucher", "Footer"));

            LoadVoucherGeneralData(true);

        } // InitializeVoucher

        /// <summary>
        /// HTML-encodes the text and, when asked, turns spaces into non-breaking spaces, so an
        /// amount such as "1 000" stays on one line.
        /// </summary>
        private String EncodeHTMLSpecialChars(String InputString, Boolean HTMLSpaceChar)
        {
            String _output_string;

            _output_string = HttpUtility.HtmlEncode(InputString);

            if (HTMLSpaceChar)
            {
                _output_string = _output_string.Replace(" ", "&nbsp;");
            }

            return _output_string;

        } // EncodeHTMLSpecialChars

        private void LoadVoucherResources(String[] VoucherAccountInfo, // Voucher data
                                                          Currency[] Amount,
                                                          String Coupon,
                                                          CurrencyExchangeResult ExchangeResult,
                                                          Int32 ValidationGamingDays)
        {
            String _aux_string = "";
            String[] _aux_strings;
            String _national_currency;
            String _formated_aux1;
            String _formated_amount;
            String _html_difference;

            _formated_amount = String.Empty;
            _html_difference = "";
            // The national currency is only used in the foreign exchange lines.
            _national_currency = CurrencyExchange.GetNationalCurrency();

            // Title: BALANCEAMENTO/COMANDA 102030
            _aux_string = Resource.String("STR_VOUCHER_RECEPTION_TITLE");
            AddString("STR_VOUCHER_RECEPTION_TITLE", _aux_string);

            // Player Information
            AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

            // Concept: Cambio de Efectivo
            _aux_string = Resource.String("STR_VOUCHER_RECEPTION_CONCEPT");
            AddString("STR_VOUCHER_RECEPTION_CONCEPT", _aux_string);

            // Concept: Difference
            _aux_string = Resource.String("STR_VOUCHER_RECEPTION_DIF_CONCEPT");
            AddString("STR_VOUCHER_RECEPTION_DIF_CONCEPT", _aux_string);


            // If Exchange is NULL or not foreign currency, using NationalCurrency
            if (ExchangeResult == null || !ExchangeResult.WasForeingCurrency)
            {
                //the exchange total cannot set by currency exachange consequently we have to set the difference manually
                if (Amount[1] < Amount[0]) // if difference positive
                {
                    // Amount needs at least two entries, and a third when Amount[1] is less than
                    // Amount[0]. For example, {50, 40, 10} shows 50 as the amount, 10 as the
                    // difference and 40 as the total, while {40, 40, x} shows 40 and no difference
                    // line.
                    AddCurrency("STR_VOUCHER_RECEPTION_AMOUNT", Amount[0]);

                    // Encode space to HTML Non-breaking Space (&nbsp;)
                    _formated_amount = EncodeHTMLSpecialChars(Amount[2].ToString(), true);
                }
                else
                {
                    AddCurrency("STR_VOUCHER_RECEPTION_AMOUNT", Amount[1]);
                }

                // Total amount:
                AddCurrency("STR_VOUCHER_RECEPTION_TOTAL_AMOUNT", Amount[1]);

                // Don't print change foreign currency
                AddString("VOUCHER_CHANGE_APPLIED", string.Empty);
            }
            else
            {
                if (Amount[1] < Amount[0]) // if difference positive
                {
                    // The foreign path follows the same index rules but writes each amount as text
                    // formatted with the input currency code, instead of using AddCurrency.
                    _formated_amount = Currency.Format(Amount[2], ExchangeResult.InCurrencyCode);
                    AddString("STR_VOUCHER_RECEPTION_AMOUNT", Currency.Format(Amount[0], ExchangeResult.InCurrencyCode));
                }
                else
                {
                    AddString("STR_VOUCHER_RECEPTION_AMOUNT", Currency.Format(Amount[1], ExchangeResult.InCurrencyCode));
                }

                // Total amount foreign currency:
                AddString("STR_VOUCHER_RECEPTION_TOTAL_AMOUNT", Currency.Format(Amount[1], ExchangeResult.InCurrencyCode));

                //Foreign Currency Exchange
                _formated_aux1 = Resource.String("STR_VOUCHER_APPLIED_EXCHANGE");

                // Adds two rows: the applied rate of the input currency expressed in national
                // currency, and the gross amount in national currency. The national path sets this
                // placeholder empty instead.
                SetParameterValue("@VOUCHER_CHANGE_APPLIED", "<tr><td align=\"left\" >" + _formated_aux1 + " " + ExchangeResult.InCurrencyCode + ":</td><td align=\"right\" >" + CurrencyExchange.ChangeRateFormat(ExchangeResult.ChangeRate) + " " + _national_currency + "</td></tr>" +
                                                                       "<tr><td align=\"left\" >" + Resource.String("STR_FRM_AMOUNT_INPUT_EQUALS") + "</td><td align=\"right\" >" + Currency.Format(ExchangeResult.GrossAmount, _national_currency) + "</td></tr>");
            }

            // _formated_amount is only set when Amount[1] is less than Amount[0]; otherwise the
            // difference placeholder is set to an empty string.
            if (!string.IsNullOrEmpty(_formated_amount))
            {
                _html_difference = "<tr><td align=\"left\" style=\"width: 40%\">" + Resource.String("STR_VOUCHER_RECEPTION_DIF_CONCEPT") + "</td><td align=\"right\" width=\"60%\">" + _formated_amount +
                                     "</td></tr>";
            }

            SetParameterValue("@VOUCHER_DIFFERENCE", _html_difference);


            // Coupon
            if (!String.IsNullOrEmpty(Coupon))
            {
                // The coupon line is printed only for a non-empty coupon.
                _aux_string = Resource.String("STR_FRM_RECEPTION_TICKET_COUPON_NUMBER") + " " + Coupon;
            }
            else
            {
                _aux_string = String.Empty;
            }
            AddString("STR_VOUCHER_RECEPTION_COUPON", _aux_string);

            // Commisions
            _aux_string = string.Empty;
            // The commissions placeholder is always set empty.
            AddString("STR_VOUCHER_RECEPTION_COMSIONS", _aux_string);

            // Concept: Total
            _aux_string = Resource.String("STR_VOUCHER_RECEPTION_TOTAL");
            AddString("STR_VOUCHER_RECEPTION_TOTAL_TEXT", _aux_string);

            // Valid Expiration Date
            _aux_strings = new String[1];
            // The date from Entrance.GetExpirationDate for the given gaming days is formatted as a
            // short date and passed as the argument of the expiration resource text.
            _aux_strings[0] = Entrance.GetExpirationDate(ValidationGamingDays).ToShortDateString();
            _aux_string = Resource.String("STR_VOUCHER_EXPIRATION_TEXT", _aux_strings);
            AddString("STR_VOUCHER_EXPIRATION_TEXT", _aux_string);

        } // LoadVoucherResources

        private void PrintBarcode()
        {
            // The barcode is created from the Reception type and the voucher's sequence number;
            // only its external code reaches the HTML.
            Barcode _barcode;

            // Creates the Barcode number
            _barcode = Barcode.Create(BarcodeType.Reception, VoucherSeqNumber);

            String _barcode_visible;
            String _barcode_style;
            String _barcode_data;

            _barcode_visible = String.Empty;
            _barcode_style = String.Empty;
            _barcode_data = String.Empty;

            // Fill parameter for input barcode data tag
            _barcode_data += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">";
            _barcode_data += "  <tr>";
            _barcode_data += "    <td colspan=\"2\" align=\"center\">";
            _barcode_data += "      <div id='inputdata'/>";
            _barcode_data += "     </td>";
            _barcode_data += "  </tr>";
            _barcode_data += "</table>";
            // The script calls the barcode plugin on the empty inputdata div with the int25 type,
            // and the token inside it is replaced with the barcode's external code.
            _barcode_style =
                              "<script type='text/javascript'>" +
                                "$('#inputdata').barcode('#PAYMENT_BARCODE_ORDER_ID#', 'int25');" +
                              "</script>";
            _barcode_style = _barcode_style.Replace("#PAYMENT_BARCODE_ORDER_ID#", _barcode.ExternalCode);

            // Replace variable parameters with Barcode data
            SetParameterValue("@VOUCHER_BARCODE_STYLE", _barcode_style);
            // The script and its target div are placed through separate placeholders.
            SetParameterValue("@VOUCHER_BARCODE_DATA", _barcode_data);
        }

        #endregion

    }
}
