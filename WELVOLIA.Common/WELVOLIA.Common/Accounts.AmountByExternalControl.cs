// Accounts.AmountByExternalControl: the amount of a redeem that the anti money laundering limits check
// (AccountsRedeem passes it to CheckAntiMoneyLaunderingFilters).
using System;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// The amount of a redeem that the anti money laundering limits check: the prize, which an external
    /// control reports, when general param AntiMoneyLaundering / ExternalControl.Enabled is set; else
    /// all the money paid.
    /// </summary>
    public static Currency AmountByExternalControl(TYPE_CASH_REDEEM CashRedeem)
    {
      if (GeneralParam.GetBoolean("AntiMoneyLaundering", "ExternalControl.Enabled", false))
      {
        return CashRedeem.prize;
      }

      return CashRedeem.TotalPaid;
    } // AmountByExternalControl
  } // Accounts
}
