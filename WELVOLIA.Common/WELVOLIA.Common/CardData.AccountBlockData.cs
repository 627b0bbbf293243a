// CardData (block data and non-redeemable parts of an account): read from ACCOUNTS and
// ACCOUNT_PROMOTIONS for the duplicate checks and the manual promotions' rules.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.Promotions;

namespace WELVOLIA.Common
{
  public partial class CardData
  {
    /// <summary>
    /// AC_BLOCKED and AC_BLOCK_REASON of the account; the reason is null when the column is.
    /// </summary>
    public static Boolean DB_GetAccountBlockData(Int64 AccountId, out Boolean Blocked, out AccountBlockReason? BlockReason, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Outputs are reset first, so every false return (no row or an exception) leaves Blocked
      // false and BlockReason null.
      Blocked = false;
      BlockReason = null;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   AC_BLOCKED ");
        _sb.AppendLine("       , AC_BLOCK_REASON ");
        _sb.AppendLine("  FROM   ACCOUNTS ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No row means no account has this id, and false comes back with the reset outputs.
            if (!_reader.Read())
            {
              return false;
            }

            // A NULL AC_BLOCKED counts as not blocked.
            Blocked = !_reader.IsDBNull(0) && _reader.GetBoolean(0);
            if (!_reader.IsDBNull(1))
            {
              // The stored integer becomes the AccountBlockReason value as it is; BlockReason
              // stays null when the column is NULL.
              BlockReason = (AccountBlockReason)_reader.GetInt32(1);
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and control falls to false, so a failed read looks the same to
        // the caller as a missing account.
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetAccountBlockData

    /// <summary>
    /// The active non-redeemable balance of the account (NR1 and NR2 promotions), its part from
    /// won-lock promotions and its part from manual promotions.
    /// </summary>
    public static Boolean NotRedeemableParts(Int64 AccountId, out Decimal NotRedeemable, out Decimal WonLockNotRedeemable, out Decimal AddedNotRedeemable, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // Zeros here are what a caller gets when the read fails.
      NotRedeemable = 0;
      WonLockNotRedeemable = 0;
      AddedNotRedeemable = 0;

      try
      {
        _sb = new StringBuilder();
        // Aggregates with no GROUP BY always give one row, and ISNULL turns a sum over no matching
        // promotions into 0. An account with no active NR1/NR2 promotions, or an unknown id,
        // therefore gets 0, 0, 0 and true.
        _sb.AppendLine("SELECT   ISNULL(SUM(ACP_BALANCE), 0) ");
        // The won-lock and manual columns are filtered on their own, so a manual promotion with
        // ACP_WONLOCK set counts in both. The two parts can overlap and need not add up to the
        // total.
        _sb.AppendLine("       , ISNULL(SUM(CASE WHEN ACP_WONLOCK IS NOT NULL THEN ACP_BALANCE ELSE 0 END), 0) ");
        _sb.AppendLine("       , ISNULL(SUM(CASE WHEN ACP_PROMO_TYPE = @pTypeManual THEN ACP_BALANCE ELSE 0 END), 0) ");
        _sb.AppendLine("  FROM   ACCOUNT_PROMOTIONS ");
        _sb.AppendLine(" WHERE   ACP_ACCOUNT_ID  = @pAccountId ");
        _sb.AppendLine("   AND   ACP_STATUS      = @pStatusActive ");
        _sb.AppendLine("   AND   ACP_CREDIT_TYPE IN (@pNR1, @pNR2) ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pTypeManual", SqlDbType.Int).Value = PROMOTION_TYPE.MANUAL;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _cmd.Parameters.Add("@pNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            NotRedeemable = _reader.GetDecimal(0);
            WonLockNotRedeemable = _reader.GetDecimal(1);
            AddedNotRedeemable = _reader.GetDecimal(2);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // NotRedeemableParts
  } // CardData
}
