// PinPadTransactions (part): whether the selected cashier sessions had pin-pad operations, counting only the
// sessions of the given venues (a comma-separated list of venue ids), as the session report filtered by venue asks.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.PinPad
{
  public partial class PinPadTransactions
  {
    /// <summary>
    /// As the three-argument form, among the sessions of VenueIdList only; an empty list hands on to it.
    /// </summary>
    public static Boolean GetCashierSessionHasPinPadOperation(Int64 CashierSessionId, String SessionQuery, SqlTransaction Trx, String VenueIdList)
    {
      StringBuilder _sb;
      List<String> _venue_params;
      Object _ret;

      if (String.IsNullOrEmpty(VenueIdList))
      {
        return GetCashierSessionHasPinPadOperation(CashierSessionId, SessionQuery, Trx);
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   MAX(CS_HAS_PINPAD_OPERATIONS)             ");
        _sb.AppendLine("  FROM   CASHIER_SESSIONS                          ");
        if (!String.IsNullOrEmpty(SessionQuery) && CashierSessionId == 0)
        {
          _sb.AppendLine(" WHERE   CS_SESSION_ID               IN ( " + SessionQuery + ") ");
        }
        else
        {
          _sb.AppendLine(" WHERE   CS_SESSION_ID               = @pSessionId ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand())
        {
          _venue_params = new List<String>();
          foreach (String _venue in VenueIdList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
          {
            _venue_params.Add("@pVenueId" + _venue_params.Count);
            _sql_cmd.Parameters.Add(_venue_params[_venue_params.Count - 1], SqlDbType.NVarChar).Value = _venue.Trim();
          }
          _sb.AppendLine("   AND   CS_VENUE_ID                 IN ( " + (_venue_params.Count > 0 ? String.Join(", ", _venue_params) : "NULL") + ") ");

          if (CashierSessionId != 0 || String.IsNullOrEmpty(SessionQuery))
          {
            _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          }

          _sql_cmd.CommandText = _sb.ToString();
          _sql_cmd.Connection = Trx.Connection;
          _sql_cmd.Transaction = Trx;

          _ret = _sql_cmd.ExecuteScalar();
          if (_ret == null || _ret == DBNull.Value)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetCashierSessionHasPinPadOperation
  } // PinPadTransactions
}
