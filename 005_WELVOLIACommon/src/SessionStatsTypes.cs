/*
 * Plain structs of account, capacity and occupation counts for a session. In the occupation
 * struct, each is_set_ Boolean is named after one value field (num_opened_sessions, now,
 * last_hour, till_now), and all of them start false in a default instance.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_ACCOUNTS_SESSION_STATS
  {
    public Int32 accounts_created;
    public Int32 accounts_active30;
    public Int32 accounts_active90;
    public Int32 accounts_active180;
    public Int32 accounts_inactive;
    public Int32 accounts_total;
  }

  public struct TYPE_CAPACITY_SESSION_STATS
  {
    public Int32 male_capacity;
    public Int32 female_capacity;
    public Int32 anonymous_capacity;
  }

  public struct TYPE_OCCUPATION_SESSION_STATS
  {
    public Boolean is_set_num_opened_sessions;
    public Boolean is_set_now;
    public Boolean is_set_last_hour;
    public Boolean is_set_till_now;
    public Int32 total_terminals;
    public Int32 num_opened_sessions;
    public Percentage now;
    public Percentage last_hour;
    public Percentage till_now;
  }
}
