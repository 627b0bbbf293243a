/*
 * Reads an account's fun-play balances through the stored procedure SP_FunPlaysPerAccount.
 * GetTotalFunCreditsByAccount returns them as one decimal total, and GetFunPlaysInfo returns them
 * as four cent amounts. GetTotalFunCreditsByAccount checks the fun-plays feature first and opens
 * its own DB_TRX. The GetFunPlaysInfo overloads run inside a transaction the caller supplies and
 * never commit or roll it back. In every method, exceptions are logged and swallowed, so callers
 * see 0 or false instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class AccountPromotionFunCredits
  {

    public static Decimal GetTotalFunCreditsByAccount(Int64 AccountId)
    {
      // When the feature is off the database is not queried and the total is 0.
      if (!FeatureFunPlays.IsFeatureFunPlaysEnabled())
      {
        return 0;
      }

      String _SP = "SP_FunPlaysPerAccount";

      Decimal _return_value;
      _return_value = 0;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_SP, _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _cmd.CommandType = System.Data.CommandType.StoredProcedure;
            _cmd.Parameters.AddRange(new SqlParameter[]{
                new SqlParameter("@pAccountId", SqlDbType.BigInt) { Value = AccountId }});

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              // Each row overwrites the previous value, so the last row's TotalBalance wins, and
              // with no rows the result stays 0. A DBNull TotalBalance fails the cast, and the
              // method then returns whatever was read before it.
              while (_reader.Read())
              {
                _return_value = (Decimal)_reader["TotalBalance"];
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _return_value;
    }

    public static Boolean GetFunPlaysInfo(Int64 AccountId, out Int64 TotalBalanceCents, out Int64 OnEgmBalanceCents, out Int64 LimitCents, out Int64 TransferredCents, SqlTransaction SqlTrx)
    {
      // Passing -1 as the play session means any session, because the match check below accepts -1
      // in place of a real session id.
      return GetFunPlaysInfo(-1, AccountId, out TotalBalanceCents, out OnEgmBalanceCents, out LimitCents, out TransferredCents, SqlTrx);
    }
    public static Boolean GetFunPlaysInfo(Int64 PlaySessionId, Int64 AccountId, out Int64 TotalBalanceCents, out Int64 OnEgmBalanceCents, out Int64 LimitCents, out Int64 TransferredCents, SqlTransaction SqlTrx)
    {
      TotalBalanceCents = 0;
      OnEgmBalanceCents = 0;
      LimitCents = 0;
      TransferredCents = 0;

      Int64 _to_account_id;
      Int64 _from_playsession_id;
      _to_account_id = 0;
      _from_playsession_id = 0;

      String _SP = "SP_FunPlaysPerAccount";

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_SP, SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = System.Data.CommandType.StoredProcedure;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              if (_reader["AccountId"] != DBNull.Value)
              {
                _to_account_id = (Int64)_reader["AccountId"];
              }

              if (_reader["PlaySessionId"] != DBNull.Value)
              {
                _from_playsession_id = (Int64)_reader["PlaySessionId"];
              }

              // The outputs are filled only when the row is for this account and, unless -1 was
              // passed, for this play session. Otherwise they stay 0, but the method still returns
              // true because a row was read.
              if (_to_account_id == AccountId)
              {
                if (_from_playsession_id == PlaySessionId || PlaySessionId == -1)
                {
                  if (_reader["TotalBalance"] != DBNull.Value)
                  {
                    // The amount is scaled to cents and the cast truncates toward zero, so 12.345
                    // becomes 1234.5 and then 1234.
                    TotalBalanceCents = (Int64)((Decimal)_reader["TotalBalance"] * 100);
                  }
                  if (_reader["OnEgmBalance"] != DBNull.Value)
                  {
                    OnEgmBalanceCents = (Int64)((Decimal)_reader["OnEgmBalance"] * 100);
                  }
                  if (_reader["TransferLimit"] != DBNull.Value)
                  {
                    LimitCents = (Int64)((Decimal)_reader["TransferLimit"] * 100);
                  }
                  if (_reader["TodayTransferred"] != DBNull.Value)
                  {
                    TransferredCents = (Int64)((Decimal)_reader["TodayTransferred"] * 100);
                  }
                }
              }
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached when no row was read or an exception was logged.
      return false;
    }
  }
}
