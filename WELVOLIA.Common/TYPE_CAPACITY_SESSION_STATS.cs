/*
 * Capacity counts split into male, female and anonymous, each defaulting to zero.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_CAPACITY_SESSION_STATS
  {
    #region "Members"

    public Int32 male_capacity;
    public Int32 female_capacity;
    public Int32 anonymous_capacity;

    #endregion
  }
}
