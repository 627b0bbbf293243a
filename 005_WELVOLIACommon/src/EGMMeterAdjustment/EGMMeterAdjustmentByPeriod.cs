/*
 * Loads a terminal's period meter rows for one working day from EGM_METERS_BY_PERIOD into the
 * shared PeriodItemsDT table, and finds which of those rows an editor later changed. LoadDataTable
 * and LoadDataTablePrevious each start PeriodItemsDT from an empty table and run two queries on
 * one DB_TRX connection and transaction. They fill the table with the day's rows plus one
 * neighbouring non-ignored row: the first row after the day, or the last row before it. Each load
 * returns false after logging when any step throws. IsDataTableModified then reports whether rows
 * in an edited table were added, deleted or changed in a checked column.
 */
namespace WELVOLIA.Common.EGMMeterAdjustment
{
  using SpreadsheetGear;
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;

  /// <summary>
  /// Holds the site, working day and terminal that choose the rows, plus the table that both load
  /// methods replace and fill. The same instance can be reloaded by calling either load again.
  /// </summary>
  public class EGMMeterAdjustmentByPeriod
  {
    #region Properties

    /// <summary>
    /// Matched against EMP_SITE_ID in every query, and against EMMV_SITE_ID in the max-value
    /// subquery of LoadDataTable.
    /// </summary>
    public Int32 SiteId          { get; set; }
    /// <summary>
    /// Compared with EMP_WORKING_DAY as an integer: equal for the day's own rows, less than for the
    /// previous row, greater than for the next row.
    /// </summary>
    public Int32 WorkingDay      { get; set; }
    /// <summary>
    /// Matched against EMP_TERMINAL_ID, and against EMMV_TERMINAL_ID in the max-value subquery.
    /// </summary>
    public Int32 TerminalId      { get; set; }

