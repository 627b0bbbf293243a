/*
 * Records one site jackpot award: when, which jackpot, on which terminal, to which account, how
 * much and whether it was paid. It can also copy itself.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public struct TYPE_SITE_JACKPOT_WINNER : ICloneable
  {
    public DateTime awarded_date;

    // Awarded
    public int jackpot_index;
    public String jackpot_name;

    public String awarded_on_provider_name;
    public Int32 awarded_on_terminal_id;
    public String awarded_on_terminal_name;

    public Int64 awarded_to_account_id;
    public String awarded_to_account_name;

    public Currency amount;
    public Boolean paid;

    #region ICloneable Members
    public object Clone()
    {
      // Copies every field. amount goes through Currency.Clone so the copy gets its own Currency
      // object, while the strings are shared references to immutable values.
      return new TYPE_SITE_JACKPOT_WINNER
      {
        awarded_date = this.awarded_date,
        jackpot_index = this.jackpot_index,
        jackpot_name = this.jackpot_name,
        awarded_on_provider_name = this.awarded_on_provider_name,
        awarded_on_terminal_id = this.awarded_on_terminal_id,
        awarded_on_terminal_name = this.awarded_on_terminal_name,
        awarded_to_account_id = this.awarded_to_account_id,
        awarded_to_account_name = this.awarded_to_account_name,
        amount = (Currency)this.amount.Clone(),
        paid = this.paid
      };
    }
    #endregion
  }
}
