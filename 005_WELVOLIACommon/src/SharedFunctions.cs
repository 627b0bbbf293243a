/*
 * Builds display names, turns typed lists into a one-table DataSet by reflection, and reads venue
 * data with parameterised SQL. The name and DataSet helpers work only on their arguments.
 * GetVenueID builds its own DB_TRX, while the other venue lookups run on the caller's transaction.
 * Every venue lookup catches errors and returns a fallback value instead of throwing.
 */
using System;

namespace WELVOLIA.Common
{
  public static class SharedFunctions
  {
    #region Name Functions

    /// <summary>
    /// Returns the name in one of two layouts. The layout is chosen by FullNameType, and the
    /// default branch also reads GeneralParam.
    /// </summary>
    public static string FormatFullName(FULL_NAME_TYPE FullNameType, string Name, string MiddleName, string LastName1, string LastName2, GeneralParam.Dictionary GeneralParam)
    {
      string _result;

      // Returns "" only when both Name and LastName1 are missing. One of them alone still produces
      // a result, so Name "Ann" with no surnames in the WITHHOLDING layout gives ", Ann".
      if (String.IsNullOrEmpty(Name) && String.IsNullOrEmpty(LastName1))
      {
        return "";
      }

      switch (FullNameType)
      {
        // For example, LastName1 "Smith", LastName2 "Jones" and Name "Ann" give "Smith Jones,
        // Ann".
        case FULL_NAME_TYPE.WITHHOLDING:
          // LastName1 LastName2, Name
          _result = (LastName1 ?? "").Trim();

          if (!String.IsNullOrEmpty(LastName2))
          {
            _result = _result + " " + (LastName2 ?? "").Trim();
          }

          _result = _result + ", " + (Name ?? "").Trim();

          return _result.Trim();

        // If GeneralParam reports Name2 or Name4 under Account.VisibleField as false, the second
        // surname or the middle name is blanked before the name is built.
        default: //Nombre y apellidos

          //Account.VisibleField.Name2
          if (!GeneralParam.GetBoolean("Account.VisibleField", "Name2", true))
          {
            LastName2 = "";
          }
          //Account.VisibleField.Name4
          if (!GeneralParam.GetBoolean("Account.VisibleField", "Name4", true))
          {
            MiddleName = "";
          }

          // Each part is trimmed and followed by a space, and the final Trim removes the trailing
          // space. For example, "Ann", "", "Smith", "" gives "Ann Smith".
          _result = (Name ?? "").Trim() + " ";
          if (!String.IsNullOrEmpty(MiddleName))
          {
            _result = _result + (MiddleName ?? "").Trim() + " ";

          }
          _result = _result + (LastName1 ?? "").Trim() + " ";
          _result = _result + (LastName2 ?? "").Trim();

          return _result.Trim();
      }
    } // FormatFullName
    #endregion Name Functions

    #region Data Functions
    // PURPOSE: Convert a list to a Dataset
    //
    //  PARAMS:
    //      - INPUT:
    //          list
    //
    //      - OUTPUT :
    //          Dataset with all information
    //
    // RETURNS: DataSet
    
    public static System.Data.DataSet ToDataSet<T>(System.Collections.Generic.IList<T> list)
    {
      // Each public property of T becomes one column, and each list item becomes one row. An empty
      // list yields a table with columns but no rows.
      System.Type elementType = typeof(T);
      System.Data.DataSet ds = new System.Data.DataSet();
      System.Data.DataTable t = new System.Data.DataTable();

      ds.Tables.Add(t);

      //add a column to table for each public property on T
      foreach (System.Reflection.PropertyInfo propInfo in elementType.GetProperties())
      {
        // Nullable property types are unwrapped, because DataColumn does not accept Nullable<T>.
        // An int? property therefore becomes an Int32 column.
        System.Type ColType = System.Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType;

          t.Columns.Add(propInfo.Name, ColType);
      }//foreach

      //go through each property on T and add each value to the table
      foreach (T item in list)
      {
        System.Data.DataRow row = t.NewRow();

        foreach (System.Reflection.PropertyInfo propInfo in elementType.GetProperties())
        {
          // Null property values are stored as DBNull, because DataRow stores DBNull rather than
          // null for missing values.
          row[propInfo.Name] = (propInfo.GetValue(item, null) ?? System.DBNull.Value);
        }

        t.Rows.Add(row);
      }

      return ds;
    } // ToDataSet
    #endregion Data Functions

