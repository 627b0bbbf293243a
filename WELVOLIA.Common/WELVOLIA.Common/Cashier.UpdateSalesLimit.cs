// Cashier (part): UpdateSalesLimit, the check of the cashier session's cash-in sales limit that the recharge
// (Accounts.DB_Recharge) makes, in its own transaction, before it adds the sale to what the session sold.
using System;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// With the cashier sales limit on (general param Cashier / SalesLimit.Enabled), what is left of the session's
    /// cash-in limit (its copy less what it sold) and whether Amount goes past it; false when the session can't be read.
    /// </summary>
    public static Boolean UpdateSalesLimit(Int32 UserId, Int64 SessionId, Currency Amount, SqlTransaction SqlTrx,
                                           out Boolean SalesLimitReached, out Currency RemainingSalesLimit)
    {
      SalesLimitReached = false;
      RemainingSalesLimit = 0;

      if (GeneralParam.GetInt32("Cashier", "SalesLimit.Enabled", 0) != 1)
      {
        return true;
      }

      if (!ReadRemainingSalesLimit(UserId, SessionId, SalesLimitType.Cash_IN, false, out RemainingSalesLimit, SqlTrx))
      {
        return false;
      }

      SalesLimitReached = Amount > RemainingSalesLimit;

      return true;
    } // UpdateSalesLimit
  } // Cashier
}
