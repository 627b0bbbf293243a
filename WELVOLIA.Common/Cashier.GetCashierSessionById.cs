// Reading a cashier session by its id (CASHIER_SESSIONS, with its user and cashier terminal).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    // False when the session does not exist or can't be read; CashierSessionInfo is then null.
    public static Boolean GetCashierSessionById(Int64 CashierSessionId, out CashierSessionInfo CashierSessionInfo, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // CashierSessionInfo is set to null before anything can fail, so a missing row or an
      // exception while querying leaves the out value null when false is returned.
      CashierSessionInfo = null;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   CS_SESSION_ID                                         ");
        _sb.AppendLine("        , CS_USER_ID                                            ");
        // ISNULL turns a name missing from either LEFT JOIN into "", so GetString(2) and
        // GetString(4) below read an empty string instead of throwing on DBNull.
        _sb.AppendLine("        , ISNULL(GU_USERNAME, '')                               ");
        _sb.AppendLine("        , CS_CASHIER_ID                                         ");
        _sb.AppendLine("        , ISNULL(CT_NAME, '')                                   ");
        _sb.AppendLine("        , CS_GAMING_DAY                                         ");
        _sb.AppendLine("        , ISNULL(CS_VENUE_ID, 0)                                ");
        _sb.AppendLine("        , CS_CURRENT_ISO_CODE                                   ");
        _sb.AppendLine("   FROM   CASHIER_SESSIONS                                      ");
        _sb.AppendLine("   LEFT   JOIN GUI_USERS         ON GU_USER_ID    = CS_USER_ID  ");
        _sb.AppendLine("   LEFT   JOIN CASHIER_TERMINALS ON CT_CASHIER_ID = CS_CASHIER_ID ");
        _sb.AppendLine("  WHERE   CS_SESSION_ID = @pSessionId                           ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No row means no session has this id; false is returned with CashierSessionInfo still
            // null.
            if (!_reader.Read())
            {
              return false;
            }

            CashierSessionInfo = new CashierSessionInfo();
            CashierSessionInfo.CashierSessionId = _reader.GetInt64(0);
            CashierSessionInfo.UserId = Convert.ToInt32(_reader[1]);
            CashierSessionInfo.UserName = _reader.GetString(2);
            // The session's own user is also recorded as the one who authorized it.
            CashierSessionInfo.AuthorizedByUserId = CashierSessionInfo.UserId;
            CashierSessionInfo.AuthorizedByUserName = CashierSessionInfo.UserName;
            CashierSessionInfo.TerminalId = Convert.ToInt32(_reader[3]);
            CashierSessionInfo.TerminalName = _reader.GetString(4);
            // A session without a gaming day gets DateTime.MinValue.
            CashierSessionInfo.GamingDay = _reader.IsDBNull(5) ? DateTime.MinValue : _reader.GetDateTime(5);
            // The query's ISNULL makes the venue 0 when the session has none, so the conversion
            // never sees DBNull.
            CashierSessionInfo.VenueId = Convert.ToInt32(_reader[6]);
            // A null currency ISO code stays null here, unlike the two names, which come back as
            // "".
            CashierSessionInfo.CurrentIsoCode = _reader.IsDBNull(7) ? null : _reader.GetString(7);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetCashierSessionById
  } // Cashier
}