    /// <summary>
    /// Finds the venue through its areas, banks and cashier terminals, matched on CT_CASHIER_ID.
    /// Returns -1 on any failure.
    /// </summary>
    public static int GetVenueID(int TerminalId)
    {
      System.Text.StringBuilder _sb;
      int _venueId;

      _venueId = -1;

      try
      {
        _sb = new System.Text.StringBuilder();
        _sb.AppendLine("SELECT VE_VENUE_ID            ");
        _sb.AppendLine("FROM VENUES                                                               ");
        _sb.AppendLine("INNER JOIN AREAS ON VE_VENUE_ID = AR_VENUE_ID                             ");
        _sb.AppendLine("INNER JOIN BANKS ON BK_AREA_ID = AR_AREA_ID                               ");
        _sb.AppendLine("INNER JOIN CASHIER_TERMINALS ON CT_BANK_ID = BK_BANK_ID                   ");
        _sb.AppendLine("INNER JOIN VENUE_TYPES ON VET_VENUES_TYPES_ID = VE_VENUE_TYPE_ID          ");
        _sb.AppendLine("WHERE CT_CASHIER_ID = @pTerminalId                                        ");

        using (DB_TRX _db_trx = new DB_TRX(null))
        {
          using (System.Data.SqlClient.SqlCommand _sql_cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.BigInt).Value = TerminalId;

            // If no row matches, ExecuteScalar returns null and the int cast throws. The catch
            // then returns the untouched -1.
            _venueId = (int)_sql_cmd.ExecuteScalar();
          }
        }
      }
      catch (Exception ex)
      {
        Log.Message("GetVenueID. Error getting the venue ID. " + ex.ToString());

        return _venueId;
      }
      
      return _venueId;
    } // GetVenueID

    /// <summary>
    /// Works like GetVenueID, but joins TERMINALS on TE_TERMINAL_ID and uses the caller's
    /// transaction and its connection.
    /// </summary>
    public static int GetTerminalVenueID(int TerminalId, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      int _venue_id = -1;

      try
      {

        System.Text.StringBuilder _sb;

        _sb = new System.Text.StringBuilder();
        _sb.AppendLine("SELECT VE_VENUE_ID            ");
        _sb.AppendLine("FROM VENUES                                                               ");
        _sb.AppendLine("INNER JOIN AREAS ON VE_VENUE_ID = AR_VENUE_ID                             ");
        _sb.AppendLine("INNER JOIN BANKS ON BK_AREA_ID = AR_AREA_ID                               ");
        _sb.AppendLine("INNER JOIN TERMINALS ON TE_BANK_ID = BK_BANK_ID                   ");
        _sb.AppendLine("WHERE TE_TERMINAL_ID = @pTerminalId                                        ");

        using (System.Data.SqlClient.SqlCommand _sql_cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.BigInt).Value = TerminalId;
          _venue_id = (int)_sql_cmd.ExecuteScalar();
        }
      }
      catch (Exception ex)
      {
        Log.Message("GetTerminalVenueID. Error getting the venue ID. " + ex.ToString());
      }

      return _venue_id;
    } // GetTerminalVenueID

    /// <summary>
    /// Returns " " when the query throws. When no row matches, the string cast of null returns
    /// null.
    /// </summary>
    public static string GetVenueAddress(int VenueId, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      string _venue_address = " ";

      try
      {
        System.Text.StringBuilder _sb;

        _sb = new System.Text.StringBuilder();
        _sb.AppendLine("SELECT VE_LOCATION              ");
        _sb.AppendLine("FROM VENUES                     ");
        _sb.AppendLine("WHERE VE_VENUE_ID = @pVenueId   ");

        using (System.Data.SqlClient.SqlCommand _sql_cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pVenueId", System.Data.SqlDbType.BigInt).Value = VenueId;

          // The cast throws if VE_LOCATION is DBNull, so that case also leaves the " " default.
          _venue_address = (string)_sql_cmd.ExecuteScalar();
        }
      }
      catch
      {
      }

      return _venue_address;
    } // GetVenueAddress

  }
}
