/*
 * Value struct carrying one coin-in mail report. The site and gaming day are strings, and the date
 * range is a pair of DateTimes. Money figures use Currency, the take-out percentage is a decimal,
 * and the head counts and EGM count are integers.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_MAILING_COIN_IN_REPORT
  {
    #region "Members"

    public String              gaming_day;
    public String              site_id;
    public String              site_name;
    public DateTime            date_from;
    public DateTime            date_to;
    public Currency            coinin;
    public Currency            take_out_win;
    public Decimal             take_out_percentage;
    public Currency            take_out_win_per_unit;
    public Currency            free_play;
    public Int32               head_count_female;
    public Int32               head_count_male;
    public Int32               head_count_anonymous;
    public Int32               head_count_carded;
    public Int32               head_count_uncarded;
    /// <summary>
    /// The total is held apart from its parts, and nothing in this struct keeps it equal to their
    /// sum.
    /// </summary>
    public Int32               head_count;
    public Int32               egms;
    public DateTime            last_reported_date;

    #endregion
  }
}
