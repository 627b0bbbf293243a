/*
 * Plain data structs that carry figures for report mails and the SMTP settings used to send them.
 * They hold no logic. Being structs, they copy by value, and a default instance has null strings,
 * zero numbers, false flags and DateTime.MinValue dates. The hold-versus-win report holds the
 * reception and cashier structs as fields, so those travel inside it.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_MAILING_COIN_IN_REPORT
  {
    public String site_name;
    public DateTime date_from;
    public DateTime date_to;
    /// <summary>
    /// Money figures use the Currency type, while take_out_percentage is a plain Decimal.
    /// </summary>
    public Currency coinin;
    public Currency take_out_win;
    public Decimal take_out_percentage;
    public Currency take_out_win_per_unit;
    public Currency free_play;
    public Int32 head_count;
    public Int32 egms;
  }

  /// <summary>
  /// Assigning or passing this struct copies every field, including the embedded reception_data and
  /// cashier_data structs, so changing a nested field on a copy leaves the original unchanged.
  /// </summary>
  public struct TYPE_MAILING_HOLDVSWIN
  {
    public String site_name;
    public DateTime date_from;
    public DateTime date_to;
    public TYPE_MAILING_HOLDVSWIN_RECEPTION reception_data;
    public TYPE_MAILING_HOLDVSWIN_CASHIER cashier_data;
    public Currency egm_cash_total_in;
    public Currency egm_cash_total_out;
    public Currency egm_cash_netwin;
    /// <summary>
    /// Percent figures in this struct and the cashier struct are String, unlike the Decimal
    /// percentage in the coin-in report, so callers cannot do arithmetic on them without parsing.
    /// </summary>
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

  public struct TYPE_MAILING_HOLDVSWIN_CASHIER
  {
    public Currency cashier_bill_in;
    public Currency cashier_tickets_created;
    public Currency cashier_cash_promos;
    public Currency cashier_tickets_paid;
    public Currency cashier_daily_netwin;
    public Currency cashier_handpays_paid;
    public String cashier_netwin_percent;
  }

  public struct TYPE_MAILING_HOLDVSWIN_RECEPTION
  {
    public Boolean Enabled;
    public Int32 Visits;
    public Int32 VisitsLevel0;
    public Int32 VisitsLevel1;
    public Int32 VisitsLevel2;
    public Int32 VisitsLevel3;
    public Int32 VisitsLevel4;
    public Int32 VisitsLevel5;
    public Int32 VisitsMale;
    public Int32 VisitsFemale;
    public Int32 VisitsAnonymous;
  }

  /// <summary>
  /// In default(TYPE_MAILING_PARAMETERS) smtp_port is 0, every string is null and every flag is
  /// false, so a caller must fill these fields before use.
  /// </summary>
  public struct TYPE_MAILING_PARAMETERS
  {
    public String authorized_server_list;
    public Boolean enabled;
    public Boolean smtp_enabled;
    public String smtp_server;
    public Int32 smtp_port;
    public Boolean smtp_secured;
    public String smtp_username;
    public String smtp_password;
    public String smtp_domain;
    public String smtp_email_from;
  }

  public struct TYPE_MAILING_PROVIDER_STATS
  {
    public String name;
    public Currency played;
    public Currency won;
    public Currency netwin;
    public Int32 num_terminals;
  }
}
