// Cashier, part: the sales limits of a cashier session (its cash-in limit and its MB limit, the SESS_CS_LIMIT_SALE and
// SESS_MB_LIMIT_SALE of the session reports), copied from its user's at opening, what it has sold and what is left.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// The columns of one limit: the user's (GUI_USERS), the session's copy and what the session sold (CASHIER_SESSIONS).
    /// </summary>
    private static void GetSalesLimitColumns(SalesLimitType Type, Boolean IsMobileBank, out String UserLimitColumn, out String LimitColumn, out String SoldColumn)
    {
      // Chips_Sale_Total is the MB limit (as the session opening logs it); Cash_IN the cash-in one; TOTAL and SessionRemaining the session's own kind
      if (Type == SalesLimitType.Chips_Sale_Total || (IsMobileBank && Type != SalesLimitType.Cash_IN))
      {
        UserLimitColumn = "GU_MB_LIMIT_SALE";
        LimitColumn = "CS_MB_LIMIT_SALE";
        SoldColumn = "CS_MB_TOTAL_SOLD";
      }
      else
      {
        UserLimitColumn = "GU_LIMIT_SALE";
        LimitColumn = "CS_LIMIT_SALE";
        SoldColumn = "CS_TOTAL_SOLD";
      }
    } // GetSalesLimitColumns

    /// <summary>
    /// The user's sales limit of this type (0 when it has none) and what is left of it after the sales of the user's
    /// open sessions, in IsoCode (exchanged from the national currency) unless InNationalCurrency.
    /// </summary>
    public static Boolean SalesLimitEfective(Int32 UserId, SalesLimitType Type, String IsoCode, out Currency SalesLimit, out Currency SalesLimitRemaining, Boolean InNationalCurrency)
    {
      String _user_limit_column;
      String _limit_column;
      String _sold_column;
      StringBuilder _sb;
      String _national_iso_code;

      SalesLimit = 0;
      SalesLimitRemaining = 0;

      GetSalesLimitColumns(Type, false, out _user_limit_column, out _limit_column, out _sold_column);

      // NOLOCK: at the session opening the caller's transaction holds the new session's row, on which this read in a
      // transaction of its own would wait
      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   ISNULL(" + _user_limit_column + ", 0)                            ");
      _sb.AppendLine("        , ISNULL((SELECT   SUM(" + _sold_column + ")                          ");
      _sb.AppendLine("                    FROM   CASHIER_SESSIONS WITH (NOLOCK)                    ");
      _sb.AppendLine("                   WHERE   CS_USER_ID = GU_USER_ID                           ");
      _sb.AppendLine("                     AND   CS_STATUS  = @pStatusOpen), 0)                     ");
      _sb.AppendLine("   FROM   GUI_USERS                                                           ");
      _sb.AppendLine("  WHERE   GU_USER_ID = @pUserId                                               ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
            _cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                Log.Error(String.Format("SalesLimitEfective: user {0} not found.", UserId));

                return false;
              }
              SalesLimit = _reader.GetDecimal(0);
              SalesLimitRemaining = SalesLimit - _reader.GetDecimal(1);
            }
          }

          _national_iso_code = CurrencyExchange.GetNationalCurrency();
          if (!InNationalCurrency && !String.IsNullOrEmpty(IsoCode) && IsoCode != _national_iso_code)
          {
            SalesLimit = WELVOLIA.CommonA.CurrencyExchange.GetExchange(SalesLimit, _national_iso_code, IsoCode, _db_trx.SqlTransaction);
            SalesLimitRemaining = WELVOLIA.CommonA.CurrencyExchange.GetExchange(SalesLimitRemaining, _national_iso_code, IsoCode, _db_trx.SqlTransaction);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SalesLimitEfective

    /// <summary>
    /// Sets the session's copy of its user's limit of this type.
    /// </summary>
    public static Boolean SetNewSalesLimit(Int32 UserId, Int64 SessionId, Currency SalesLimit, SalesLimitType Type, SqlTransaction Trx)
    {
      String _user_limit_column;
      String _limit_column;
      String _sold_column;
      StringBuilder _sb;

      GetSalesLimitColumns(Type, false, out _user_limit_column, out _limit_column, out _sold_column);

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                       ");
      _sb.AppendLine("    SET   " + _limit_column + " = @pSalesLimit   ");
      _sb.AppendLine("  WHERE   CS_SESSION_ID = @pSessionId            ");
      _sb.AppendLine("    AND   CS_USER_ID    = @pUserId               ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSalesLimit", SqlDbType.Money).Value = (Decimal)SalesLimit;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SetNewSalesLimit

    /// <summary>
    /// Adds Amount (negative to take it back) to what the open session has sold: of this type, or, for TOTAL, of the
    /// session's own kind (its MB limit when SessionInfo is a mobile bank's). False when the session is not open.
    /// </summary>
    public static Boolean UpdateSessionTotalSold(CashierSessionInfo SessionInfo, Int64 SessionId, Int32 UserId, SalesLimitType Type, Currency Amount, SqlTransaction Trx)
    {
      String _user_limit_column;
      String _limit_column;
      String _sold_column;
      StringBuilder _sb;

      GetSalesLimitColumns(Type, SessionInfo != null && SessionInfo.IsMobileBank, out _user_limit_column, out _limit_column, out _sold_column);

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   CASHIER_SESSIONS                                              ");
      _sb.AppendLine("    SET   " + _sold_column + " = ISNULL(" + _sold_column + ", 0) + @pAmount ");
      _sb.AppendLine("  WHERE   CS_SESSION_ID = @pSessionId                                   ");
      _sb.AppendLine("    AND   CS_USER_ID    = @pUserId                                      ");
      _sb.AppendLine("    AND   CS_STATUS     = @pStatusOpen                                  ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = (Decimal)Amount;
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateSessionTotalSold

    /// <summary>
    /// What is left of the session's limit of this type: the limit it copied at opening (or, with UserLimit, its
    /// user's current one) less what it has sold.
    /// </summary>
    public static Boolean GetRemainingSalesLimit(Int32 UserId, Int64 SessionId, SalesLimitType Type, out Currency RemainingSalesLimit, Boolean UserLimit)
    {
      RemainingSalesLimit = 0;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return ReadRemainingSalesLimit(UserId, SessionId, Type, UserLimit, out RemainingSalesLimit, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetRemainingSalesLimit

    // The same, in the caller's transaction.
    private static Boolean ReadRemainingSalesLimit(Int32 UserId, Int64 SessionId, SalesLimitType Type, Boolean UserLimit, out Currency RemainingSalesLimit, SqlTransaction Trx)
    {
      String _user_limit_column;
      String _limit_column;
      String _sold_column;
      StringBuilder _sb;
      Object _obj;

      RemainingSalesLimit = 0;

      GetSalesLimitColumns(Type, false, out _user_limit_column, out _limit_column, out _sold_column);

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   ISNULL(" + (UserLimit ? _user_limit_column : _limit_column) + ", 0) - ISNULL(" + _sold_column + ", 0) ");
      _sb.AppendLine("   FROM   CASHIER_SESSIONS                                    ");
      _sb.AppendLine("  INNER   JOIN GUI_USERS ON GU_USER_ID = CS_USER_ID            ");
      _sb.AppendLine("  WHERE   CS_SESSION_ID = @pSessionId                         ");
      _sb.AppendLine("    AND   CS_USER_ID    = @pUserId                            ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == DBNull.Value)
        {
          Log.Error(String.Format("ReadRemainingSalesLimit: session {0} of user {1} not found.", SessionId, UserId));

          return false;
        }

        RemainingSalesLimit = (Decimal)_obj;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReadRemainingSalesLimit
  } // Cashier
}
