// Promotion: ReadAccountDataEmailValidated and GetActiveFlags, which the other parts of Promotion and
// their callers use.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    /// <summary>
    /// Returns the account's AC_HOLDER_EMAIL_VALIDATION_STATUS, or 0 both when the account is
    /// missing and when the read throws, so callers cannot tell a real 0 status from a failure.
    /// </summary>
    public static Int32 ReadAccountDataEmailValidated(SqlTransaction SqlTrx, Int64 accountId)
    {

      try
      {
        StringBuilder _sb_account;

        _sb_account = new StringBuilder();
        _sb_account.AppendLine(" SELECT  AC_HOLDER_EMAIL_VALIDATION_STATUS " );
        _sb_account.AppendLine(" FROM  ACCOUNTS " );
        _sb_account.AppendLine(" WHERE  AC_ACCOUNT_ID = @AccountId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_account.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = accountId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
              // No row means no such account; this is logged as an error rather than an exception.
              if (!_sql_reader.Read())
              {
                  Log.Error("ReadAccountData: Account Not Found. AccountId: " + accountId);

                  return 0;
              }

              // A NULL status makes GetInt32 throw, which the catch below turns into a logged 0.
              return _sql_reader.GetInt32(0);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return 0;
    }

    /// <summary>
    /// Fills accountFlags with one row per active flag id and AF_COUNT, the number of its rows now
    /// valid; accountFlags is always a new table, even when false is returned.
    /// </summary>
    public static Boolean GetActiveFlags(Int64 accountId, SqlTransaction SqlTrx, out DataTable accountFlags)
    {
      accountFlags = new DataTable();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   AF_FLAG_ID                                        ");
        _sb.AppendLine("       , COUNT(*)  AS AF_COUNT                             ");
        _sb.AppendLine("  FROM   ACCOUNT_FLAGS                                     ");
        _sb.AppendLine(" WHERE   AF_ACCOUNT_ID = @pAccountId                       ");
        _sb.AppendLine("   AND   AF_STATUS     = @pFlagStatusActive                ");
        // A flag counts once its start has passed and while its end is unset or still ahead.
        _sb.AppendLine("   AND ( AF_VALID_FROM <= GETDATE() )                      ");
        _sb.AppendLine("   AND ( AF_VALID_TO IS NULL OR AF_VALID_TO > GETDATE() )  ");
        _sb.AppendLine(" GROUP BY AF_FLAG_ID                                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
          _cmd.Parameters.Add("@pFlagStatusActive", SqlDbType.Int).Value = ACCOUNT_FLAG_STATUS.ACTIVE;

          using (SqlDataReader reader = _cmd.ExecuteReader())
          {
            // Column order matters: CheckRequiredPromotionFlags reads AF_COUNT by position 1.
            accountFlags.Load(reader);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetActiveFlags

  } // Promotion
}
