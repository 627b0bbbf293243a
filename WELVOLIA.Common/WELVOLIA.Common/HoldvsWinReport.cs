// HoldvsWinReport: the HTML body of the hold versus win mail (MailingInstance TITOHoldvsWin), built
// like the other mail reports (an Email: its placeholders filled through the voucher's Add* calls)
// from one TYPE_MAILING_HOLDVSWIN: the reception visits (when reception is enabled), the cashier
// totals, the machines' cash flow and their coin in / won / hold.
using System;
using System.Text;

namespace WELVOLIA.Common
{
  /// <summary>
  /// The report is an Email whose VoucherHTML template is built here with @-prefixed placeholders
  /// and then filled.
  /// </summary>
  public class HoldvsWinReport : Email
  {
    /// <summary>
    /// The template is built and assigned to VoucherHTML first, and the Add calls then fill its
    /// placeholders by name. Every placeholder written in the template has a matching Add call
    /// below under the same condition.
    /// </summary>
    public HoldvsWinReport(TYPE_MAILING_HOLDVSWIN HoldvsWinData)
    {
      StringBuilder _html;
      Int32 _level;

      _html = new StringBuilder();
      _html.AppendLine("<html><body>");
      _html.AppendLine("<h3>@SITE_NAME</h3>");
      _html.AppendLine("<p>@DATE_FROM - @DATE_TO</p>");

      // The reception table and its fills further down are both guarded by Enabled, so no
      // placeholder is left unfilled and no fill targets a missing placeholder.
      if (HoldvsWinData.reception_data.Enabled)
      {
        _html.AppendLine("<table>");
        Row(_html, "Visits", "@RECEPTION_VISITS");
        if (HoldvsWinData.reception_data.VisitsLevel != null)
        {
          // There is one row per entry of VisitsLevel. The label counts from 0 and the placeholder
          // uses two digits, so level 3 gives "Visits level 3" with @RECEPTION_VISITS_LEVEL_03.
          // The fill loop builds the same names.
          for (_level = 0; _level < HoldvsWinData.reception_data.VisitsLevel.Length; _level++)
          {
            Row(_html, "Visits level " + _level.ToString(), "@RECEPTION_VISITS_LEVEL_" + _level.ToString("00"));
          }
        }
        Row(_html, "Visits male", "@RECEPTION_VISITS_MALE");
        Row(_html, "Visits female", "@RECEPTION_VISITS_FEMALE");
        Row(_html, "Visits anonymous", "@RECEPTION_VISITS_ANONYMOUS");
        _html.AppendLine("</table>");
      }

      _html.AppendLine("<table>");
      Row(_html, "Cashier bill in", "@CASHIER_BILL_IN");
      Row(_html, "Cashier tickets created", "@CASHIER_TICKETS_CREATED");
      Row(_html, "Cashier cash promotions", "@CASHIER_CASH_PROMOS");
      Row(_html, "Cashier tickets paid", "@CASHIER_TICKETS_PAID");
      Row(_html, "Cashier handpays paid", "@CASHIER_HANDPAYS_PAID");
      Row(_html, "Cashier daily netwin", "@CASHIER_DAILY_NETWIN");
      Row(_html, "Cashier netwin %", "@CASHIER_NETWIN_PERCENT");
      _html.AppendLine("</table>");

      _html.AppendLine("<table>");
      Row(_html, "Machines total in", "@EGM_CASH_TOTAL_IN");
      Row(_html, "Machines total out", "@EGM_CASH_TOTAL_OUT");
      Row(_html, "Machines netwin", "@EGM_CASH_NETWIN");
      Row(_html, "Machines netwin %", "@EGM_CASH_NETWIN_PERCENT");
      Row(_html, "Machines bill in", "@EGM_CASH_BILL_IN");
      Row(_html, "Machines redeemable ticket in", "@EGM_CASH_TICKET_IN_REDIMIBLE");
      Row(_html, "Machines redeemable ticket out", "@EGM_CASH_TICKET_OUT_REDIMIBLE");
      Row(_html, "Machines redeemable netwin", "@EGM_CASH_NETWIN_REDIMIBLE");
      Row(_html, "Machines redeemable netwin %", "@EGM_CASH_NETWIN_REDIMIBLE_PERCENT");
      Row(_html, "Machines jackpots", "@EGM_CASH_JACKPOTS");
      Row(_html, "Machines handpays", "@EGM_CASH_HANDPAYS");
      _html.AppendLine("</table>");

      _html.AppendLine("<table>");
      Row(_html, "Coin in", "@EGM_TOTAL_COIN_IN");
      Row(_html, "Total won", "@EGM_TOTAL_TOTAL_WON");
      Row(_html, "Hold", "@EGM_TOTAL_HOLD");
      Row(_html, "Hold %", "@EGM_TOTAL_HOLD_PERCENT");
      _html.AppendLine("</table>");
      _html.AppendLine("</body></html>");

      // The template must be in VoucherHTML before any Add call, since the calls fill placeholders
      // in this HTML.
      VoucherHTML = _html.ToString();

      AddString("SITE_NAME", HoldvsWinData.site_name);
      // The "g" format prints the short date and short time of the current culture.
      AddString("DATE_FROM", HoldvsWinData.date_from.ToString("g"));
      AddString("DATE_TO", HoldvsWinData.date_to.ToString("g"));

      if (HoldvsWinData.reception_data.Enabled)
      {
        if (HoldvsWinData.reception_data.VisitsLevel != null)
        {
          for (_level = 0; _level < HoldvsWinData.reception_data.VisitsLevel.Length; _level++)
          {
            AddInteger("RECEPTION_VISITS_LEVEL_" + _level.ToString("00"), HoldvsWinData.reception_data.VisitsLevel[_level]);
          }
        }
        AddInteger("RECEPTION_VISITS_MALE", HoldvsWinData.reception_data.VisitsMale);
        AddInteger("RECEPTION_VISITS_FEMALE", HoldvsWinData.reception_data.VisitsFemale);
        AddInteger("RECEPTION_VISITS_ANONYMOUS", HoldvsWinData.reception_data.VisitsAnonymous);
        // RECEPTION_VISITS is the start of the level, male, female and anonymous placeholders, so
        // it is filled after all of them. Filled first, it would break "@RECEPTION_VISITS_MALE"
        // and the others.
        AddInteger("RECEPTION_VISITS", HoldvsWinData.reception_data.Visits);
      }

      AddCurrency("CASHIER_BILL_IN", HoldvsWinData.cashier_data.cashier_bill_in);
      AddCurrency("CASHIER_TICKETS_CREATED", HoldvsWinData.cashier_data.cashier_tickets_created);
      AddCurrency("CASHIER_CASH_PROMOS", HoldvsWinData.cashier_data.cashier_cash_promos);
      AddCurrency("CASHIER_TICKETS_PAID", HoldvsWinData.cashier_data.cashier_tickets_paid);
      AddCurrency("CASHIER_HANDPAYS_PAID", HoldvsWinData.cashier_data.cashier_handpays_paid);
      AddCurrency("CASHIER_DAILY_NETWIN", HoldvsWinData.cashier_data.cashier_daily_netwin);
      // A null percent text is filled with an empty string, so the placeholder is still replaced.
      AddString("CASHIER_NETWIN_PERCENT", HoldvsWinData.cashier_data.cashier_netwin_percent ?? String.Empty);

      AddCurrency("EGM_CASH_TOTAL_IN", HoldvsWinData.egm_cash_total_in);
      AddCurrency("EGM_CASH_TOTAL_OUT", HoldvsWinData.egm_cash_total_out);
      // A placeholder that begins another is filled after the longer one.
      AddString("EGM_CASH_NETWIN_REDIMIBLE_PERCENT", HoldvsWinData.egm_cash_netwin_redimible_percent ?? String.Empty);
      AddCurrency("EGM_CASH_NETWIN_REDIMIBLE", HoldvsWinData.egm_cash_netwin_redimible);
      AddString("EGM_CASH_NETWIN_PERCENT", HoldvsWinData.egm_cash_netwin_percent ?? String.Empty);
      // EGM_CASH_NETWIN is the start of EGM_CASH_NETWIN_PERCENT, EGM_CASH_NETWIN_REDIMIBLE and
      // EGM_CASH_NETWIN_REDIMIBLE_PERCENT, which are all filled above it. The order among those
      // three follows the same rule.
      AddCurrency("EGM_CASH_NETWIN", HoldvsWinData.egm_cash_netwin);
      AddCurrency("EGM_CASH_BILL_IN", HoldvsWinData.egm_cash_bill_in);
      AddCurrency("EGM_CASH_TICKET_IN_REDIMIBLE", HoldvsWinData.egm_cash_ticket_in_redimible);
      AddCurrency("EGM_CASH_TICKET_OUT_REDIMIBLE", HoldvsWinData.egm_cash_ticket_out_redimible);
      AddCurrency("EGM_CASH_JACKPOTS", HoldvsWinData.egm_cash_jackpots);
      AddCurrency("EGM_CASH_HANDPAYS", HoldvsWinData.egm_cash_handpays);

      AddCurrency("EGM_TOTAL_COIN_IN", HoldvsWinData.egm_total_coin_in);
      AddCurrency("EGM_TOTAL_TOTAL_WON", HoldvsWinData.egm_total_total_won);
      AddString("EGM_TOTAL_HOLD_PERCENT", HoldvsWinData.egm_total_hold_percent ?? String.Empty);
      // EGM_TOTAL_HOLD is the start of EGM_TOTAL_HOLD_PERCENT, so the percent is filled on the
      // line before.
      AddCurrency("EGM_TOTAL_HOLD", HoldvsWinData.egm_total_hold);
    } // HoldvsWinReport

    // One row of a table: its label and the placeholder of its value.
    private static void Row(StringBuilder Html, String Label, String Placeholder)
    {
      // A colon is added after the label, and the value cell is right-aligned so the amounts line
      // up in each table.
      Html.AppendLine("<tr><td>" + Label + ":</td><td align=\"right\">" + Placeholder + "</td></tr>");
    } // Row
  } // HoldvsWinReport
}
