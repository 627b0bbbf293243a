/*
 * Plain value structs carrying the figures of a hold-versus-win mail report. The outer struct
 * holds the site, the date range and the EGM cash and totals figures, and nests one reception
 * struct and one cashier struct. Percentages are kept as preformatted strings, while money amounts
 * use Currency.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_MAILING_HOLDVSWIN_CASHIER
  {
    public Currency cashier_bill_in;
    public Currency cashier_tickets_created;
    public Currency cashier_cash_promos;
    public Currency cashier_tickets_paid;
    public Currency cashier_daily_netwin;
    public Currency cashier_handpays_paid;
    public String   cashier_netwin_percent;
  }

  public struct TYPE_MAILING_HOLDVSWIN_RECEPTION
  {
    public Boolean Enabled;
    public Int32 Visits;
    public Int32 VisitsMale;
    public Int32 VisitsFemale;
    public Int32 VisitsAnonymous;
    /// <summary>
    /// Visit counts per level; as a struct field it stays null until an array is assigned.
    /// </summary>
    public Int32[] VisitsLevel;
  }

  public struct TYPE_MAILING_HOLDVSWIN
  {
    public String                         site_name;
    public DateTime                       date_from;
    public DateTime                       date_to;

    /// <summary>
    /// Because this is a struct, reading it into a local makes a copy; edits must go through the
    /// field path to reach the outer value.
    /// </summary>
    public TYPE_MAILING_HOLDVSWIN_RECEPTION reception_data;
    public TYPE_MAILING_HOLDVSWIN_CASHIER cashier_data;

    public Currency egm_cash_total_in;
    public Currency egm_cash_total_out;
    public Currency egm_cash_netwin;
    public String egm_cash_netwin_percent;
    public Currency egm_cash_bill_in;
    public Currency egm_cash_ticket_in_redimible;
    public Currency egm_cash_ticket_out_redimible;
    public Currency egm_cash_netwin_redimible;
    public String egm_cash_netwin_redimible_percent;
    public Currency egm_cash_jackpots;
    public Currency egm_cash_handpays;

    public Currency egm_total_coin_in;
    public Currency egm_total_total_won;
    public Currency egm_total_hold;
    public String egm_total_hold_percent;
  }
}
