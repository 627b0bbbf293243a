/*
 * Occupation figures in which an is_set flag sits beside each optional value, so a zero can be
 * told apart from a value that was never filled in. Only total_terminals has no flag.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_OCCUPATION_SESSION_STATS
  {
    #region "Members"

    public bool is_set_num_opened_sessions;
    public bool is_set_now;
    public bool is_set_last_hour;
    public bool is_set_till_now;

    public Int32 total_terminals;
    public Int32 num_opened_sessions;

    public Percentage now;
    public Percentage last_hour;
    public Percentage till_now;

    #endregion
  }
}
