/*
 * Prints an already rendered voucher again, marked with the text in the Cashier.Voucher /
 * ReprintText general parameter. If the HTML has the hidden reprint div, that div is replaced by a
 * centered bold table holding the HTML-encoded text. Otherwise a row with the text is appended at
 * the end. With no text set, the HTML is reused unchanged.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherReprint : WELVOLIA.CommonA.Voucher
  {
    public VoucherReprint(String VoucherHtml, OperationCode OperationCode, PrintMode Mode, SqlTransaction Trx)

      : base(Mode, OperationCode, Trx)
    {
      String _text;

      _text = Misc.ReadGeneralParams("Cashier.Voucher", "ReprintText");

      if (!String.IsNullOrEmpty(_text))
      {
        if (VoucherHtml.Contains("<div id=\"HIDDEN_REPRINT_TEXT\"></div>"))
        {
          String _text_to_replace;
          _text_to_replace = "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">\n"
                              + "<tr><td align=\"center\"><br/><b>" + HttpUtility.HtmlEncode(_text) + "</b><br/><br/></td></tr>\n"
                              + "</table>";
          VoucherHtml = VoucherHtml.Replace("<div id=\"HIDDEN_REPRINT_TEXT\"></div>", _text_to_replace);
        }
        else
        {
          VoucherHtml = VoucherHtml + "<tr><td align='center'><br/><b>" + _text + "</b></td></tr>\n";
        }
      }

      this.VoucherHTML = VoucherHtml;
    }
  }
}
