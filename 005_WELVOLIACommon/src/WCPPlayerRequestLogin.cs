/*
 * Authenticates a player from card track data and a PIN. The external track data is converted to
 * the internal form, the account id for that track data is read from ACCOUNTS, and the PIN check
 * result is mapped to a response code. The method returns true only when the PIN check reports OK.
 * Every other path, including any exception, returns false with ErrorCode saying why.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public class WCPPlayerRequestLogin
  {
    public WCPPlayerRequestLogin()
    {
    }

    public Boolean WKT_PlayerLogin(String ExternalTrackData, String PIN, out Int64 AccountId, out WCPPlayerRequestResponseCodes ErrorCode)
    {
      // ErrorCode and AccountId are preset so that an early return or an exception still leaves
      // defined outputs. After a failed PIN check, AccountId keeps the id that was found.
      ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;
      AccountId = 0;

      try
      {
        String _internal_track_data;
        Int32 _dummy;

        if (!CardNumber.TrackDataToInternal(ExternalTrackData, out _internal_track_data, out _dummy))
        {
          ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_CARD_NOT_VALID;

          return false;
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand("" +
                  "SELECT   AC_ACCOUNT_ID       " +
                  "  FROM   ACCOUNTS            " +
                  " WHERE   AC_TRACK_DATA = @pIntTrackData"))
          {
            _sql_cmd.Parameters.Add("@pIntTrackData", System.Data.SqlDbType.NVarChar, 50).Value = _internal_track_data;

            Object _obj;

            _obj = _db_trx.ExecuteScalar(_sql_cmd);

            // No ACCOUNTS row for the track data gives the same code as track data that could not
            // be converted.
            if (_obj == null)
            {
              ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_CARD_NOT_VALID;
              return false;
            }

            AccountId = (Int64)_obj;
          }
        }
        switch (Accounts.DB_CheckAccountPIN(AccountId, PIN))
        {
          case PinCheckStatus.OK:
            ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_OK;
            return true;

          // Wrong PIN, no PIN and unknown statuses break out to the final return false, each with
          // its own code.
          case PinCheckStatus.WRONG_PIN:
            ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_WRONG_PIN;
            break;

          case PinCheckStatus.ACCOUNT_BLOCKED:
            ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ACCOUNT_BLOCKED;
            return false;

          case PinCheckStatus.ACCOUNT_NO_PIN:
            ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ACCOUNT_NO_PIN;
            break;

          default:
            ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;
            break;
        }
      }
      catch
      {
        ErrorCode = WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;
      }

      return false;
    }
  }
}
