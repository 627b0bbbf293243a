/*
 * Maps an external loyalty account id to the internal account id through ELP01_TRACKDATA, using a
 * DB_TRX of its own instead of a caller's transaction. A non-null value sets AccountIdWin and
 * returns true. A missing row or NULL logs a warning and returns false with AccountIdWin left at
 * 0, and exceptions are logged and also give false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public class ExternalLoyaltyProgram
  {
    // PURPOSE: Get Account Idwin and Space Trackdata has some relation
    //
    //  PARAMS:
    //      - INPUT:
    //          - AccountId Space
    //      - OUTPUT:
    //          - AccountId Idwin
    //
    // RETURNS:
    //      - True or False.
    //
    #region Public Methods
    public static Boolean GetIncCustomerNumberSpaceToWin(Int64 AccountIdSpace, out Int64 AccountIdWin)
    {
      object _obj;
      String _sql_query;

      AccountIdWin = 0;
      _sql_query = " SELECT   ET_AC_ACCOUNT_ID " +
                    "  FROM   ELP01_TRACKDATA  " +
                    " WHERE   ET_EXTERNAL_ACCOUNT_ID = @AccountIdSpace ";
      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_query))
          {
            _sql_cmd.Parameters.Add("@AccountIdSpace", SqlDbType.BigInt).Value = AccountIdSpace;

            _obj = _sql_trx.ExecuteScalar(_sql_cmd);

            // The cast needs the column to arrive as bigint; any other type throws
            // InvalidCastException, which the catch logs.
            if (_obj != null && _obj != DBNull.Value)
            {
              AccountIdWin = (Int64)_obj;

              return true;
            }
          }
        }

        ELPLog.Warning("Bralavia->Space, ExternalId not found!, AccountId: " + AccountIdSpace);

        return false;
      }
      catch (Exception _ex)
      {
        ELPLog.Exception(_ex);
      }

      return false;
    }// GetIncCustomerNumberSpaceToWin

    #endregion // Public Methods
  }
}
