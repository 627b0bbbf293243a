/*
 * Static helpers used across the program: they format a person's full name, turn a typed list into
 * a DataSet by reflection, and read venue, terminal and route data from SQL Server. Apart from the
 * one-argument GetVenueID, each database method runs on the caller's SqlTransaction and its
 * connection, so the caller owns that transaction and must keep it open during the call. Most
 * lookups catch exceptions and return a fallback value (-1, a blank, an empty string or a default
 * params object) instead of throwing, and most of them log the error. IsTerminal has no catch, so
 * its database errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.MexicoRoute;

namespace WELVOLIA.Common
{
  public static class SharedFunctions
  {
    /// <summary>
    /// Builds a display name in one of two layouts. Null parts are treated as empty and each part
    /// is trimmed.
    /// </summary>
    public static string FormatFullName(FULL_NAME_TYPE FullNameType, string Name, string MiddleName, string LastName1, string LastName2, GeneralParamDictionary GeneralParam)
    {
      string _full_name;

      // A name needs a first name or a first last name, so with both null or empty the result is
      // "" whatever the other parts are.
      if (String.IsNullOrEmpty(Name) && String.IsNullOrEmpty(LastName1))
      {
        return "";
      }

      switch (FullNameType)
      {
        case FULL_NAME_TYPE.THREE_BLOCK_COMMA:
          _full_name = (LastName1 ?? "").Trim();
          if (!String.IsNullOrEmpty(LastName2)) { _full_name = _full_name + " " + (LastName2 ?? "").Trim(); }
          // Example: LastName1 "L1", LastName2 "L2", Name "N" gives "L1 L2, N". With Name empty
          // the text is "L1, " and the final Trim leaves "L1,".
          _full_name = _full_name + ", " + (Name ?? "").Trim();

          return _full_name.Trim();

        case FULL_NAME_TYPE.ONE_FIELD:
        default:
          // Any type other than THREE_BLOCK_COMMA lands here. The Name2 and Name4 visibility
          // settings default to true, so the second last name and the middle name are dropped only
          // when configured hidden.
          if (!GeneralParam.GetBoolean("Account.VisibleField", "Name2", true))
          {
            LastName2 = "";
          }
          if (!GeneralParam.GetBoolean("Account.VisibleField", "Name4", true))
          {
            MiddleName = "";
          }

          _full_name = (Name ?? "").Trim() + " ";
          // The middle name is skipped when empty so that no double space appears. Example: "N",
          // no middle name, "L1", "" gives "N L1 ", which is trimmed to "N L1".
          if (!string.IsNullOrEmpty(MiddleName))
          {
            _full_name += (MiddleName ?? "").Trim() + " ";              
          }
          _full_name += (LastName1 ?? "").Trim() + " ";                  
          _full_name += (LastName2 ?? "").Trim();

          return _full_name.Trim();

      }
    } // FormatFullName

    /// <summary>
    /// Extension method that returns a DataSet with one unnamed table: a column for each public
    /// property of T, and a row for each item in list order. An empty list still yields the columns
    /// with no rows.
    /// </summary>
    public static DataSet ToDataSet<T>(this IList<T> list)
    {
      Type elementType = typeof(T);
      DataSet ds = new DataSet();
      DataTable t = new DataTable();
      ds.Tables.Add(t);

      //add a column to table for each public property on T
      foreach (var propInfo in elementType.GetProperties())
      {
        // A DataColumn cannot be typed as Nullable<T>, so int? becomes an int column. The null
        // values are stored as DBNull below.
        Type ColType = Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType;

        t.Columns.Add(propInfo.Name, ColType);
      }

      //go through each property on T and add each value to the table
      foreach (T item in list)
      {
        DataRow row = t.NewRow();

        foreach (var propInfo in elementType.GetProperties())
        {
          // Properties are looked up again on each item and matched to columns by name, so row
          // values line up with the columns created above.
          row[propInfo.Name] = propInfo.GetValue(item, null) ?? DBNull.Value;
        }

        t.Rows.Add(row);
      }

      return ds;
    } // ToDataSet

    /// <summary>
    /// Creates its own DB_TRX for this single lookup and passes its SqlTransaction to the overload.
    /// The using block disposes it after the venue id is obtained.
    /// </summary>
    public static int GetVenueID(Int32 TerminalId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetVenueID(TerminalId, _db_trx.SqlTransaction);
      }
    } // GetVenueID

    /// <summary>
    /// Delegates to Cashier.CashierVenueInfo, built for this terminal on the given transaction.
    /// Failures are not caught here.
    /// </summary>
    public static int GetVenueID(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      Cashier.CashierVenueInfo _cashier_venue;

      _cashier_venue = new Cashier.CashierVenueInfo(SqlTrx, TerminalId);

      return _cashier_venue.GetVenueId();

    } // GetVenueID

    /// <summary>
    /// True only when a CASHIER_TERMINALS row exists for the cashier and its terminal id is
    /// non-zero. ISNULL turns a NULL terminal id into 0, so a cashier with a NULL link also counts
    /// as not a terminal.
    /// </summary>
    public static Boolean IsTerminal(Int64 cashier_id, SqlTransaction SqlTrx)
    {
      using (SqlCommand _sql_cmd = new SqlCommand(
        "SELECT ISNULL(CT_TERMINAL_ID,0) FROM CASHIER_TERMINALS WHERE CT_CASHIER_ID = @pCashierId", SqlTrx.Connection, SqlTrx))
      {
        _sql_cmd.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = cashier_id;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          // Only the first matching row is examined. With no row the result is false.
          if (_reader.Read())
          {
            if (_reader.GetInt32(0) != 0) { return true; }

            return false;
          }

          return false;
        }
      }
    } // IsTerminal

    /// <summary>
    /// Walks terminal to bank to area to venue. Returns -1 if the lookup fails for any reason.
    /// </summary>
    public static int GetTerminalVenueID(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      int _venueId;
      StringBuilder _sb;
      _venueId = -1;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT VE_VENUE_ID");
        _sb.AppendLine("FROM VENUES                                                               ");
        _sb.AppendLine("INNER JOIN AREAS ON VE_VENUE_ID = AR_VENUE_ID                             ");
        _sb.AppendLine("INNER JOIN BANKS ON BK_AREA_ID = AR_AREA_ID                               ");
        _sb.AppendLine("INNER JOIN TERMINALS ON TE_BANK_ID = BK_BANK_ID                   ");
        _sb.AppendLine("WHERE TE_TERMINAL_ID = @pTerminalId                                        ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
          // When no row matches, ExecuteScalar returns null and the Int32 unboxing throws. The
          // catch then logs the error and the method returns -1.
          _venueId = (Int32)_sql_cmd.ExecuteScalar();
        }
      }
      catch (Exception _ex)
      {
        Log.Message("GetTerminalVenueID. Error getting the venue ID. " + _ex.ToString());
      }

      return _venueId;

    } //GetTerminalVenueID

    /// <summary>
    /// Returns VE_LOCATION for the venue. Any exception leaves the initial single space as the
    /// result, and the error is not logged.
    /// </summary>
    public static String GetVenueAddress(Int32 VenueId, SqlTransaction SqlTrx)
    {
      String _venue_address;
      StringBuilder _sb;
      _venue_address = " ";

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT VE_LOCATION ");
        _sb.AppendLine("FROM VENUES ");
        _sb.AppendLine("WHERE VE_VENUE_ID = @pVenueId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pVenueId", SqlDbType.BigInt).Value = VenueId;
          // A missing venue makes ExecuteScalar return null, which casts to a null string without
          // throwing, so the caller can get null as well as " ".
          _venue_address = (String)_sql_cmd.ExecuteScalar();
        }
      }
      catch { ; }

      return _venue_address;
    } // GetVenueAddress

    /// <summary>
    /// Runs the stored procedure and copies its first row into a MexicoRouteParams by column name.
    /// With no row, the default-constructed object is returned.
    /// </summary>
    public static MexicoRouteParams GetMexicoRouteParams(long EGMId, SqlTransaction SqlTrx)
    {
      MexicoRouteParams _ret = new MexicoRouteParams();

      try
      {
        StringBuilder _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("EXECUTE [dbo].[GetMexicoRouteParams]            ");
        _sql_txt.Append("\t\t\t\t\t\t@pEGMId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pEGMId", SqlDbType.BigInt).Value = EGMId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // If a column is missing or holds DBNull, its Get call throws. The fields assigned
            // before that point stay set, and the partly filled object is returned after logging.
            if (!_reader.Read()) { return _ret; }

            _ret.MexicoRouteEnabled = _reader.GetBoolean(_reader.GetOrdinal("MexicoRouteEnabled"));

            _ret.TaxOnPrize1Name = _reader.GetString(_reader.GetOrdinal("TaxOnPrize1Name"));
            _ret.TaxOnPrize1Pct = _reader.GetInt32(_reader.GetOrdinal("TaxOnPrize1Pct"));
            _ret.TaxOnPrize1Threshold = _reader.GetInt32(_reader.GetOrdinal("TaxOnPrize1Threshold"));

            _ret.TaxOnPrize2Name = _reader.GetString(_reader.GetOrdinal("TaxOnPrize2Name"));
            _ret.TaxOnPrize2Pct = _reader.GetInt32(_reader.GetOrdinal("TaxOnPrize2Pct"));
            _ret.TaxOnPrize2Threshold = _reader.GetInt32(_reader.GetOrdinal("TaxOnPrize2Threshold"));

            _ret.TaxOnPrize3Name = _reader.GetString(_reader.GetOrdinal("TaxOnPrize3Name"));
            _ret.TaxOnPrize3Pct = _reader.GetInt32(_reader.GetOrdinal("TaxOnPrize3Pct"));
            _ret.TaxOnPrize3Threshold = _reader.GetInt32(_reader.GetOrdinal("TaxOnPrize3Threshold"));

            _ret.ServiceChargeName = _reader.GetString(_reader.GetOrdinal("ServiceChargeName"));
            _ret.ServiceChargeEnabled = _reader.GetBoolean(_reader.GetOrdinal("ServiceChargeEnabled"));
            _ret.ServiceChargeMode = _reader.GetInt32(_reader.GetOrdinal("ServiceChargeMode"));
            _ret.ServiceChargeOnLoserRefundPct = _reader.GetInt32(_reader.GetOrdinal("ServiceChargeOnLoserRefundPct"));
            _ret.ServiceChargeOnWinnerRefundPct = _reader.GetInt32(_reader.GetOrdinal("ServiceChargeOnWinnerRefundPct"));
            _ret.ServiceChargeOnWinnerPrizePct = _reader.GetInt32(_reader.GetOrdinal("ServiceChargeOnWinnerPrizePct"));

            _ret.CashInTaxEnabled = _reader.GetBoolean(_reader.GetOrdinal("CashInTaxEnabled"));
            _ret.CashInTaxName = _reader.GetString(_reader.GetOrdinal("CashInTaxName"));
            // The procedure returns this mode as a bit, which is mapped to enum value 1 for true
            // and 0 for false.
            _ret.CashInTaxMode = (CashInTaxSplitMode)(_reader.GetBoolean(_reader.GetOrdinal("CashInTaxMode")) ? 1 : 0);
            _ret.CashInTaxPct = _reader.GetInt32(_reader.GetOrdinal("CashInTaxPct"));
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Message("GetTerminalVenueID. Error getting the venue ID. " + _ex.ToString());
      }

      return _ret;

    }

    /// <summary>
    /// Returns the HTML in the first column of the procedure's first row, or "" when there is no
    /// row or an error (including a DBNull value) is caught and logged.
    /// </summary>
    public static string GetMexicoRouteHTMLVoucherBillIN(long EGMId, SqlTransaction SqlTrx)
    {
      String _return_str;
      _return_str = "";

      try
      {
        StringBuilder _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("EXECUTE [dbo].[sp_RutaMex_GetVoucherBillIn]      ");
        _sql_txt.Append("\t\t\t\t\t\t@pEGMId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pEGMId", SqlDbType.BigInt).Value = EGMId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // Only the first row is used. Any further rows or result sets are ignored.
            if (_reader.Read())
            {
              _return_str = _reader.GetString(0);
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Message("GetMexicoRouteVoucherBillIN. Error. " + _ex.ToString());
      }

      return _return_str;

    }

    /// <summary>
    /// Same pattern as the bill-in voucher, with a different stored procedure: the first column of
    /// the first row, or "" on no row or on a logged error.
    /// </summary>
    public static string GetMexicoRouteHTMLVoucherCashOut(long EGMId, SqlTransaction SqlTrx)
    {
      String _return_str;
      _return_str = "";

      try
      {
        StringBuilder _sql_txt = new StringBuilder();

        _sql_txt.AppendLine("EXECUTE [dbo].[sp_RutaMex_GetVoucherCashOut]     ");
        _sql_txt.Append("\t\t\t\t\t\t@pEGMId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pEGMId", SqlDbType.BigInt).Value = EGMId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              _return_str = _reader.GetString(0);
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Message("GetMexicoRouteHTMLVoucherCashOut. Error. " + _ex.ToString());
      }

      return _return_str;

    }
  }

}
