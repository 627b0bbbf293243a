/*
 * Builds a reception voucher from a template. It fills in the title, the account lines, the amount
 * and total, an optional rounding difference, the coupon, the expiration date and an internal
 * block-list text, then adds a barcode. Each constructor runs InitializeVoucher and then
 * PrintBarcode. InitializeVoucher loads the "VoucherReception" template, stores the account id,
 * fills the resources, selects the reception sequence, and loads the footer and general data.
 * Amounts use national formatting unless the exchange result marks a foreign currency. In that
 * case they are formatted in the input currency, and rows for the applied rate and the national
 * equivalent are added.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;
using System.Web;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class VoucherReception : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Convenience overload that delegates to the full constructor with an operation id of 0.
    /// </summary>
    public VoucherReception(String[] VoucherAccountInfo, 
                            CashierVoucherType VoucherType, 
                            Int64 AccountId,
                            Currency[] Amount,
                            CurrencyExchangeResult ExchangeResult,
                            String Coupon,
                            Int32 ValidGamingDays,
                            PrintMode Mode,
                            SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, VoucherType, AccountId, Amount, ExchangeResult, Coupon, ValidGamingDays, Mode, SQLTransaction)
    { }
    public VoucherReception(Int64 OperationId, 
                            String[] VoucherAccountInfo, 
                            CashierVoucherType VoucherType, 
                            Int64 AccountId,
                            Currency[] Amount,
                            CurrencyExchangeResult ExchangeResult,
                            String Coupon,
                            Int32 ValidGamingDays,
                            PrintMode Mode,
                            SqlTransaction SQLTransaction) 
      : base (OperationId, Mode, VoucherType, SQLTransaction)
    {
      // InitializeVoucher runs first, so the template is loaded and the sequence is chosen before
      // PrintBarcode adds its barcode parameters to the same voucher.
      this.InitializeVoucher(VoucherAccountInfo, AccountId, Amount, ExchangeResult, Coupon, ValidGamingDays);
      this.PrintBarcode();
    }

    #region private methods

    private void InitializeVoucher(String[] VoucherAccountInfo, 
                                   Int64 AccountId, 
                                   Currency[] Amount,
                                   CurrencyExchangeResult ExchangeResult,
                                   String Coupon,
                                   Int32 ValidGamingDays)
    {
      // The template is loaded before any value or parameter is set, because every later call in
      // this method writes into it.
      this.LoadVoucher("VoucherReception");

      this.SetValue("CV_ACCOUNT_ID", AccountId);

      LoadVoucherResources(VoucherAccountInfo, Amount, Coupon, ExchangeResult, ValidGamingDays, AccountId);

      // Uses the reception sequence for this voucher, in place of whatever the base constructor
      // chose.
      VoucherSequenceId = SequenceId.VoucherReceptionSequenceId;
      // The cashier footer parameter is passed as the second LoadFooter argument, with an empty
      // first argument.
      this.LoadFooter("", GeneralParam.GetString("Cashier.Voucher", "Footer"));
      this.LoadVoucherGeneralData(true);

    } // InitializeVoucher

    /// <summary>
    /// Encode to HTML
    /// </summary>
    /// <param name="InputString">Input string to encode.</param>
    /// <param name="HTMLSpaceChar">Encode space char to &amp;nbsp; tag. If is false space char is unchanged.</param>
    /// <returns>Encoded string.</returns>
    private String EncodeHTMLSpecialChars(String InputString, Boolean HTMLSpaceChar)
    {
      // HtmlEncode escapes markup characters. When HTMLSpaceChar is set, each space then becomes a
      // non-breaking space so the value stays on one line in its table cell: "1 234" becomes
      // "1&nbsp;234".
      String _aux;

      _aux = HttpUtility.HtmlEncode(InputString);

      if (HTMLSpaceChar)
      {
        _aux = _aux.Replace(" ", "&nbsp;");
      }

      return _aux;
    } // EncodeHTMLSpecialChars

    /// <summary>
    /// Amount is read by index. [0] and [1] are always read, and [2] only when Amount[1] &lt;
    /// Amount[0], so the array needs two elements, or three in that case.
    /// </summary>
    private void LoadVoucherResources(String[] VoucherAccountInfo, Currency[] Amount,
                                      String Coupon, CurrencyExchangeResult ExchangeResult, 
                                      Int32 ValidationGamingDays, Int64 AccountId)
    {
      String _str;
      String[] _message_params;
      String _currency_exchange;
      String _currency_national;
      String _difference;
      String _rounding;
      DateTime _expiration_date;

      _difference = "";

      // The national currency code labels the exchange-rate and gross-amount rows in the
      // foreign-currency branch.
      _currency_national = CurrencyExchange.GetNationalCurrency();

      _str = Resource.String("STR_VOUCHER_RECEPTION_TITLE");
      AddString("STR_VOUCHER_RECEPTION_TITLE", _str);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      _str = Resource.String("STR_VOUCHER_RECEPTION_CONCEPT");
      AddString("STR_VOUCHER_RECEPTION_CONCEPT", _str);

      _str = Resource.String("STR_VOUCHER_RECEPTION_DIF_CONCEPT");
      AddString("STR_VOUCHER_RECEPTION_DIF_CONCEPT", _str);

      _rounding = string.Empty;

      // A null exchange result is treated the same as a national-currency operation, so
      // ExchangeResult is only dereferenced in the else branch.
      if (ExchangeResult == null || !ExchangeResult.WasForeingCurrency)
      {
        // Example: with Amount {10.50, 10.00, 0.50}, the amount line shows 10.50, the rounding
        // text is 0.50 and the total shows 10.00. When Amount[1] >= Amount[0], both lines show
        // Amount[1] and no rounding text is set.
        if (Amount[1] < Amount[0])
        {
          this.AddCurrency("STR_VOUCHER_RECEPTION_AMOUNT", Amount[0]);
          _rounding = this.EncodeHTMLSpecialChars(Amount[2].ToString(), true);
        }
        else
        {
          this.AddCurrency("STR_VOUCHER_RECEPTION_AMOUNT", Amount[1]);
        }
        
        AddCurrency("STR_VOUCHER_RECEPTION_TOTAL_AMOUNT", Amount[1]);

        // No exchange rows are needed for national currency, so this placeholder is filled with an
        // empty string.
        AddString("VOUCHER_CHANGE_APPLIED", String.Empty);
      }
      else
      {
        // Same rule as the national branch, but every figure is formatted with the input currency
        // code.
        if (Amount[1] < Amount[0])
        {
          _rounding = Currency.Format(Amount[2], ExchangeResult.InCurrencyCode);
          this.AddString("STR_VOUCHER_RECEPTION_AMOUNT", Currency.Format(Amount[0], ExchangeResult.InCurrencyCode));
        }
        else
        {
          this.AddString("STR_VOUCHER_RECEPTION_AMOUNT", Currency.Format(Amount[1], ExchangeResult.InCurrencyCode));
        }
        
        AddString("STR_VOUCHER_RECEPTION_TOTAL_AMOUNT", Currency.Format(Amount[1], ExchangeResult.InCurrencyCode));

        _currency_exchange = Resource.String("STR_VOUCHER_APPLIED_EXCHANGE");
       
        // Inserts two HTML rows. One shows the rate for one unit of the input currency in national
        // currency. The other shows the gross amount converted to national currency.
        SetParameterValue("@VOUCHER_CHANGE_APPLIED", "<tr>" + "<td align=\"left\" >" + _currency_exchange + " " + ExchangeResult.InCurrencyCode + ":</td>" + "<td align=\"right\" >" + WELVOLIA.CommonA.CurrencyExchange.ChangeRateFormat(ExchangeResult.ChangeRate) + " " + _currency_national + "</td>" + "</tr>" + "<tr>" + "<td align=\"left\" >" + Resource.String("STR_FRM_AMOUNT_INPUT_EQUALS") + "</td>" + "<td align=\"right\" >" + Currency.Format(ExchangeResult.GrossAmount, _currency_national) + "</td>" + "</tr>");
      }

      // The difference row is built only when a rounding text was set, which happens only in the
      // Amount[1] < Amount[0] cases. Otherwise the placeholder is set to an empty string.
      if (!String.IsNullOrEmpty(_rounding))
      {
        _difference = "<tr><td align=\"left\" style=\"width: 40%\">" + Resource.String("STR_VOUCHER_RECEPTION_DIF_CONCEPT") + "</td><td align=\"right\" width=\"60%\">" + _rounding + "</td></tr>";
      }
      
      SetParameterValue("@VOUCHER_DIFFERENCE", _difference);
      
      // A null or empty coupon prints nothing. Otherwise the coupon is prefixed with its resource
      // label.
      if (!String.IsNullOrEmpty(Coupon))
      {
        _str = Resource.String("STR_FRM_RECEPTION_TICKET_COUPON_NUMBER") + " " + Coupon;
      }
      else
      {
        _str = String.Empty;
      }
      AddString("STR_VOUCHER_RECEPTION_COUPON", _str);

      _str = String.Empty;
      // The commissions line is always left empty on this voucher.
      AddString("STR_VOUCHER_RECEPTION_COMSIONS", _str);
   
      _str = Resource.String("STR_VOUCHER_RECEPTION_TOTAL");
      AddString("STR_VOUCHER_RECEPTION_TOTAL_TEXT", _str);

      // One day is taken off only for a positive count. Example: if GetExpirationDate(3) returns
      // the 15th, the voucher prints the 14th. A count of 0 or less prints the returned date
      // unchanged.
      _expiration_date = WELVOLIA.Common.Entrances.Entrance.GetExpirationDate(ValidationGamingDays);
      if (ValidationGamingDays > 0)
      {
        _expiration_date = _expiration_date.AddDays(-1);
      }

      _message_params = new String[] { _expiration_date.ToShortDateString() };
      _str = Resource.String("STR_VOUCHER_EXPIRATION_TEXT", _message_params);
      AddString("STR_VOUCHER_EXPIRATION_TEXT", _str);

      // Empty when the account has no internal block-list entry or the lookup fails; otherwise the
      // configured voucher text for the reason.
      _str = GetInternalBlackListReason(AccountId);
      AddString("STR_VOUCHER_BLOCK_REASON", _str);
    }

    private String GetInternalBlackListReason(Int64 AccountId)
    {
      // Queries BKL_REASON for the account on the voucher's SqlTrx transaction. ExecuteScalar
      // reads the first column of the first row, so null or DBNull means no entry. Any exception,
      // including a non-numeric reason, is logged and yields an empty string.
      StringBuilder _sb = new StringBuilder();

      try
      {

        _sb.AppendLine("	SELECT		BKL_REASON                      ");
        _sb.AppendLine("   	FROM		BLACKLIST_INTERNAL_BLOCK_LIST   ");
        _sb.AppendLine("   WHERE		BKL_ACCOUNT_ID = @pAccountId    ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("pAccountId", SqlDbType.BigInt).Value = AccountId;
            Object _aux_block_reason = _sql_cmd.ExecuteScalar();

            if (_aux_block_reason != null && _aux_block_reason != DBNull.Value)
            {
              // The scalar is parsed through its text form, so "3" gives reason 3.
              Int32 _block_reason = Int32.Parse(_aux_block_reason.ToString());
              return GetVoucherBlockReason(_block_reason);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return String.Empty;
    }

    private String GetVoucherBlockReason(Int32 Reason)
    {
      String _voucher;

      _voucher = String.Empty;

      // The key is "BarredList00" followed by the reason: 3 gives
      // "BarredList003.SecurityCode.Name", 12 gives "BarredList0012.SecurityCode.Name". The
      // matching ".SecurityCode.Voucher" text is returned only when the Name parameter is
      // non-empty.
      if (GeneralParam.GetString("Reception", "BarredList00" + Reason.ToString() + ".SecurityCode.Name") != String.Empty)
      {
        _voucher = GeneralParam.GetString("Reception", "BarredList00" + Reason.ToString() + ".SecurityCode.Voucher");
      }

      return _voucher;
    }

    // PURPOSE: Print the barcode that identifies the operation and then print it in the cashier account
    private void PrintBarcode()
    {
      Barcode _voucher_barcode;

      // The barcode is built from the voucher's sequence number with the Reception type. Its
      // ExternalCode becomes the printed data.
      _voucher_barcode = Barcode.Create(BarcodeType.Reception, VoucherSeqNumber);

      String _div;
      String _script;

      _div = String.Empty;
      _script = String.Empty;

      // A one-cell table holding an empty div with id 'inputdata', which is the element the script
      // below draws into.
      _div += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">";
      _div += "  <tr>";
      _div += "    <td colspan=\"2\" align=\"center\">";
      _div += "      <div id='inputdata'/>";
      _div += "     </td>";
      _div += "  </tr>";
      _div += "</table>";

      // The script calls a barcode function on #inputdata with the 'int25' type. The token is then
      // replaced by the external code.
      _script = "<script type='text/javascript'>$('#inputdata').barcode('#PAYMENT_BARCODE_ORDER_ID#', 'int25');</script>";
      _script = _script.Replace("#PAYMENT_BARCODE_ORDER_ID#", _voucher_barcode.ExternalCode);
      // The script and the markup go into separate template parameters.
      SetParameterValue("@VOUCHER_BARCODE_STYLE", _script);
      SetParameterValue("@VOUCHER_BARCODE_DATA", _div);
    }

    #endregion
  }
}
