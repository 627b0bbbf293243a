// Cashier (part): UpdateSalesLimit, the check of the cashier session's cash-in sales limit that the recharge
// (Accounts.DB_Recharge) makes, in its own transaction, before it adds the sale to what the session sold.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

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
      String _user_limit_column;
      String _limit_column;
      String _sold_column;
      Object _obj;

      SalesLimitReached = false;
      RemainingSalesLimit = 0;

      if (GeneralParam.GetInt32("Cashier", "SalesLimit.Enabled", 0) != 1)
      {
        return true;
      }

      GetSalesLimitColumns(SalesLimitType.Cash_IN, false, out _user_limit_column, out _limit_column, out _sold_column);

      try
      {
        using (SqlCommand _cmd = new SqlCommand(" SELECT   ISNULL(" + _limit_column + ", 0) - ISNULL(" + _sold_column + ", 0) "
                                              + "   FROM   CASHIER_SESSIONS "
                                              + "  WHERE   CS_SESSION_ID = @pSessionId "
                                              + "    AND   CS_USER_ID    = @pUserId ", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == DBNull.Value)
        {
          Log.Error(String.Format("UpdateSalesLimit: session {0} of user {1} not found.", SessionId, UserId));

          return false;
        }

        RemainingSalesLimit = (Decimal)_obj;
        SalesLimitReached = Amount > RemainingSalesLimit;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateSalesLimit
  } // Cashier
}
