/*
 * Wraps previously generated voucher HTML for reprinting, adding the ReprintText general parameter
 * when it is set. If the HTML holds the reprint marker div, the marker becomes a centered bold
 * table with the HTML-encoded text. Otherwise a row with the raw text is appended at the end. With
 * no text configured, the HTML is stored unchanged.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using System.Web; 

namespace WELVOLIA.Common
{
  [Serializable]
  public class VoucherReprint : Voucher
  {
    public VoucherReprint(String VoucherHtml, OperationCode OperationCode, PrintMode Mode, SqlTransaction Trx)
      : base(Mode, OperationCode, Trx)
    {
      String _voucher_text;

      _voucher_text = Misc.ReadGeneralParams("Cashier.Voucher", "ReprintText");

      if (!String.IsNullOrEmpty(_voucher_text))
      {
        if (VoucherHtml.Contains(VOUCHER_DIV_REPRINT))
        {
          String _reprint_div_content;
          _reprint_div_content =  "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">\n";
          _reprint_div_content = _reprint_div_content + "<tr><td align=\"center\"><br/><b>" + HttpUtility.HtmlEncode(_voucher_text) + "</b><br/><br/></td></tr>\n";
          _reprint_div_content += "</table>";

          // Replace substitutes every occurrence of the marker, not just the first.
          VoucherHtml = VoucherHtml.Replace(VOUCHER_DIV_REPRINT, _reprint_div_content);
        }
        else 
        { 
          // In this branch the text is appended as a table row after whatever markup ends the
          // voucher.
          VoucherHtml = VoucherHtml + "<tr><td align='center'><br/><b>" + _voucher_text + "</b></td></tr>\n"; 
        }
      }

      this.VoucherHTML = VoucherHtml;
    }
  }
}
