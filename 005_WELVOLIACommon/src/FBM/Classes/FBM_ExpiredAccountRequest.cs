/*
 * Loads the rows returned by the stored procedure SP_FS2S_ExpiredAccount and keeps them in
 * Expireds as FBM.ExpiredAccounts items. The public GetExpiredAccounts first stores the
 * establishment code and server id. It then opens a DB_TRX with no given transaction and passes it
 * to the private overload, which fills a DataTable and converts each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common.FBM.Classes
{
  public class FBM_ExpiredAccountRequest
  {
    public string FBMEstablishmentCode { get; set; }

    public Int64 FBMServerId { get; set; }

    public global::FBM.ExpiredAccounts[] Expireds { get; set; }

    public bool GetExpiredAccounts(String EstablishmentCode, Int64 ServerId)
    {
      this.FBMEstablishmentCode = EstablishmentCode;
      this.FBMServerId = ServerId;

      using (DB_TRX _db_tx = new DB_TRX(SqlTransaction: null))
      {
        return GetExpiredAccounts(_db_tx);
      }
    }

    /// <summary>
    /// Returns true once Expireds is set. Any exception is logged and gives false, and Expireds
    /// keeps its earlier value because it is assigned only after the whole conversion succeeds.
    /// </summary>
    private bool GetExpiredAccounts(DB_TRX SqlTrx)
    {
      try
      {
        using (SqlCommand _sql_command = new SqlCommand("SP_FS2S_ExpiredAccount", SqlTrx.SqlTransaction.Connection, SqlTrx.SqlTransaction))
        {
          _sql_command.CommandType = CommandType.StoredProcedure;

          using (SqlDataAdapter _sql_ad = new SqlDataAdapter(_sql_command))
          {
            DataTable _dt_expired = new DataTable();

            SqlTrx.Fill(_sql_ad, _dt_expired);
            this.Expireds = DataTableToExpiredAccounts(_dt_expired);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Error("FBM.GetCloseSessionData");
      }
      return false;
    }

    /// <summary>
    /// Gets the expiredAccounts from the datatable parameter
    /// </summary>
    /// <param name="DtExpiredAccounts"></param>
    /// <returns></returns>
    private global::FBM.ExpiredAccounts[] DataTableToExpiredAccounts(DataTable DtExpiredAccounts)
    {
      List<global::FBM.ExpiredAccounts> _lis = new List<global::FBM.ExpiredAccounts>();

      foreach (DataRow _dr_balance in DtExpiredAccounts.Rows)
      {
        _lis.Add(new global::FBM.ExpiredAccounts
        {
          // A null Trackdata becomes an empty string. Value has no null check, so a null there
          // fails the decimal cast and stops the conversion.
          trackData = (String)(_dr_balance.IsNull("Trackdata") ? "" : _dr_balance["Trackdata"]),
          value = (Decimal)_dr_balance["Value"],
        });
      }

      return _lis.ToArray();
    }

  }
}
