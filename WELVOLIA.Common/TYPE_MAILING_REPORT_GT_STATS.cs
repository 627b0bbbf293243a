/*
 * Gaming-table figures for one ISO code: chips in and out, total drop and game profit.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_MAILING_REPORT_GT_STATS
  {
    public String      iso_code;
    public Currency    input_chips;
    public Currency    output_chips;
    public Currency    total_drop;
    public Currency    game_profit;
  }
}
