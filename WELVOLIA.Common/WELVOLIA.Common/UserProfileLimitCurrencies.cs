// UserProfileLimitCurrencies: the payment limits of a user's profile, by currency (handpay payout limit).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public static class UserProfileLimitCurrencies
  {
    /// <summary>
    /// Reads the handpay payment limit of the user's profile for the currency: the newest AUTHORIZATION_LIMITS
    /// row of the profile, AL_LIMIT for the national currency, AL_LIMIT2 for any other. Without such a row (or with
    /// a NULL limit) the limit is DefaultLimit. False when the user does not exist.
    /// </summary>
    public static Boolean GetHandPaysLimitPaymentByUserId(Int32 UserId, Decimal DefaultLimit, String IsoCode, out Decimal Limit, SqlTransaction Trx)
    {
      StringBuilder _sb;
      String _limit_column;
      Object _obj;

      Limit = DefaultLimit;

      _limit_column = "AL_LIMIT";
      if (!String.IsNullOrEmpty(IsoCode) && IsoCode != CurrencyExchange.GetNationalCurrency())
      {
        _limit_column = "AL_LIMIT2";
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   GU_PROFILE_ID                                          ");
      _sb.AppendLine("   FROM   GUI_USERS                                              ");
      _sb.AppendLine("  WHERE   GU_USER_ID = @pUserId                                  ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
        _obj = _sql_cmd.ExecuteScalar();
      }

      if (_obj == null || _obj == DBNull.Value)
      {
        return false;
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   TOP (1) " + _limit_column + "                          ");
      _sb.AppendLine("   FROM   AUTHORIZATION_LIMITS                                   ");
      _sb.AppendLine("  WHERE   AL_PROFILE_ID = @pProfileId                            ");
      _sb.AppendLine("  ORDER BY AL_ID DESC                                            ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _sql_cmd.Parameters.Add("@pProfileId", SqlDbType.BigInt).Value = Convert.ToInt64(_obj);
        _obj = _sql_cmd.ExecuteScalar();
      }

      if (_obj != null && _obj != DBNull.Value)
      {
        Limit = Convert.ToDecimal(_obj);
      }

      return true;
    } // GetHandPaysLimitPaymentByUserId
  } // UserProfileLimitCurrencies
}
