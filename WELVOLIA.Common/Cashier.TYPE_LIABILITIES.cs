/*
 * A plain value struct with no behaviour: every field is public and starts at its default (zero,
 * false or DateTime.MinValue) until some code fills it.
 */
using System;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    // The accounts' balances (liabilities) at one moment, for the session and mailing reports.
    public struct TYPE_LIABILITIES
    {
      public DateTime datetime;
      /// <summary>
      /// A default instance leaves has_data false.
      /// </summary>
      public Boolean has_data;
      public Currency re_balance;
      public Currency promo_re_balance;
      public Currency promo_nr_balance;
      public Currency in_session_re_to_gm;
      public Currency in_session_promo_re_to_gm;
      public Currency in_session_promo_nr_to_gm;
      public Points points;
      public Int32 num_accounts;
      public Int32 num_accounts_in_session;
      public Currency re_buckets;
      public Currency nr_balance;
      public Currency nr_buckets;
      public Currency ex_points;
      public Currency tier_points;
    } // TYPE_LIABILITIES
  } // Cashier
}