    /// <summary>
    /// Output of the load methods. It is replaced with a new table at the start of each load, so
    /// references to an earlier table are not updated.
    /// </summary>
    public DataTable PeriodItemsDT    { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Stores the three keys used by the queries. No database work happens until one of the load
    /// methods is called.
    /// </summary>
    public EGMMeterAdjustmentByPeriod (Int32 SiteId, Int32 WorkingDay, Int32 TerminalId)
    {
      this.SiteId     = SiteId;
      this.WorkingDay = WorkingDay;
      this.TerminalId = TerminalId;

      // Gives the property an empty table, so callers see no rows rather than null before the
      // first load.
      this.PeriodItemsDT = new DataTable();
    }

    /// <summary>
    /// Builds a table with the latest non-ignored row before WorkingDay first, followed by every
    /// row of WorkingDay itself. Returns true once both queries have run and been merged, and false
    /// if anything throws. On failure PeriodItemsDT may already hold the rows of the first query.
    /// </summary>
    public Boolean LoadDataTablePrevious ()
    {
      try
        {
          // A fresh table is needed because Fill appends rows, and a second call would otherwise
          // mix in rows from an earlier load.
          this.PeriodItemsDT = new DataTable ();

          StringBuilder _sql_period_previous      = new StringBuilder ();
          StringBuilder _sql_period_provisions    = new StringBuilder ();
          DataTable     _data_table_period        = new DataTable ();
          DataTable     _data_table_provisions    = new DataTable ();

          // TOP 1 together with the descending ORDER BY below returns a single row, the most
          // recent one before the day, or no row at all if none exists.
          _sql_period_previous.AppendLine ("      SELECT TOP 1  EMP_SITE_ID                                                                       ");
          _sql_period_previous.AppendLine ("                  , EMP_TERMINAL_ID                                                                   ");
          _sql_period_previous.AppendLine ("                  , EMP_WORKING_DAY                                                                   ");
          _sql_period_previous.AppendLine ("                  , EMP_GAME_ID                                                                       ");
          _sql_period_previous.AppendLine ("                  , EMP_DENOMINATION                                                                  ");
          _sql_period_previous.AppendLine ("                  , EMP_DATETIME                                                                      ");
          // Ignored rows get a win of 0. Other rows get the coin-in increment minus the sum of the
          // other two increments, scaled by the accounting denomination. For example, increments
          // 1000, 300 and 200 give 500 before scaling.
          _sql_period_previous.AppendLine ("                  , CASE WHEN EMP_USER_IGNORED = 1 THEN 0                                             ");
          _sql_period_previous.AppendLine ("                    ELSE (EMP_MC_0000_INCREMENT - (EMP_MC_0001_INCREMENT + EMP_MC_0002_INCREMENT) ) * ");
          // The scale factor is the SAS accounting denomination divided by 100. A NULL
          // denomination is treated as 0.01.
          _sql_period_previous.AppendLine ("                         ( (ISNULL(EMP_SAS_ACCOUNTING_DENOM, 0.01) ) / 100) END AS EMP_WIN            ");
          _sql_period_previous.AppendLine ("                  , EMP_MC_0000                                                                       ");
          _sql_period_previous.AppendLine ("                  , EMP_MC_0001                                                                       ");
          _sql_period_previous.AppendLine ("                  , EMP_MC_0002                                                                       ");
          _sql_period_previous.AppendLine ("                  , EMP_RECORD_TYPE                                                                   ");
          _sql_period_previous.AppendLine ("                  , EMP_USER_IGNORED                                                                  ");
          _sql_period_previous.AppendLine ("                  , EMP_SAS_ACCOUNTING_DENOM                                                          ");
          _sql_period_previous.AppendLine ("                  , EMP_LAST_CREATED_DATETIME                                                         ");
          _sql_period_previous.AppendLine ("                  , EMP_LAST_REPORTED_DATETIME                                                        ");
          _sql_period_previous.AppendLine ("                  , EMP_USER_IGNORED_DATETIME                                                         ");
          _sql_period_previous.AppendLine ("                  , EMP_LAST_UPDATED_USER_ID                                                          ");
          _sql_period_previous.AppendLine ("                  , EMP_LAST_UPDATED_USER_DATETIME                                                    ");
          _sql_period_previous.AppendLine ("                  , EMP_STATUS                                                                        ");
          // A constant false column, so loaded rows carry an EMP_MODIFIED flag that starts
          // cleared.
          _sql_period_previous.AppendLine ("                  , CAST(0 AS BIT)                              AS EMP_MODIFIED                       ");
          _sql_period_previous.AppendLine ("                  , EMP_MC_0000_INCREMENT                                                             ");
          _sql_period_previous.AppendLine ("                  , EMP_MC_0001_INCREMENT                                                             ");
          _sql_period_previous.AppendLine ("                  , EMP_MC_0002_INCREMENT                                                             ");
          _sql_period_previous.AppendLine ("        FROM        EGM_METERS_BY_PERIOD                                                              ");
          // Strictly less than, so rows of the day itself are left to the second query.
          _sql_period_previous.AppendLine ("       WHERE        EMP_WORKING_DAY  <  @pWorkingDay                                                  ");
          _sql_period_previous.AppendLine ("         AND        EMP_SITE_ID      =  @pSiteId                                                      ");
          _sql_period_previous.AppendLine ("         AND        EMP_TERMINAL_ID  =  @pTerminalId                                                  ");
          // Ignored rows are skipped only when picking the previous row. The day query below keeps
          // them, with a win of 0.
          _sql_period_previous.AppendLine ("         AND        EMP_USER_IGNORED =  0                                                             ");
          // Ties on working day are broken by the latest EMP_DATETIME, so the chosen row is the
          // last one reported on the nearest earlier day.
          _sql_period_previous.AppendLine ("    ORDER BY        EMP_WORKING_DAY  DESC                                                             ");
          _sql_period_previous.AppendLine ("                  , EMP_DATETIME     DESC                                                             ");

          // Selects the same columns in the same order as the previous-row query. Merge relies on
          // matching column names, and IsDataColumnModified relies on the column positions.
          _sql_period_provisions.AppendLine ("      SELECT   EMP_SITE_ID                                                                                      ");
          _sql_period_provisions.AppendLine ("             , EMP_TERMINAL_ID                                                                                  ");
          _sql_period_provisions.AppendLine ("             , EMP_WORKING_DAY                                                                                  ");
          _sql_period_provisions.AppendLine ("             , EMP_GAME_ID                                                                                      ");
          _sql_period_provisions.AppendLine ("             , EMP_DENOMINATION                                                                                 ");
          _sql_period_provisions.AppendLine ("             , EMP_DATETIME                                                                                     ");
          _sql_period_provisions.AppendLine ("             , CASE WHEN EMP_USER_IGNORED = 1 THEN 0                                                            ");
          _sql_period_provisions.AppendLine ("               ELSE (EMP_MC_0000_INCREMENT - (EMP_MC_0001_INCREMENT + EMP_MC_0002_INCREMENT) ) *                ");
          _sql_period_provisions.AppendLine ("                    ( (ISNULL(EMP_SAS_ACCOUNTING_DENOM, 0.01) ) / 100) END AS EMP_WIN                           ");
          _sql_period_provisions.AppendLine ("             , EMP_MC_0000                                                                                      ");
          _sql_period_provisions.AppendLine ("             , EMP_MC_0001                                                                                      ");
          _sql_period_provisions.AppendLine ("             , EMP_MC_0002                                                                                      ");
          _sql_period_provisions.AppendLine ("             , EMP_RECORD_TYPE                                                                                  ");
          _sql_period_provisions.AppendLine ("             , EMP_USER_IGNORED                                                                                 ");
          _sql_period_provisions.AppendLine ("             , EMP_SAS_ACCOUNTING_DENOM                                                                         ");
          _sql_period_provisions.AppendLine ("             , EMP_LAST_CREATED_DATETIME                                                                        ");
          _sql_period_provisions.AppendLine ("             , EMP_LAST_REPORTED_DATETIME                                                                       ");
          _sql_period_provisions.AppendLine ("             , EMP_USER_IGNORED_DATETIME                                                                        ");
          _sql_period_provisions.AppendLine ("             , EMP_LAST_UPDATED_USER_ID                                                                         ");
          _sql_period_provisions.AppendLine ("             , EMP_LAST_UPDATED_USER_DATETIME                                                                   ");
          _sql_period_provisions.AppendLine ("             , EMP_STATUS                                                                                       ");
          _sql_period_provisions.AppendLine ("             , CAST(0 AS BIT)                              AS EMP_MODIFIED                                      ");
          _sql_period_provisions.AppendLine ("             , EMP_MC_0000_INCREMENT                                                                            ");
          _sql_period_provisions.AppendLine ("             , EMP_MC_0001_INCREMENT                                                                            ");
          _sql_period_provisions.AppendLine ("             , EMP_MC_0002_INCREMENT                                                                            ");
          _sql_period_provisions.AppendLine ("        FROM   EGM_METERS_BY_PERIOD                                                                             ");
          // Every row of the day is returned, regardless of record type or ignored flag.
          _sql_period_provisions.AppendLine ("       WHERE   EMP_WORKING_DAY  =  @pWorkingDay                                                                 ");
          _sql_period_provisions.AppendLine ("         AND   EMP_SITE_ID      =  @pSiteId                                                                     ");
          _sql_period_provisions.AppendLine ("         AND   EMP_TERMINAL_ID  =  @pTerminalId                                                                 ");

          // Both commands run on the same connection and transaction taken from DB_TRX, so the two
          // reads go through one session.
          using (DB_TRX _db_trx = new DB_TRX (null))
          {
            // The same three integer parameters are bound on each command, because a SqlCommand's
            // parameters cannot be shared with another command.
            using (SqlCommand _sql_cmd = new SqlCommand (_sql_period_previous.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.Int).Value         = this.WorkingDay;
              _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value             = this.SiteId;
              _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value         = this.TerminalId;

              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
              {
                // The single previous row, if any, goes straight into PeriodItemsDT. This places
                // it ahead of the day's rows once they are merged in.
                _sql_da.Fill(this.PeriodItemsDT);
              }

            }

            // The day's rows are read into a separate table and merged afterwards, instead of
            // filled directly. This keeps the previous row in front.
            using (SqlCommand _sql_cmd = new SqlCommand (_sql_period_provisions.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.Int).Value         = this.WorkingDay;
              _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value             = this.SiteId;
              _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value         = this.TerminalId;

              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
              {
                _sql_da.Fill(_data_table_provisions);

                // Appends the day's rows after the previous row. Both tables have the same
                // columns, since the two selects list them alike.
                this.PeriodItemsDT.Merge (_data_table_provisions);

                // Returning inside the using blocks still disposes the adapter, the command and
                // DB_TRX before the caller sees true.
                return true;
              }
            }

          }
        }
      catch (Exception _ex)
        {
          // The log line records the three keys, so a failed load can be traced to the site,
          // terminal and day involved.
          Log.Error ("EGMMeterAdjustmentByPeriod.LoadDataTable -> WorkingDay: " + this.WorkingDay + " - SiteId: " + this.SiteId + " - TerminalId: " + this.TerminalId);
          Log.Exception (_ex);
        }
      // Reached only when an exception was caught and logged.
      return false;
    }

    /// <summary>
    /// Builds a table with the day's rows of selected record types first, followed by the first
    /// non-ignored row after WorkingDay. Each row carries the largest meter maximum recorded for
    /// its terminal at the same datetime. Returns true on success, and false with a log entry if
    /// anything throws.
    /// </summary>
    public Boolean LoadDataTable ()
    {
      try
        {
          // Reset for the same reason as in LoadDataTablePrevious: Fill appends to whatever table
          // it is given.
          this.PeriodItemsDT = new DataTable ();

          StringBuilder _sql_period      = new StringBuilder ();
          StringBuilder _sql_provisions  = new StringBuilder ();
          DataTable     _data_table_provisions    = new DataTable ();

          // TOP 1 with the ascending ORDER BY below returns the earliest row after the day, or no
          // row if there is none.
          _sql_period.AppendLine ("    SELECT TOP 1  EMP_SITE_ID                                                                                  ");
          _sql_period.AppendLine ("                , EMP_TERMINAL_ID                                                                              ");
          _sql_period.AppendLine ("                , EMP_WORKING_DAY                                                                              ");
          _sql_period.AppendLine ("                , EMP_GAME_ID                                                                                  ");
          _sql_period.AppendLine ("                , EMP_DENOMINATION                                                                             ");
          _sql_period.AppendLine ("                , EMP_DATETIME                                                                                 ");
          // Unlike LoadDataTablePrevious, the win counts only for rows that are not ignored and
          // whose record type is the hourly type or 99. It is the raw meter difference with no
          // denomination scaling: increments 1000, 300 and 200 give 500.
          _sql_period.AppendLine ("                , (CASE WHEN ((EMP_USER_IGNORED = 0) AND (EMP_RECORD_TYPE IN (@pType1, @pType2)))              ");
          _sql_period.AppendLine ("                          THEN  (EMP_MC_0000_INCREMENT - (EMP_MC_0001_INCREMENT + EMP_MC_0002_INCREMENT) )     ");
          _sql_period.AppendLine ("                          ELSE  0                                                                              ");
          _sql_period.AppendLine ("                   END)  AS  EMP_WIN                                                                           ");
          _sql_period.AppendLine ("                , EMP_MC_0000                                                                                  ");
          _sql_period.AppendLine ("                , EMP_MC_0001                                                                                  ");
          _sql_period.AppendLine ("                , EMP_MC_0002                                                                                  ");
          _sql_period.AppendLine ("                , EMP_RECORD_TYPE                                                                              ");
          _sql_period.AppendLine ("                , EMP_USER_IGNORED                                                                             ");
          _sql_period.AppendLine ("                , EMP_SAS_ACCOUNTING_DENOM                                                                     ");
          _sql_period.AppendLine ("                , EMP_LAST_CREATED_DATETIME                                                                    ");
          _sql_period.AppendLine ("                , EMP_LAST_REPORTED_DATETIME                                                                   ");
          _sql_period.AppendLine ("                , EMP_USER_IGNORED_DATETIME                                                                    ");
          _sql_period.AppendLine ("                , EMP_LAST_UPDATED_USER_ID                                                                     ");
          _sql_period.AppendLine ("                , EMP_LAST_UPDATED_USER_DATETIME                                                               ");
          _sql_period.AppendLine ("                , EMP_STATUS                                                                                   ");
          // Constant false flag column, as in the other load, so every loaded row starts
          // unflagged.
          _sql_period.AppendLine ("                , CAST(0 AS BIT)                              AS  EMP_MODIFIED                                 ");
          _sql_period.AppendLine ("                , EMP_MC_0000_INCREMENT                                                                        ");
          _sql_period.AppendLine ("                , EMP_MC_0001_INCREMENT                                                                        ");
          _sql_period.AppendLine ("                , EMP_MC_0002_INCREMENT                                                                        ");
          // Comes from the LEFT JOIN, so it is NULL when no maximum-value row shares the row's
          // site, terminal and datetime.
          _sql_period.AppendLine ("                , CALCULE_METER_MAX_VALUE.METER_MAX_VALUE                                                      ");
          _sql_period.AppendLine ("      FROM        EGM_METERS_BY_PERIOD                                                                         ");
          // The subquery collapses EGM_METERS_MAX_VALUES to one maximum per site, terminal and
          // datetime. This way the join adds at most one match per period row and does not
          // duplicate it.
          _sql_period.AppendLine (" LEFT JOIN (                                                                                                   ");
          _sql_period.AppendLine ("            SELECT   MAX(EMMV_MAX_VALUE) AS METER_MAX_VALUE                                                    ");
          _sql_period.AppendLine ("                   , EMMV_SITE_ID                                                                              ");
          _sql_period.AppendLine ("                   , EMMV_TERMINAL_ID                                                                          ");
          _sql_period.AppendLine ("                   , EMMV_DATETIME                                                                             ");
          _sql_period.AppendLine ("              FROM   EGM_METERS_MAX_VALUES                                                                     ");
          _sql_period.AppendLine ("             WHERE   EGM_METERS_MAX_VALUES.EMMV_SITE_ID      = @pSiteId                                        ");
          _sql_period.AppendLine ("               AND   EGM_METERS_MAX_VALUES.EMMV_TERMINAL_ID  = @pTerminalId                                    ");
          // @pType3 is bound to the meter-rollover history type, so only rollover maximum values
          // are considered.
          _sql_period.AppendLine ("               AND   EMMV_TYPE = @pType3                                                                       ");
          _sql_period.AppendLine ("          GROUP BY   EMMV_SITE_ID                                                                              ");
          _sql_period.AppendLine ("                   , EMMV_TERMINAL_ID                                                                          ");
          _sql_period.AppendLine ("                   , EMMV_DATETIME                                                                             ");
          _sql_period.AppendLine ("           )  AS  CALCULE_METER_MAX_VALUE                                                                      ");
          // The join requires an exact EMP_DATETIME match. A maximum stored at any other instant
          // is not picked up.
          _sql_period.AppendLine ("               ON   CALCULE_METER_MAX_VALUE.EMMV_SITE_ID      = EMP_SITE_ID                                    ");
          _sql_period.AppendLine ("              AND   CALCULE_METER_MAX_VALUE.EMMV_TERMINAL_ID  = EMP_TERMINAL_ID                                ");
          _sql_period.AppendLine ("              AND   CALCULE_METER_MAX_VALUE.EMMV_DATETIME     = EMP_DATETIME                                   ");
          // Strictly greater than, so this query never returns a row of the day itself.
          _sql_period.AppendLine ("     WHERE        EMP_WORKING_DAY  >  @pWorkingDay                                                             ");
          _sql_period.AppendLine ("       AND        EMP_SITE_ID      =  @pSiteId                                                                 ");
          _sql_period.AppendLine ("       AND        EMP_TERMINAL_ID  =  @pTerminalId                                                             ");
          _sql_period.AppendLine ("       AND        EMP_USER_IGNORED =  0                                                                        ");
          // Ascending order picks the nearest later day, and within it the earliest EMP_DATETIME.
          _sql_period.AppendLine ("  ORDER BY        EMP_WORKING_DAY  ASC                                                                         ");
          _sql_period.AppendLine ("                , EMP_DATETIME     ASC                                                                         ");

          // Same column list and order as _sql_period, including METER_MAX_VALUE. The merge then
          // lines the columns up, and the positions checked by IsDataColumnModified stay valid.
          _sql_provisions.AppendLine ("    SELECT   EMP_SITE_ID                                                                                    ");
          _sql_provisions.AppendLine ("           , EMP_TERMINAL_ID                                                                                ");
          _sql_provisions.AppendLine ("           , EMP_WORKING_DAY                                                                                ");
          _sql_provisions.AppendLine ("           , EMP_GAME_ID                                                                                    ");
          _sql_provisions.AppendLine ("           , EMP_DENOMINATION                                                                               ");
          _sql_provisions.AppendLine ("           , EMP_DATETIME                                                                                   ");
          _sql_provisions.AppendLine ("           , (CASE WHEN ((EMP_USER_IGNORED = 0) AND (EMP_RECORD_TYPE IN (@pType1, @pType2)))                ");
          _sql_provisions.AppendLine ("                     THEN  (EMP_MC_0000_INCREMENT - (EMP_MC_0001_INCREMENT + EMP_MC_0002_INCREMENT) )       ");
          _sql_provisions.AppendLine ("                     ELSE  0                                                                                ");
          _sql_provisions.AppendLine ("              END)  AS  EMP_WIN                                                                             ");
          _sql_provisions.AppendLine ("           , EMP_MC_0000                                                                                    ");
          _sql_provisions.AppendLine ("           , EMP_MC_0001                                                                                    ");
          _sql_provisions.AppendLine ("           , EMP_MC_0002                                                                                    ");
          _sql_provisions.AppendLine ("           , EMP_RECORD_TYPE                                                                                ");
          _sql_provisions.AppendLine ("           , EMP_USER_IGNORED                                                                               ");
          _sql_provisions.AppendLine ("           , EMP_SAS_ACCOUNTING_DENOM                                                                       ");
          _sql_provisions.AppendLine ("           , EMP_LAST_CREATED_DATETIME                                                                      ");
          _sql_provisions.AppendLine ("           , EMP_LAST_REPORTED_DATETIME                                                                     ");
          _sql_provisions.AppendLine ("           , EMP_USER_IGNORED_DATETIME                                                                      ");
          _sql_provisions.AppendLine ("           , EMP_LAST_UPDATED_USER_ID                                                                       ");
          _sql_provisions.AppendLine ("           , EMP_LAST_UPDATED_USER_DATETIME                                                                 ");
          _sql_provisions.AppendLine ("           , EMP_STATUS                                                                                     ");
          _sql_provisions.AppendLine ("           , CAST(0 AS BIT)                              AS  EMP_MODIFIED                                   ");
          _sql_provisions.AppendLine ("           , EMP_MC_0000_INCREMENT                                                                          ");
          _sql_provisions.AppendLine ("           , EMP_MC_0001_INCREMENT                                                                          ");
          _sql_provisions.AppendLine ("           , EMP_MC_0002_INCREMENT                                                                          ");
          _sql_provisions.AppendLine ("           , CALCULE_METER_MAX_VALUE.METER_MAX_VALUE                                                        ");
          _sql_provisions.AppendLine ("      FROM   EGM_METERS_BY_PERIOD                                                                           ");
          _sql_provisions.AppendLine (" LEFT JOIN (                                                                                                ");
          _sql_provisions.AppendLine ("            SELECT   MAX(EMMV_MAX_VALUE) AS METER_MAX_VALUE                                                 ");
          _sql_provisions.AppendLine ("                   , EMMV_SITE_ID                                                                           ");
          _sql_provisions.AppendLine ("                   , EMMV_TERMINAL_ID                                                                       ");
          _sql_provisions.AppendLine ("                   , EMMV_DATETIME                                                                          ");
          _sql_provisions.AppendLine ("              FROM   EGM_METERS_MAX_VALUES                                                                  ");
          _sql_provisions.AppendLine ("             WHERE   EGM_METERS_MAX_VALUES.EMMV_SITE_ID      = @pSiteId                                     ");
          _sql_provisions.AppendLine ("               AND   EGM_METERS_MAX_VALUES.EMMV_TERMINAL_ID  = @pTerminalId                                 ");
          _sql_provisions.AppendLine ("               AND   EMMV_TYPE = @pType3                                                                    ");
          _sql_provisions.AppendLine ("          GROUP BY   EMMV_SITE_ID                                                                           ");
          _sql_provisions.AppendLine ("                   , EMMV_TERMINAL_ID                                                                       ");
          _sql_provisions.AppendLine ("                   , EMMV_DATETIME                                                                          ");
          _sql_provisions.AppendLine ("           )  AS  CALCULE_METER_MAX_VALUE                                                                   ");
          _sql_provisions.AppendLine ("               ON   CALCULE_METER_MAX_VALUE.EMMV_SITE_ID      = EMP_SITE_ID                                 ");
          _sql_provisions.AppendLine ("              AND   CALCULE_METER_MAX_VALUE.EMMV_TERMINAL_ID  = EMP_TERMINAL_ID                             ");
          _sql_provisions.AppendLine ("              AND   CALCULE_METER_MAX_VALUE.EMMV_DATETIME     = EMP_DATETIME                                ");
          _sql_provisions.AppendLine ("     WHERE   EMP_WORKING_DAY  =  @pWorkingDay                                                               ");
          _sql_provisions.AppendLine ("       AND   EMP_SITE_ID      =  @pSiteId                                                                   ");
          _sql_provisions.AppendLine ("       AND   EMP_TERMINAL_ID  =  @pTerminalId                                                               ");
          // Restricts the day's rows to the eight record types bound below, as @pType1 to @pType8.
          // Rows of any other type are not loaded.
          _sql_provisions.AppendLine ("       AND   EMP_RECORD_TYPE  in (@pType1, @pType2, @pType3, @pType4, @pType5, @pType6, @pType7, @pType8)   ");

          // Both reads share the DB_TRX connection and transaction, as in LoadDataTablePrevious.
          using (DB_TRX _db_trx = new DB_TRX (null))
          {
            // The day query runs first here, so the day's rows lead the table and the next-day row
            // is appended after them.
            using (SqlCommand _sql_cmd = new SqlCommand (_sql_provisions.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.Int).Value         = this.WorkingDay;
              _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value             = this.SiteId;
              _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value         = this.TerminalId;
              _sql_cmd.Parameters.Add("@pType1", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_HOURLY;
              // The literal 99 is bound as a record type next to the hourly type. It counts toward
              // the win in the CASE and toward the type filter.
              _sql_cmd.Parameters.Add("@pType2", SqlDbType.Int).Value              = 99;
              // Serves two roles: as a record type in the day filter, and as EMMV_TYPE in the
              // max-value subquery.
              _sql_cmd.Parameters.Add("@pType3", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_ROLLOVER;
              _sql_cmd.Parameters.Add("@pType4", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_GROUP_SAS_ACCOUNT_DENOM_CHANGE;
              _sql_cmd.Parameters.Add("@pType5", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_GROUP_SERVICE_RAM_CLEAR;
              _sql_cmd.Parameters.Add("@pType6", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_GROUP_MACHINE_RAM_CLEAR;
              _sql_cmd.Parameters.Add("@pType7", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_FIRST_TIME;
              _sql_cmd.Parameters.Add("@pType8", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_RESET;
              _sql_cmd.Parameters.Add("@pType9", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_DISCARDED;

              using (SqlDataAdapter _sql_da = new SqlDataAdapter (_sql_cmd))
              {
                // The day's rows fill PeriodItemsDT directly and form the start of the table.
                _sql_da.Fill (this.PeriodItemsDT);
              }
            }

            // This command binds only the parameters its SQL uses: the keys, the two win types and
            // the rollover type for the subquery.
            using (SqlCommand _sql_cmd = new SqlCommand (_sql_period.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.Int).Value         = this.WorkingDay;
              _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value             = this.SiteId;
              _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value         = this.TerminalId;
              _sql_cmd.Parameters.Add("@pType1", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_HOURLY;
              _sql_cmd.Parameters.Add("@pType2", SqlDbType.Int).Value              = 99;
              _sql_cmd.Parameters.Add("@pType3", SqlDbType.Int).Value              = ENUM_SAS_METER_HISTORY.TSMH_METER_ROLLOVER;

              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
              {
                // The single next-day row, if any, goes into a separate table and is merged
                // afterwards, so it lands after the day's rows.
                _sql_da.Fill(_data_table_provisions);

                // Appends the next-day row. The column lists match, so no extra columns are
                // created.
                this.PeriodItemsDT.Merge (_data_table_provisions);

                return true;
              }
            }

          }
        }
      catch (Exception _ex)
        {
          // Logs the three keys, then the exception itself.
          Log.Error ("EGMMeterAdjustmentByPeriod.LoadDataTable -> WorkingDay: " + this.WorkingDay + " - SiteId: " + this.SiteId + " - TerminalId: " + this.TerminalId);
          Log.Exception (_ex);
        }
      // Reached only after a caught exception. PeriodItemsDT may already contain the day's rows at
      // that point.
      return false;
    }

    /// <summary>
    /// Scans the given table, usually an edited copy of loaded rows, and returns true at the first
    /// row that IsDataRowModified accepts. Returns false for an empty table, and also when an
    /// exception is caught and logged, for example on a null argument or a failed cast.
    /// </summary>
    public Boolean IsDataTableModified (DataTable DtModified)
    {
      try
        {
          // Rows in the Deleted state stay in Rows until changes are accepted, so deletions are
          // seen here.
          foreach (DataRow _dr in DtModified.Rows)
          {
            // The table's column count is passed so that each column position of a Modified row is
            // checked.
            if (IsDataRowModified (_dr, DtModified.Columns.Count))
            {
              return true;
            }
          }
        }
      catch (Exception _ex)
        {
          // Any exception ends the scan, and the method reports no modification.
          Log.Error ("EGMMeterAdjustmentByPeriod.IsDataTableModified");
          Log.Exception (_ex);
        }

      return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Decides from the row state alone for added and deleted rows. A Modified row is reported only
    /// if one of the columns that IsDataColumnModified checks actually changed value.
    /// </summary>
    private Boolean IsDataRowModified (DataRow Row, Int32 NumberOfColumns)
    {
      // A null row counts as unchanged.
      if (Row == null)
      {
        return false;
      }

      // Unchanged and Detached rows fall through the switch and return false.
      switch (Row.RowState)
      {
        case DataRowState.Added:
        case DataRowState.Deleted:
          // These cases are always modified rows 
          return true;

        // A Modified state is set whenever a field is assigned, even to its old value, so each
        // column is compared to confirm a real change.
        case DataRowState.Modified:
          // Check the differents columns
          for (int _i = 0; _i <= NumberOfColumns - 1; _i++)
          {
            if (IsDataColumnModified(Row, _i))
            {
              return true;
            }
          }
          // No checked column differed, so the row counts as unchanged despite its Modified state.
          break;
      }

      return false;
    }

    /// <summary>
    /// Compares the current and original versions of one column, chosen by position. The positions
    /// follow the select order used by both load methods: 6 is EMP_WIN, 7 to 9 are the three
    /// meters, 11 is EMP_USER_IGNORED, and 20 to 22 are the three increments. All other columns are
    /// never reported as changed.
    /// </summary>
    private Boolean IsDataColumnModified (DataRow Row, Int32 ColumnIndex)
    {
      if (Row == null)
      {
        return false;
      }

      // A current value of DBNull returns false here, so a column cleared to DBNull is not
      // reported as changed.
      if (Row[ColumnIndex] != System.DBNull.Value)
      {
        // The unboxing casts below need the stored values to be exactly Int64, Boolean or Decimal.
        // Any other type throws, and the exception is caught by IsDataTableModified.
        switch (ColumnIndex)
        {
          /* Int64 */
          case 7:
          case 8:
          case 9:
            // Reading the Original version is valid here because only rows in the Modified state
            // reach this method.
            Int64 _value_int64 = (Int64)Row[ColumnIndex, DataRowVersion.Current];
            // An original DBNull counts as a change, since the current value is known not to be
            // null. For example, EMP_MC_0000 going from 1000 to 1200 returns true.
            return (Row[ColumnIndex, DataRowVersion.Original] == System.DBNull.Value || (Int64)Row[ColumnIndex, DataRowVersion.Original] != _value_int64);

          /* Boolean */
          case 11:
            // The ignored flag is compared as a Boolean. Toggling it from false to true returns
            // true.
            Boolean _value_boolean = (Boolean)Row[ColumnIndex, DataRowVersion.Current];
            return (Row[ColumnIndex, DataRowVersion.Original] == System.DBNull.Value || (Boolean)Row[ColumnIndex, DataRowVersion.Original] != _value_boolean);

          /* Decimal */
          case 6:
          // Decimal comparison uses value equality, so 5.0 and 5.00 count as unchanged.
          case 20:
          case 21:
          case 22:
            // Same rule as the other types: a change in value, or a null original, means modified.
            Decimal _value_decimal = (Decimal)Row[ColumnIndex, DataRowVersion.Current];
            return (Row[ColumnIndex, DataRowVersion.Original] == System.DBNull.Value || (Decimal)Row[ColumnIndex, DataRowVersion.Original] != _value_decimal);

          // Columns not listed above, such as the datetimes, status or METER_MAX_VALUE, are never
          // treated as modified.
          default:
            return false;
        }
      }

      // Reached only when the row is null or the current value is DBNull.
      return false;
    }

    #endregion
 
  }
}
