using System;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    // Gaming table totals of one currency: chips in and out, win and drop.
    public struct TYPE_CASHIER_SESSION_GT_STATS
    {
      public String iso_code;
      public Currency input_chips;
      public Currency output_chips;
      public Currency game_profit;
      public Currency total_drop;
    } // TYPE_CASHIER_SESSION_GT_STATS
  } // Cashier
}
