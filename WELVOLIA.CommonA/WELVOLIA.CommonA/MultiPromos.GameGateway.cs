// MultiPromos (part): the FBM reserved credit of an account (ACCOUNTS.AC_RE_RESERVED), which the end of a
// session of the FBM provider's terminal releases.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.CommonA
{
  public static partial class MultiPromos
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Whether the FBM reserved credit is on (general param FBM.Enabled = 1); out: its provider
    //          (FBM.Provider), the vendor whose terminals hold reserved credit.
    //
    public static Boolean Trx_GetFBMReservedCreditEnabled(out String ProviderId, SqlTransaction Trx)
    {
      Int32 _enabled;

      ProviderId = String.Empty;

      try
      {
        Int32.TryParse(ReadGeneralParams("FBM", "Enabled", Trx), out _enabled);
        if (_enabled != 1)
        {
          return false;
        }

        ProviderId = ReadGeneralParams("FBM", "Provider", Trx) ?? String.Empty;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GetFBMReservedCreditEnabled

    //------------------------------------------------------------------------------
    // PURPOSE: Reserves Amount of the account's redeemable credit (not above its redeemable balance) or
    //          releases it (not below zero). A request the machine did not acknowledge moves nothing and is
    //          answered ERROR. Out: the amount actually reserved or released.
    //
    public static Boolean Trx_GameGateway_Reserve_Credit(Int64 AccountId,
                                                         Decimal Amount,
                                                         REQUEST_TYPE RequestType,
                                                         Boolean IsAcknowledged,
                                                         out REQUEST_TYPE_RESPONSE Response,
                                                         out Decimal GiftRequestAmount,
                                                         SqlTransaction Trx)
    {
      StringBuilder _sb;

      Response = REQUEST_TYPE_RESPONSE.ERROR;
      GiftRequestAmount = 0;

      if (!IsAcknowledged)
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   ACCOUNTS                                                                  ");
        if (RequestType == REQUEST_TYPE.RequestReleaseCredit)
        {
          _sb.AppendLine("    SET   AC_RE_RESERVED = CASE WHEN AC_RE_RESERVED > @pAmount                      ");
          _sb.AppendLine("                                THEN AC_RE_RESERVED - @pAmount ELSE 0 END          ");
        }
        else
        {
          _sb.AppendLine("    SET   AC_RE_RESERVED = CASE WHEN AC_RE_RESERVED + @pAmount > AC_RE_BALANCE + AC_PROMO_RE_BALANCE ");
          _sb.AppendLine("                                THEN AC_RE_BALANCE + AC_PROMO_RE_BALANCE                    ");
          _sb.AppendLine("                                ELSE AC_RE_RESERVED + @pAmount END                          ");
        }
        _sb.AppendLine(" OUTPUT   ABS(INSERTED.AC_RE_RESERVED - DELETED.AC_RE_RESERVED)                      ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId                                               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = Math.Max(0, Amount);
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              Log.Error(String.Format("Trx_GameGateway_Reserve_Credit: account not found. AccountId: {0}, Request: {1}", AccountId, RequestType));

              return false;
            }

            GiftRequestAmount = _reader.GetDecimal(0);
          }
        }

        Response = REQUEST_TYPE_RESPONSE.OK;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Trx_GameGateway_Reserve_Credit
  } // MultiPromos
}
