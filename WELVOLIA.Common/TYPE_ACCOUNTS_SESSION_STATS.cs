/*
 * Account counters: created, three activity windows named 30, 90 and 180, inactive, and total.
 * Each starts at zero in a default struct.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_ACCOUNTS_SESSION_STATS
  {
    #region "Members"

    public Int32 accounts_created;
    public Int32 accounts_active30;
    public Int32 accounts_active90;
    public Int32 accounts_active180;
    public Int32 accounts_inactive;
    public Int32 accounts_total;

    #endregion
  }
}
