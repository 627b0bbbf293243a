/*
 * Maps an external loyalty account id to the internal account id by looking it up in
 * ELP01_TRACKDATA; returns false, with AccountIdWin left at 0, when there is no match or a
 * failure.
 */
using System;
using Bralavia.Database;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class ExternalLoyaltyProgram
  {
    /// <summary>
    /// Get the account id depending on the external loyalty program id
    /// </summary>
    public static Boolean GetIncCustomerNumberSpaceToWin(Int64 AccountIdSpace, out Int64 AccountIdWin)
    {
      AccountIdWin = 0;
      object _resultado;
      String sql = " SELECT   ET_AC_ACCOUNT_ID    " +
                   " FROM   ELP01_TRACKDATA   " +
                   " WHERE   ET_EXTERNAL_ACCOUNT_ID = @AccountIdSpace ";

      try
      {
        using (DB_TRX _db_tx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(sql))
          {
            _cmd.Parameters.Add("@AccountIdSpace", System.Data.SqlDbType.BigInt).Value = AccountIdSpace;
            _resultado = _db_tx.ExecuteScalar(_cmd);
          }
          if (_resultado != null && _resultado != DBNull.Value)
          {
            // The unboxing cast needs a bigint column; any other type throws, and the catch below
            // logs it and returns false.
            AccountIdWin = (Int64)_resultado;
            return true;
          }
        }
        // Reached when there is no row or the column is NULL.
        ELPLog.Warning("Bralavia->Space, ExternalId not found!, AccountId: " + AccountIdSpace.ToString());
        return false;
      }
      catch (Exception _ex)
      {
        ELPLog.Exception(_ex);
      }

      return false;
    }
  }
}
