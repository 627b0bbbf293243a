/*
 * Loads one terminal's meter-by-period rows for one site and working day into a DataTable, and
 * reports whether an edited copy of such a table has changes worth saving. LoadDataTable runs two
 * parameterized queries in one DB_TRX. The first reads the chosen day's rows whose record type is
 * in the anomaly list; the second reads the earliest such row from any later day and merges it
 * into the same table. IsDataTableModified walks a table's rows and, for rows marked Modified,
 * asks IsDataColumnModified to compare current and original values of selected columns. Those
 * columns are picked by their position in the queries' select list, so the column order is shared
 * state between loading and change detection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.EGMMeterAdjustment
{
  /// <summary>
  /// Each instance is tied to one site, working day and terminal and owns the DataTable it loads,
  /// which Dispose releases.
  /// </summary>
  public class EGMMeterAdjustmentByPeriod : IDisposable
  {
    #region Properties

    /// <summary>
    /// Site, working day and terminal are bound as query parameters each time LoadDataTable runs,
    /// so changing them after construction changes what the next load reads.
    /// </summary>
    public Int32 SiteId { get; set; }
    public Int32 WorkingDay { get; set; }
    public Int32 TerminalId { get; set; }
    /// <summary>
    /// Holds the rows read by LoadDataTable; each load replaces it with a new table, and Dispose
    /// disposes whichever table it holds at that moment.
    /// </summary>
    public DataTable PeriodItemsDT { get; set; }

    #endregion

    #region Constructors

    public EGMMeterAdjustmentByPeriod(Int32 SiteId, Int32 WorkingDay, Int32 TerminalId)
    {
      this.SiteId = SiteId;
      this.WorkingDay = WorkingDay;
      this.TerminalId = TerminalId;
      // Starts as an empty table rather than null, so callers can read it before any load and
      // Dispose always has a table to release.
      this.PeriodItemsDT = new DataTable();
    }
    #endregion

    #region Database

    /// <summary>
    ///  Load rows from EGM_METERS_BY_PERIOD according to parameters set in constructor 
    /// </summary>
    public Boolean LoadDataTable()
    {
      try
      {
        // A fresh table on each call keeps a second load from adding its rows to those of the
        // first.
        this.PeriodItemsDT = new DataTable();

        StringBuilder _sb;
        StringBuilder _sb_UnknownRows;
        DataTable _UnknownRows_dt;

        #region SQL

        _UnknownRows_dt = new DataTable();

        // Selects at most one row: the first anomaly row for this terminal on any working day
        // after the chosen one, ordered by day and then by time. It uses the same columns in the
        // same order as the main query so the two results can be merged.
        _sb_UnknownRows = new StringBuilder();
        _sb_UnknownRows.AppendLine("    SELECT TOP 1  EMP_SITE_ID                                                                                                    ");
        _sb_UnknownRows.AppendLine("                , EMP_TERMINAL_ID                                                                                                ");
        _sb_UnknownRows.AppendLine("                , EMP_WORKING_DAY                                                                                                ");
        _sb_UnknownRows.AppendLine("                , EMP_GAME_ID                                                                                                    ");
        _sb_UnknownRows.AppendLine("                , EMP_DENOMINATION                                                                                               ");
        _sb_UnknownRows.AppendLine("                , EMP_DATETIME                                                                                                   ");
        // EMP_WIN is MC_0000_INCREMENT minus the sum of MC_0001_INCREMENT and MC_0002_INCREMENT
        // when the row is not user-ignored; for example, 500 - (300 + 150) gives 50, and an
        // ignored row gives 0. Because the WHERE clause already keeps only the same record types,
        // the type test in the CASE holds for every returned row.
        _sb_UnknownRows.AppendLine("                , (CASE WHEN ((EMP_USER_IGNORED = @pIgnoreStatusNotIgnored) AND (EMP_RECORD_TYPE IN (" + EGMMeterAdjustmentCommon.GetAnomaliesForTreatment() + ")))");
        _sb_UnknownRows.AppendLine("                        THEN  (EMP_MC_0000_INCREMENT - (EMP_MC_0001_INCREMENT + EMP_MC_0002_INCREMENT) )                         ");
        _sb_UnknownRows.AppendLine("                        ELSE  0                                                                                                  ");
        _sb_UnknownRows.AppendLine("                  END)  AS  EMP_WIN                                                                                               ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0000                                                                                                    ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0001                                                                                                    ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0002                                                                                                    ");
        _sb_UnknownRows.AppendLine("                , EMP_RECORD_TYPE                                                                                                ");
        _sb_UnknownRows.AppendLine("                , EMP_USER_IGNORED                                                                                               ");
        _sb_UnknownRows.AppendLine("                , EMP_SAS_ACCOUNTING_DENOM                                                                                       ");
        _sb_UnknownRows.AppendLine("                , EMP_LAST_CREATED_DATETIME                                                                                      ");
        _sb_UnknownRows.AppendLine("                , EMP_LAST_REPORTED_DATETIME                                                                                     ");
        _sb_UnknownRows.AppendLine("                , EMP_USER_IGNORED_DATETIME                                                                                      ");
        _sb_UnknownRows.AppendLine("                , EMP_LAST_UPDATED_USER_ID                                                                                       ");
        _sb_UnknownRows.AppendLine("                , EMP_LAST_UPDATED_USER_DATETIME                                                                                 ");
        _sb_UnknownRows.AppendLine("                , EMP_STATUS                                                                                                     ");
        // EMP_MODIFIED is not read from the table; it is a computed bit that always starts false
        // on each loaded row.
        _sb_UnknownRows.AppendLine("                , CAST(0 AS BIT)                              AS  EMP_MODIFIED                                                   ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0000_INCREMENT                                                                                          ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0001_INCREMENT                                                                                          ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0002_INCREMENT                                                                                          ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0036                                                                                                    ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0036_INCREMENT                                                                                          ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0005                                                                                                    ");
        _sb_UnknownRows.AppendLine("                , EMP_MC_0005_INCREMENT                                                                                          ");
        _sb_UnknownRows.AppendLine("      FROM        EGM_METERS_BY_PERIOD                                                                                           ");
        _sb_UnknownRows.AppendLine("     WHERE        EMP_WORKING_DAY  >  @pWorkingDay                                                                               ");
        _sb_UnknownRows.AppendLine("       AND        EMP_SITE_ID      =  @pSiteId                                                                                   ");
        _sb_UnknownRows.AppendLine("       AND        EMP_TERMINAL_ID  =  @pTerminalId                                                                               ");
        // GetAnomaliesForTreatment supplies the text of the IN list, which is placed directly into
        // the SQL instead of being passed as a parameter.
        _sb_UnknownRows.AppendLine("       AND        EMP_RECORD_TYPE IN (" + EGMMeterAdjustmentCommon.GetAnomaliesForTreatment() + ")                               ");
        _sb_UnknownRows.AppendLine("  ORDER BY        EMP_WORKING_DAY  ASC                                                                                           ");
        _sb_UnknownRows.AppendLine("                , EMP_DATETIME     ASC                                                                                           ");

        // Main query: every anomaly row for this site and terminal on exactly the chosen working
        // day, with no declared order. Its select list must keep the same column order as the
        // query above, because IsDataColumnModified picks columns by index.
        _sb = new StringBuilder();
        _sb.AppendLine("    SELECT   EMP_SITE_ID                                                                                                      ");
        _sb.AppendLine("           , EMP_TERMINAL_ID                                                                                                  ");
        _sb.AppendLine("           , EMP_WORKING_DAY                                                                                                  ");
        _sb.AppendLine("           , EMP_GAME_ID                                                                                                      ");
        _sb.AppendLine("           , EMP_DENOMINATION                                                                                                 ");
        _sb.AppendLine("           , EMP_DATETIME                                                                                                     ");
        _sb.AppendLine("           , (CASE WHEN ((EMP_USER_IGNORED = @pIgnoreStatusNotIgnored) AND (EMP_RECORD_TYPE IN (" + EGMMeterAdjustmentCommon.GetAnomaliesForTreatment() + ")))");
        _sb.AppendLine("                     THEN  (EMP_MC_0000_INCREMENT - (EMP_MC_0001_INCREMENT + EMP_MC_0002_INCREMENT) )                         ");
        _sb.AppendLine("                     ELSE  0                                                                                                  ");
        _sb.AppendLine("              END)  AS  EMP_WIN                                                                                               ");
        _sb.AppendLine("           , EMP_MC_0000                                                                                                      ");
        _sb.AppendLine("           , EMP_MC_0001                                                                                                      ");
        _sb.AppendLine("           , EMP_MC_0002                                                                                                      ");
        _sb.AppendLine("           , EMP_RECORD_TYPE                                                                                                  ");
        _sb.AppendLine("           , EMP_USER_IGNORED                                                                                                 ");
        _sb.AppendLine("           , EMP_SAS_ACCOUNTING_DENOM                                                                                         ");
        _sb.AppendLine("           , EMP_LAST_CREATED_DATETIME                                                                                        ");
        _sb.AppendLine("           , EMP_LAST_REPORTED_DATETIME                                                                                       ");
        _sb.AppendLine("           , EMP_USER_IGNORED_DATETIME                                                                                        ");
        _sb.AppendLine("           , EMP_LAST_UPDATED_USER_ID                                                                                         ");
        _sb.AppendLine("           , EMP_LAST_UPDATED_USER_DATETIME                                                                                   ");
        _sb.AppendLine("           , EMP_STATUS                                                                                                       ");
        _sb.AppendLine("           , CAST(0 AS BIT)                              AS  EMP_MODIFIED                                                     ");
        _sb.AppendLine("           , EMP_MC_0000_INCREMENT                                                                                            ");
        _sb.AppendLine("           , EMP_MC_0001_INCREMENT                                                                                            ");
        _sb.AppendLine("           , EMP_MC_0002_INCREMENT                                                                                            ");
        _sb.AppendLine("           , EMP_MC_0036                                                                                                      ");
        _sb.AppendLine("           , EMP_MC_0036_INCREMENT                                                                                            ");
        _sb.AppendLine("           , EMP_MC_0005                                                                                                      ");
        _sb.AppendLine("           , EMP_MC_0005_INCREMENT                                                                                            ");
        _sb.AppendLine("      FROM   EGM_METERS_BY_PERIOD                                                                                             ");
        _sb.AppendLine("     WHERE   EMP_WORKING_DAY  =  @pWorkingDay                                                                                 ");
        _sb.AppendLine("       AND   EMP_SITE_ID      =  @pSiteId                                                                                     ");
        _sb.AppendLine("       AND   EMP_TERMINAL_ID  =  @pTerminalId                                                                                 ");
        _sb.AppendLine("       AND   EMP_RECORD_TYPE IN (" + EGMMeterAdjustmentCommon.GetAnomaliesForTreatment() + ")                                 ");
        #endregion SQL

        // Both commands run on the connection and transaction of one DB_TRX, so the day's rows and
        // the following row are read in the same transaction.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          #region Load PeriodItemsDT

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.Int).Value = this.WorkingDay;
            _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value = this.SiteId;
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = this.TerminalId;
            _sql_cmd.Parameters.Add("@pType1", SqlDbType.Int).Value = ENUM_SAS_METER_HISTORY.METERS_RESET_SAS_METER_COLLECTION; // ENUM_SAS_METER_HISTORY.METERS_RESET_SAS_METER_COLLECTION = 1
            _sql_cmd.Parameters.Add("@pType2", SqlDbType.Int).Value = 99;
            _sql_cmd.Parameters.Add("@pIgnoreStatusNotIgnored", SqlDbType.TinyInt).Value = Bralavia.Constants.Legacy.EGMMeterAdjustment.EGMIgnoreRecordStatus.NotIgnored; 

            using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
            {
              // Fill creates the columns from the select list, so PeriodItemsDT takes the query's
              // column order, which the index checks later rely on.
              _adapter.Fill(this.PeriodItemsDT);

            } // SqlDataAdapter
          }

          using (SqlCommand _cmd_unknown = new SqlCommand(_sb_UnknownRows.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd_unknown.Parameters.Add("@pWorkingDay", SqlDbType.Int).Value = this.WorkingDay;
            _cmd_unknown.Parameters.Add("@pSiteId", SqlDbType.Int).Value = this.SiteId;
            _cmd_unknown.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = this.TerminalId;
            _cmd_unknown.Parameters.Add("@pType1", SqlDbType.Int).Value = ENUM_SAS_METER_HISTORY.METERS_RESET_SAS_METER_COLLECTION; // ENUM_SAS_METER_HISTORY.METERS_RESET_SAS_METER_COLLECTION = 1  
            _cmd_unknown.Parameters.Add("@pType2", SqlDbType.Int).Value = 99;
            _cmd_unknown.Parameters.Add("@pIgnoreStatusNotIgnored", SqlDbType.TinyInt).Value = Bralavia.Constants.Legacy.EGMMeterAdjustment.EGMIgnoreRecordStatus.NotIgnored;


            using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd_unknown))
            {
              // Reads zero or one row from later days into a separate table.
              _adapter.Fill(_UnknownRows_dt);

              // Fill sets no primary key here, so Merge appends the later row after the day's rows
              // instead of matching it to one; when there is no later row, nothing is added.
              this.PeriodItemsDT.Merge(_UnknownRows_dt);

              // Returning inside the using blocks still disposes the adapter, the command and the
              // DB_TRX.
              return true;

            } // SqlDataAdapter
          }

          #endregion PeriodItemsDT
        }
      }
      catch(Exception _ex)
      {
        // On any failure the method logs the keys and returns false; if only the second query
        // fails, PeriodItemsDT still holds the rows from the first.
        Log.Error(String.Format("EGMMeterAdjustmentByPeriod.LoadDataTable -> WorkingDay: {0} - SiteId: {1} - TerminalId: {2}", this.WorkingDay, this.SiteId, this.TerminalId));
        Log.Exception(_ex);
      }

      return false;
    } // LoadDataTable
    #endregion Database

    #region Public methods

    /// <summary>
    /// Returns true as soon as one row counts as changed under IsDataRowModified. An empty table
    /// gives false, and an exception such as a null table is logged and also gives false. The
    /// column count comes from the given table, whose columns are expected in the order of the
    /// LoadDataTable queries.
    /// </summary>
    public Boolean IsDataTableModified(DataTable DtModified)
    {
      try
      {
        foreach (DataRow _row in DtModified.Rows)
        {
          if (IsDataRowModified(_row, DtModified.Columns.Count))
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("EGMMeterAdjustmentByPeriod.IsDataTableModified");
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion Public methods

    #region IDisposable Members
    
    public void Dispose()
    {
      // The null check covers a caller that has set the property to null.
      if (this.PeriodItemsDT != null)
      {
        this.PeriodItemsDT.Dispose();
      }
    } //Dispose

    #endregion IDisposable Members

    #region Private Methods

    /// <summary>
    /// Added and Deleted rows always count as changes. A Modified row counts only if at least one
    /// column passes IsDataColumnModified, so a row whose edits touch only unchecked columns, or
    /// whose values were set back to their originals, is treated as unchanged. Unchanged and
    /// Detached rows give false.
    /// </summary>
    private bool IsDataRowModified(DataRow Row, Int32 NumberOfColumns)
    {
      if (Row == null)
      {
        return false;
      }

      switch (Row.RowState)
      {
        case DataRowState.Added:
        case DataRowState.Deleted:
          return true;

        case DataRowState.Modified:
          // Checks columns in index order and stops at the first changed one.
          for (Int32 _col_idx = 0; _col_idx <= NumberOfColumns - 1; _col_idx++)
          {
            if (IsDataColumnModified(Row, _col_idx))
            {
              return true;
            }
          }
          break;
      }

      return false;
    } // IsDataRowModified

    /// <summary>
    /// Compares the current and original versions of one column by index, choosing the comparison
    /// type per index. Indexes not listed in the switch, such as the keys, the datetime columns and
    /// EMP_STATUS, never count as changed.
    /// </summary>
    private bool IsDataColumnModified(DataRow Row, Int32 ColumnIndex)
    {
      try
      {
        if (Row == null)
        { 
          return false; 
        }

        // A current null is never a change, even when the original held a value. Only Modified
        // rows reach this point from IsDataRowModified, so both versions exist.
        if (Row[ColumnIndex] == DBNull.Value)
        {
          return false;
        }

        switch (ColumnIndex)
        {
          // Indexes 7, 8, 9 and 26 are EMP_MC_0000, EMP_MC_0001, EMP_MC_0002 and
          // EMP_MC_0005_INCREMENT in the select list. They are compared as 64-bit integers, so a
          // value of 10 edited to 10 is no change.
          case 7:
          case 8:
          case 9:
          case 26:
            {
              Int64 _value_new;
              Int64 _value_org;

              // An original null that now holds a value is a change.
              if (Row[ColumnIndex, DataRowVersion.Original] == DBNull.Value)
              {
                return true;
              }

              _value_new = Convert.ToInt64(Row[ColumnIndex, DataRowVersion.Current]);
              _value_org = Convert.ToInt64(Row[ColumnIndex, DataRowVersion.Original]);

              return (_value_org != _value_new);
            }

          // EMP_RECORD_TYPE, EMP_MC_0036 and EMP_MC_0005 are not compared, so edits to them alone
          // never mark a row as modified.
          case 10: // EMP_RECORD_TYPE
            break;

          case 23: // EMP_MC_0036
            break;

          // Indexes 6, 20, 21, 22 and 24 are EMP_WIN and the increments of MC_0000, MC_0001,
          // MC_0002 and MC_0036. They are compared as decimals, so 50 and 50.00 count as equal.
          case 6:
          case 20:
          case 21:
          case 22:
          case 24:
            {
              Decimal _value_new;
              Decimal _value_org;

              if (Row[ColumnIndex, DataRowVersion.Original] == DBNull.Value)
              {
                return true;
              }

              _value_new = Convert.ToDecimal(Row[ColumnIndex, DataRowVersion.Current]);
              _value_org = Convert.ToDecimal(Row[ColumnIndex, DataRowVersion.Original]);

              return (_value_org != _value_new);
            }

          case 11: // EMP_USER_IGNORED
            {
              byte _value_new;
              byte _value_org;

              if (Row[ColumnIndex, DataRowVersion.Original] == DBNull.Value)
              {
                return true;
              }

              // Both versions are unboxed straight to byte; a value of any other type throws,
              // which the catch below logs and treats as no change.
              _value_new = (byte)Row[ColumnIndex, DataRowVersion.Current];
              _value_org = (byte)Row[ColumnIndex, DataRowVersion.Original];

              return (_value_org != _value_new);
            }

          case 25: // EMP_MC_0005
            break;
        }
      }
      catch (Exception _ex)
      {
        // Any failure in a comparison is logged and counted as no change, so IsDataRowModified
        // moves on to the next column.
        Log.Exception(_ex);
      }

      return false;
    } // IsDataColumnModified

    #endregion Private Methods
  }
}
