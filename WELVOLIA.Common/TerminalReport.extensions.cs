/*
 * Keeps an in-memory copy of the terminal catalogue and turns it into column layouts and cell
 * values for terminal reports. A thread started by Init calls Refresh, which opens a DB_TRX and
 * has LoadDBData run one SQL batch and swap the result into m_terminal_data. ForceRefresh wakes
 * that thread early through m_terminals_changed. The lookup methods (GetReportData, the
 * GetReportDataList variants and GetReportDataTable) only read the cached table, matching on
 * terminal id and, at a multisite center, on site id too, using the m_is_center value set by the
 * last load. The GetColumnStyles and NumColumns families describe headers, widths and counts for
 * the same ReportType flags, walking the enum in the same ascending order as the data methods, and
 * until a load returns rows every lookup gives null, an empty list or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using System.Threading;
using System.Data.OleDb;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Static, so the cached table, the center flag, the refresh interval and the refresh event are
  /// shared by every caller in the process; there is no instance state to create or dispose.
  /// </summary>
  public static class TerminalReport
  {
    /// <summary>
    /// Result of the last successful LoadDBData, one row per terminal. It starts as an empty table,
    /// so lookups made before the first load see zero rows and take their early-return paths. It is
    /// replaced as a whole rather than edited in place, so a reader that already holds the old
    /// reference keeps a complete table while the refresh thread installs the new one.
    /// </summary>
    private static DataTable m_terminal_data = new DataTable();
    /// <summary>
    /// Milliseconds the refresh thread waits after a successful load; 3600000 ms is 60 minutes.
    /// TerminalReportThread reads it only when it resets its wait, so a value set through
    /// WaitMiliseconds takes effect after the next successful refresh, not during a wait already
    /// running.
    /// </summary>
    private static int WAIT_REFRESH_TIME = 3600000; // 1 hour by default
    /// <summary>
    /// Set from the GeneralParam MultiSite.IsCenter at each load. It chooses the query shape in
    /// LoadDBData and decides whether lookups add a te_site_id condition to the terminal id filter.
    /// </summary>
    private static bool m_is_center = false;

    /// <summary>
    /// Created signaled, so the refresh thread's first WaitOne returns at once and the cache is
    /// loaded right after Init. As an AutoResetEvent, each release lets one wait through and
    /// resets, so several ForceRefresh calls made before the thread wakes lead to a single reload.
    /// </summary>
    private static AutoResetEvent m_terminals_changed = new AutoResetEvent(true);

    //
    // Constants Columns SQL table terminals
    //
    private const string MAP_COL_TERMINAL_ID = "te_terminal_id";
    /// <summary>
    /// Most names here are column names or SQL aliases of the table built by LoadDBData and of the
    /// tables built by GetReportDataTable, so each must match the SQL text exactly; indexing a
    /// DataRow by an unknown column name throws ArgumentException.
    /// </summary>
    private const string MAP_COL_SITE_ID = "te_site_id";
    private const string MAP_COL_PROVIDER_NAME = "pv_name";
    private const string MAP_COL_VENDOR_NAME = "te_vendor_id";
    private const string MAP_COL_TERMINAL_NAME = "te_name";
    private const string MAP_COL_FLOOR_ID = "te_floor_id";
    private const string MAP_COL_AREA = "ar_name";     // THIS FIELD MUST NOT BE SET AS LOCATION. IT'S USED INTO GetFloorsVIP();
    private const string MAP_COL_BANK = "bk_name";     // THIS FIELD MUST NOT BE SET AS LOCATION. IT'S USED INTO GetFloorsVIP();
    private const string MAP_COL_BK_EXTERNAL_ID = "bk_external_id";  // THIS FIELD MUST NOT BE SET AS LOCATION. IT'S USED INTO GetFloorsVIP();
    private const string MAP_COL_AR_EXTERNAL_ID = "ar_external_id";  // THIS FIELD MUST NOT BE SET AS LOCATION. IT'S USED INTO GetFloorsVIP();
    private const string MAP_COL_AR_SMOKING = "ar_smoking";
    private const string MAP_COL_POSITION = "te_position";
    private const string MAP_COL_ACCOUNT_DENOMINATION = "te_sas_accounting_denom";
    private const string MAP_COL_TERMINAL_ISO_CODE = "te_iso_code";
    /// <summary>
    /// Not selected by the query: GetReportDataTable creates this column itself and fills it from
    /// LocationIDFromExternalsID, using the area and bank external ids, the position and the
    /// smoking flag.
    /// </summary>
    private const string MAP_COL_LOCATION = "location";

    /// <summary>
    /// At a center the query emits these three as the literal 0, since it has no venues join;
    /// elsewhere they come from the venues row reached through the area. The _x lookups unbox
    /// ve_venue_id as int to compare it with DefaultVenueId and ve_venue_type_id as VENUE_TYPE.
    /// </summary>
    private const string MAP_COL_VENUE_ID = "ve_venue_id";
    private const string MAP_COL_EXTERNAL_VENUE_ID = "ve_external_venue_id";
    private const string MAP_COL_VENUE_ACRONYM = "ve_venue_type_id";

    private const string MAP_COL_MODEL_NAME = "pm_model";

    /// <summary>
    /// Both are SQL aliases built from the external venue id, a space and the venue short name:
    /// venue_id_short_name is selected in gaming hall mode, concat_venue only when the site is not
    /// a center.
    /// </summary>
    private const string MAP_COL_VENUE_ID_SHORT_NAME = "venue_id_short_name";
    private const string MAP_COL_VENUE_CONCAT_VENUE = "concat_venue";
    /// <summary>
    /// gt_name is selected only away from a center, through the game_types join restricted to
    /// Resource.LanguageId; the te_ configuration columns below are not listed in the SELECT and
    /// are read from terminals.*.
    /// </summary>
    private const string MAP_COL_CONFIG_GAME_TYPE = "gt_name";
    private const string MAP_COL_CONFIG_CABINET_TYPE = "te_cabinet_type";
    private const string MAP_COL_CONFIG_MAX_BET = "te_max_bet";
    private const string MAP_COL_CONFIG_THEORETICAL_PAYOUT = "te_theoretical_payout";
    private const string MAP_COL_CONFIG_JACKPOT_CONTRIBUTION = "te_jackpot_contribution_pct";
    private const string MAP_COL_CONFIG_NUMBER_OF_LINES = "te_number_lines";

    /// <summary>
    /// These names match no column of the query; they serve only as field names in the
    /// Configuration column styles. The cell values for those columns are read by GetAttributeValue
    /// from ATT_VAL_ columns instead.
    /// </summary>
    private const string MAP_COL_CONFIG_CLASS_TYPE = "MAP_COL_CONFIG_CLASS_TYPE";
    private const string MAP_COL_CONFIG_GAME_DESCRIPTION = "MAP_COL_CONFIG_GAME_DESCRIPTION";

    private const string MAP_COL_CONFIG_NUMBER_OF_REELS = "MAP_COL_CONFIG_NUMBER_OF_REELS";
    private const string MAP_COL_CONFIG_PROGRESSIVE_TYPE = "MAP_COL_CONFIG_PROGRESSIVE_TYPE";
    private const string MAP_COL_CONFIG_WAP = "MAP_COL_CONFIG_WAP";


    /// <summary>
    /// Aliases produced by LoadDBData: inscription only in gaming hall mode at a non-center site,
    /// machine_id_name (from te_machine_id) at any non-center site.
    /// </summary>
    private const string MAP_COL_EGM_INSCRIPTION = "inscription";
    private const string MAP_COL_EGM_MACHINEIDNANE = "machine_id_name";


    //
    // Constants for the size of the columns.
    //
    private const int WIDTH_COL_PROVIDER = 2000;
    private const int WIDTH_COL_VENDOR = 2200;
    private const int WIDTH_COL_TERMINAL = 2200;
    private const int WIDTH_COL_FLOOR = 1300;
    /// <summary>
    /// Used for the gaming hall venue column in the _x layouts and for the venue column the plain
    /// Location section shows in gaming hall mode.
    /// </summary>
    private const int WIDTH_COL_VENUE = 2700;
    private const int WIDTH_COL_LOCATION = 2000;
    private const int WIDTH_COL_AREA = 1900;
    private const int WIDTH_COL_BANK = 1400;
    private const int WIDTH_COL_POSITION = 1000;

    private const int WIDTH_COL_ACCOUNT_DENOMINATION = 2300;
    private const int WIDTH_COL_MODEL = 2000;

    private const int WIDTH_COL_CONFIG_CATALOG = 2400;
    private const int WIDTH_COL_CONFIG_PORCENTAGE = 2200;
    private const int WIDTH_COL_CONFIG_JACKPOT_CONTRIBUTION = 2600;
    /// <summary>
    /// Shared by several configuration columns: max bet, number of lines, number of reels,
    /// progressive type, WAP and model all get this width.
    /// </summary>
    private const int WIDTH_COL_CONFIG_AMOUNT = 2000;
    /// <summary>
    /// Venue id and acronym widths, applied only outside gaming hall mode and only when venues are
    /// enabled; otherwise those two columns are listed with width 0.
    /// </summary>
    private const int WIDTH_COL_VENUE_ID = 1500;
    private const int WIDTH_COL_VENUE_ACRONYM = 550;
    private const int WIDTH_COL_VENUE_NAME = 2700;
    /// <summary>
    /// A width of 0, given to the operator and machine id columns of GetColumnStyles and to the
    /// venue acronym column in gaming hall mode.
    /// </summary>
    private const int WIDTH_COL_OPERATOR = 0;

    /// <summary>
    /// Constants for number columns displayed in each section
    /// </summary>
    private const int NUM_COLUMNS_PROVIDER = 4;
    private const int NUM_COLUMNS_PROVIDER_X = 6; // for version x, 2 columns ware replaced by Vendor, Venue, venue_acronym 
    /// <summary>
    /// Equals 8; nearly every ColumnSettings entry passes it as its last argument, and the account
    /// denomination entries pass it minus 2, that is 6. NumColumns_x_advanced adds it for a
    /// Provider section.
    /// </summary>
    private const int NUM_COLUMNS_PROVIDER_X_advanced = NUM_COLUMNS_PROVIDER_X + 2;
    /// <summary>
    /// Section sizes summed by the NumColumns methods. A Location count of 5 matches the five
    /// values GetReportDataList adds in gaming hall mode (venue, location, area, bank, position);
    /// NumColumns subtracts one when that mode is off.
    /// </summary>
    private const int NUM_COLUMNS_LOCATION = 5;
    private const int NUM_COLUMNS_INFORMATION = 5;
    /// <summary>
    /// Twelve, the number of Configuration values GetReportDataList adds and the number of
    /// Configuration styles GetColumnStyles lists.
    /// </summary>
    private const int NUM_COLUMNS_CONFIGURATION = 12;

    /// <summary>
    /// Shown in place of an accounting denomination that is NULL, zero or negative.
    /// </summary>
    private const string AUDIT_NONE_STRING = "---";

    //------------------------------------------------------------------------------
    // PURPOSE: Load the data from DB.
    //
    //  PARAMS:
    //      - INPUT:
    //           - DB_TRX: Transaction of DB connection.
    //      - OUTPUT:
    //           - DataTable containing the data read from db with the correct columns names (MAP_COL_* constants)
    // RETURNS:
    //      true: Load correctly
    //      false: Error while executing the SQL or Multisite is decentralized
    //
    private static Boolean LoadDBData(SqlTransaction Trx)
    {
      // Read before the SQL text is built, so the query shape follows the current setting. A
      // failed load still updates the flag while the previous table stays cached.
      m_is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter");
      try
      {
        StringBuilder _sb = new StringBuilder();

        // At a center the batch is a single SELECT; a non-center site first runs a stored
        // procedure that is handed the name of the global temporary table the SELECT later joins
        // as ATTR.
        if (m_is_center)
        {
          _sb.AppendLine("    SELECT   terminals.*, pv_name, bk_name, bk_area_id, ar_name, ar_external_id, bk_external_id, ar_smoking, pm_model ");
        }
        else
        {
          _sb.AppendLine("    DECLARE   @pTable varchar(300)                       ");
          _sb.AppendLine("        SET   @pTable = '##TerminalCatalogData'          ");
          _sb.AppendLine("    EXECUTE   [dbo].[sp_GetTerminalCatalogData] @pTable  ");

          _sb.AppendLine("    SELECT   terminals.*, pv_name, bk_name, bk_area_id, ar_name, ar_external_id, bk_external_id, ar_smoking, pm_model ");
        }
        // Correlated subquery giving the name of the terminal whose id equals this terminal's
        // te_server_id, or NULL when no such terminal exists.
        _sb.AppendLine("           , (select srv.te_name from terminals srv where srv.te_terminal_id = terminals.te_server_id) as te_server_name ");
        if (m_is_center)
        {
          // The center query has no venues join, so it emits constant zeros under the venue column
          // names; readers that index those names still find an int value there.
          _sb.AppendLine("           , 0 ve_venue_id, 0 ve_external_venue_id, 0 ve_venue_type_id ");
        }
        else
        {
          // ISNULL on both parts keeps concat_venue from becoming NULL when the terminal has no
          // venue.
          _sb.AppendLine("           , ve_venue_id, ve_external_venue_id, ve_venue_type_id, CAST (ISNULL(VE_EXTERNAL_VENUE_ID, '') as nvarchar) + ' ' + ISNULL(VE_SHORTNAME, '') AS concat_venue ");

          // The venue_operator join further down is guarded by the same check, so this alias and
          // the join it reads are added or omitted together.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
          {
            _sb.AppendLine("           ,ISNULL(venueOperator.vo_inscription, '') AS inscription  ");
          }

          _sb.AppendLine("           , te_machine_id AS machine_id_name  ");
          // ATTR.* adds whatever columns the temporary table holds; GetAttributeValue reads
          // ATT_VAL_<n> columns only when they are present, and returns an empty string otherwise.
          _sb.AppendLine("           ,  gt_name, ATTR.*  ");
        }

        // Checked apart from the center branch, so this alias is appended whenever gaming hall
        // mode is on; the _x lookups show it as the venue cell in that mode.
        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
        {
          _sb.AppendLine("           , ISNULL(VE_EXTERNAL_VENUE_ID,'') + ' ' + ISNULL(VE_SHORTNAME,'') as venue_id_short_name ");
        }

        _sb.AppendLine("      FROM   terminals                                          ");
        // Every join is a LEFT JOIN, so a terminal with no provider, bank, area or model still
        // yields one row with NULLs there. At a center the extra conditions pick providers with
        // site 0 and match banks and areas on the terminal's own site.
        _sb.AppendLine(" LEFT JOIN   providers  ON te_prov_id = pv_id                   " + (m_is_center ? " AND pv_site_id = 0 " : ""));
        _sb.AppendLine(" LEFT JOIN   banks      ON te_bank_id = bk_bank_id              " + (m_is_center ? " AND bk_site_id = te_site_id " : ""));
        _sb.AppendLine(" LEFT JOIN   areas      ON bk_area_id = ar_area_id              " + (m_is_center ? " AND bk_site_id = ar_site_id " : ""));
        _sb.AppendLine(" LEFT JOIN   provider_models ON te_model_id = pm_model_id       ");
        // Venue, game type, operator and attribute joins exist only away from a center, which is
        // why the columns they feed are absent from a center's cached table.
        if (!m_is_center)
        {
          _sb.AppendLine(" LEFT JOIN   venues      ON ve_venue_id = ar_venue_id ");

          // Resource.LanguageId is appended as text, so only game type names in the current
          // resource language are joined; a terminal with no name in that language gets a NULL
          // gt_name.
          _sb.AppendLine(" LEFT JOIN   game_types  ON te_game_type = gt_game_type and gt_language_id = " + Resource.LanguageId);
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
          {
            _sb.AppendLine(" LEFT JOIN venue_operator venueOperator  ");
            _sb.AppendLine("ON te_venue_operator_id = venueOperator.vo_id");
          }

          // Joins the attribute rows by terminal id. The DROP that follows runs in the same batch,
          // after the SELECT, so the temporary table does not outlive this command when the batch
          // completes.
          _sb.AppendLine(" LEFT JOIN   ##TerminalCatalogData ATTR On ATTR.ATT_TERMINAL_ID = TE_TERMINAL_ID       ");

          _sb.AppendLine("Drop Table ##TerminalCatalogData    ");
        }
        // The command runs on the transaction's own connection and is enlisted in it, as
        // SqlCommand requires when a transaction is open on that connection.
        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_command))
          {
            // Fill DataTable
            DataTable _terminals = new DataTable();
            // Fill leaves an already open connection open and loads the SELECT's rows into a fresh
            // table.
            _sql_adapter.Fill(_terminals);
            // Assigned only after Fill returns, so a failing query never leaves the cache half
            // filled; readers see either the old table or the complete new one.
            m_terminal_data = _terminals;
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        // Any SQL or mapping error is logged and reported as false; the previous table stays
        // cached and the refresh thread retries after 10 seconds.
        Log.Exception(_ex);
      }
      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Load the report data table.
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      true if it was successful
    private static Boolean Refresh()
    {
      // Starts as false so a failed load is reported as such to the refresh loop.
      Boolean _success;

      _success = false;

      // DB_TRX supplies the open connection and transaction and is disposed as soon as LoadDBData
      // returns; LoadDBData's result is passed straight back.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        _success = LoadDBData(_db_trx.SqlTransaction);
      }

      return _success;
    } // Refresh

    //------------------------------------------------------------------------------
    // PURPOSE: Existing threads that control report updates.
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    private static void TerminalReportThread()
    {
      // Runs without end on the thread started by Init. Each pass waits on m_terminals_changed for
      // up to _wait_hint ms, woken either by ForceRefresh or by timeout, then tries a reload:
      // every 500 ms while the database is not ready, 10 s after a failed load or an exception,
      // and WAIT_REFRESH_TIME after a success.
      Int32 _wait_hint;

      _wait_hint = WAIT_REFRESH_TIME;

      while (true)
      {
        try
        {
          // The return value is not checked: a signal and a timeout both lead to the same reload
          // attempt.
          m_terminals_changed.WaitOne(_wait_hint);

          // Skips the load without logging until WGDB reports an initialised, open connection,
          // polling every half second.
          if (!WGDB.Initialized || WGDB.ConnectionState != ConnectionState.Open)
          {
            _wait_hint = 500;

            continue;
          }

          // A false result means LoadDBData already logged the exception; this adds a warning and
          // shortens the next wait to 10 seconds.
          if (!Refresh())
          {
            _wait_hint = 10000; // 10 seconds
            Log.Warning("Refresh TerminalReport failed!");
            continue;
          }

          // The interval is read here, so a new WaitMiliseconds value is first used after this
          // successful load.
          _wait_hint = WAIT_REFRESH_TIME; // One hour
        }
        catch (Exception _ex)
        {
          // Exceptions from the wait, from DB_TRX or from Refresh are logged and the loop carries
          // on, so the thread ends only with the process.
          Log.Exception(_ex);
          _wait_hint = 10000; // 10 seconds
        }
      }  // while (true)
    } // TerminalReportThread

    //------------------------------------------------------------------------------
    // PURPOSE: Property to change the time of rupdate table
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    public static int WaitMiliseconds
    {
      // Any int is accepted. WaitOne treats -1 as an infinite wait and throws on other negative
      // values, which the loop's catch turns into a 10 second retry.
      get { return TerminalReport.WAIT_REFRESH_TIME; }
      set { TerminalReport.WAIT_REFRESH_TIME = value; }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Initializes the condition to create the thread that refresh the report.
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    // 
    public static Boolean Init()
    {
      // Each call starts another refresh loop. A new Thread is a foreground thread by default, so
      // this endless loop keeps the process running. With two loops on the same AutoResetEvent,
      // each ForceRefresh wakes only one of them.
      Thread _thread;

      try
      {
        // Crea thread
        _thread = new Thread(TerminalReportThread);
        _thread.Start();
        return true;
      }
      catch (Exception)
      {
        // False only when creating or starting the thread throws; a successful start says nothing
        // about whether the first load will succeed.
        return false;
      } // try-catch 
    } // Init

    //------------------------------------------------------------------------------
    // PURPOSE: Event to force an update table
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //    
    public static void ForceRefresh()
    {
      // Only signals the event; the reload happens later on the refresh thread, so data read right
      // after this call may still come from the old table.
      m_terminals_changed.Set();
    } // ForceRefresh

    //------------------------------------------------------------------------------
    // PURPOSE: Get the column styles collection to a report
    //
    //  PARAMS:
    //      - INPUT:
    //          - Type: ReportType
    //
    //      - OUTPUT:
    //          - A collection of ColumnSettings for the type of report selected.
    //
    // RETURNS:
    //    
    public static List<ColumnSettings> GetColumnStyles(ReportType Type)
    {
      // Builds the header list for the plain report. For each ReportType flag set in Type, in the
      // ascending order Enum.GetValues returns, it appends that section's ColumnSettings: width,
      // two header texts, alignment, source column name, ReportColumn, key string and a count.
      List<ColumnSettings> _styles;

      _styles = new List<ColumnSettings>();

      foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
      {
        // A flag counts as selected when all its bits are in Type; values not selected map to None
        // and reach the default branch. A value with no bits passes the test for every Type and
        // also ends in the default branch unless it has a case.
        switch ((Type & _type) == _type ? _type : ReportType.None)
        {
          case ReportType.Provider:
            // Provider section: provider, vendor, terminal, floor and denomination, plus operator
            // and machine id in gaming hall mode, seven columns then. The terminal entry takes its
            // second header from a separate resource.
            _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GetReportColumnName(ReportColumn.Provider), GetReportColumnName(ReportColumn.Provider), ColumnAlign.LeftCenter, MAP_COL_PROVIDER_NAME, ReportColumn.Provider, "PROVIDER_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_VENDOR, GetReportColumnName(ReportColumn.Vendor), GetReportColumnName(ReportColumn.Vendor), ColumnAlign.LeftCenter, MAP_COL_VENDOR_NAME, ReportColumn.Vendor, "VENDOR_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_TERMINAL, GetReportColumnName(ReportColumn.Terminal), Resource.String("STR_TERMINAL_REPORT_NAME"), ColumnAlign.LeftCenter, MAP_COL_TERMINAL_NAME, ReportColumn.Terminal, "TERMINAL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_FLOOR, GetReportColumnName(ReportColumn.Floor), GetReportColumnName(ReportColumn.Floor), ColumnAlign.LeftCenter, MAP_COL_FLOOR_ID, ReportColumn.Floor, "FLOOR_ID", NUM_COLUMNS_PROVIDER_X_advanced));
            // The denomination entry passes the count minus 2, that is 6, where the others pass 8.
            _styles.Add(new ColumnSettings(WIDTH_COL_ACCOUNT_DENOMINATION, GetReportColumnName(ReportColumn.AccountDenomination), GetReportColumnName(ReportColumn.AccountDenomination), ColumnAlign.RightCenter, MAP_COL_ACCOUNT_DENOMINATION, ReportColumn.AccountDenomination, "ACCOUNT_DENOMINATION", NUM_COLUMNS_PROVIDER_X_advanced - 2));

            if (Misc.IsGamingHallModeEnabled())
            {
              // Operator and machine id map to the inscription and machine_id_name aliases, use
              // those aliases as their key strings and have width 0.
              _styles.Add(new ColumnSettings(WIDTH_COL_OPERATOR, GetReportColumnName(ReportColumn.Operator), GetReportColumnName(ReportColumn.Operator), ColumnAlign.RightCenter, MAP_COL_EGM_INSCRIPTION, ReportColumn.Operator, MAP_COL_EGM_INSCRIPTION, NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WIDTH_COL_OPERATOR, GetReportColumnName(ReportColumn.MachineIdName), GetReportColumnName(ReportColumn.MachineIdName), ColumnAlign.RightCenter, MAP_COL_EGM_MACHINEIDNANE, ReportColumn.MachineIdName, MAP_COL_EGM_MACHINEIDNANE, NUM_COLUMNS_PROVIDER_X_advanced));
            }
            break;
          // Information section: provider, model, vendor, terminal, floor and denomination, in the
          // order GetReportDataList adds those values.
          case ReportType.Information:
            _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GetReportColumnName(ReportColumn.Provider), GetReportColumnName(ReportColumn.Provider), ColumnAlign.LeftCenter, MAP_COL_PROVIDER_NAME, ReportColumn.Provider, "PROVIDER_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_MODEL, GetReportColumnName(ReportColumn.Model), GetReportColumnName(ReportColumn.Model), ColumnAlign.LeftCenter, MAP_COL_MODEL_NAME, ReportColumn.Model, "MODEL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_VENDOR, GetReportColumnName(ReportColumn.Vendor), GetReportColumnName(ReportColumn.Vendor), ColumnAlign.LeftCenter, MAP_COL_VENDOR_NAME, ReportColumn.Vendor, "VENDOR_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_TERMINAL, GetReportColumnName(ReportColumn.Terminal), Resource.String("STR_TERMINAL_REPORT_NAME"), ColumnAlign.LeftCenter, MAP_COL_TERMINAL_NAME, ReportColumn.Terminal, "TERMINAL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_FLOOR, GetReportColumnName(ReportColumn.Floor), GetReportColumnName(ReportColumn.Floor), ColumnAlign.LeftCenter, MAP_COL_FLOOR_ID, ReportColumn.Floor, "FLOOR_ID", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_ACCOUNT_DENOMINATION, GetReportColumnName(ReportColumn.AccountDenomination), GetReportColumnName(ReportColumn.AccountDenomination), ColumnAlign.RightCenter, MAP_COL_ACCOUNT_DENOMINATION, ReportColumn.AccountDenomination, "ACCOUNT_DENOMINATION", NUM_COLUMNS_PROVIDER_X_advanced - 2));
            break;
          case ReportType.Location:
            // The venue column comes first and only in gaming hall mode, matching the value order
            // of GetReportDataList's Location case.
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
              _styles.Add(new ColumnSettings(WIDTH_COL_VENUE, GetReportColumnName(ReportColumn.Venue), GetReportColumnName(ReportColumn.Venue), ColumnAlign.LeftCenter, MAP_COL_VENUE_CONCAT_VENUE, ReportColumn.Venue, "VENUE_CONCAT_VENUE", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_LOCATION, GetReportColumnName(ReportColumn.Location), GetReportColumnName(ReportColumn.Location), ColumnAlign.LeftCenter, MAP_COL_LOCATION, ReportColumn.Location, "LOCATION", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_AREA, GetReportColumnName(ReportColumn.Area), GetReportColumnName(ReportColumn.Area), ColumnAlign.LeftCenter, MAP_COL_AREA, ReportColumn.Area, "AREA", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_BANK, GetReportColumnName(ReportColumn.Bank), GetReportColumnName(ReportColumn.Bank), ColumnAlign.LeftCenter, MAP_COL_BANK, ReportColumn.Bank, "BANK", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_POSITION, GetReportColumnName(ReportColumn.Position), GetReportColumnName(ReportColumn.Position), ColumnAlign.RightCenter, MAP_COL_POSITION, ReportColumn.Position, "POSITION", NUM_COLUMNS_PROVIDER_X_advanced));

            break;
          case ReportType.Configuration:
            // Twelve columns in the order GetReportDataList adds its twelve Configuration values.
            // Class type, game description, number of reels, progressive type and WAP use map
            // names that are not query columns.
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_CATALOG, GetReportColumnName(ReportColumn.GameType), GetReportColumnName(ReportColumn.GameType), ColumnAlign.Left, MAP_COL_CONFIG_GAME_TYPE, ReportColumn.GameType, "GAME_TYPE", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_CATALOG, GetReportColumnName(ReportColumn.ClassType), GetReportColumnName(ReportColumn.ClassType), ColumnAlign.Left, MAP_COL_CONFIG_CLASS_TYPE, ReportColumn.ClassType, "CLASS_TYPE", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_CATALOG, GetReportColumnName(ReportColumn.GameDescription), GetReportColumnName(ReportColumn.GameDescription), ColumnAlign.Left, MAP_COL_CONFIG_GAME_DESCRIPTION, ReportColumn.GameDescription, "GAME_DESCRIPTION", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_CATALOG, GetReportColumnName(ReportColumn.CabinetType), GetReportColumnName(ReportColumn.CabinetType), ColumnAlign.Left, MAP_COL_CONFIG_CABINET_TYPE, ReportColumn.CabinetType, "CABINET_TYPE", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_AMOUNT, GetReportColumnName(ReportColumn.MaxBet), GetReportColumnName(ReportColumn.MaxBet), ColumnAlign.Right, MAP_COL_CONFIG_MAX_BET, ReportColumn.MaxBet, "MAX_BET", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_PORCENTAGE, GetReportColumnName(ReportColumn.TheoreticalPayout), GetReportColumnName(ReportColumn.TheoreticalPayout), ColumnAlign.Right, MAP_COL_CONFIG_THEORETICAL_PAYOUT, ReportColumn.TheoreticalPayout, "THEORETICAL_PAYOUT", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_JACKPOT_CONTRIBUTION, GetReportColumnName(ReportColumn.JackpotContribution), GetReportColumnName(ReportColumn.JackpotContribution), ColumnAlign.Right, MAP_COL_CONFIG_JACKPOT_CONTRIBUTION, ReportColumn.JackpotContribution, "JACKPOT_CONTRIBUTION", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_AMOUNT, GetReportColumnName(ReportColumn.NumberOfLines), GetReportColumnName(ReportColumn.NumberOfLines), ColumnAlign.Right, MAP_COL_CONFIG_NUMBER_OF_LINES, ReportColumn.NumberOfLines, "NUMBER_OF_LINES", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_AMOUNT, GetReportColumnName(ReportColumn.NumberOfReels), GetReportColumnName(ReportColumn.NumberOfReels), ColumnAlign.Right, MAP_COL_CONFIG_NUMBER_OF_REELS, ReportColumn.NumberOfReels, "NUMBER_OF_REELS", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_AMOUNT, GetReportColumnName(ReportColumn.ProgressiveType), GetReportColumnName(ReportColumn.ProgressiveType), ColumnAlign.Left, MAP_COL_CONFIG_PROGRESSIVE_TYPE, ReportColumn.ProgressiveType, "PROGRESSIVE_TYPE", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_AMOUNT, GetReportColumnName(ReportColumn.Wap), GetReportColumnName(ReportColumn.Wap), ColumnAlign.Center, MAP_COL_CONFIG_WAP, ReportColumn.Wap, "WAP", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_CONFIG_AMOUNT, GetReportColumnName(ReportColumn.Model), GetReportColumnName(ReportColumn.Model), ColumnAlign.Center, MAP_COL_MODEL_NAME, ReportColumn.Model, "MODEL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));

            break;
          default:
            break;
        }
      }

      return _styles;
    } // GetColumnStyles

    //------------------------------------------------------------------------------
    // PURPOSE: Get the column styles collection to a report
    //
    //  PARAMS:
    //      - INPUT:
    //          - Type: ReportType
    //
    //      - OUTPUT:
    //          - A collection of ColumnSettings for the type of report selected.
    //
    // RETURNS:
    //    
    public static List<ColumnSettings> GetColumnStyles_x(ReportType Type)
    {
      // Same walk as GetColumnStyles for the _x layout, which has no Configuration case. Provider
      // and Information both insert a venue id and a venue acronym column between the terminal and
      // floor columns.
      List<ColumnSettings> _styles;

      _styles = new List<ColumnSettings>();

      foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
      {
        switch ((Type & _type) == _type ? _type : ReportType.None)
        {
          case ReportType.Provider:
            _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GetReportColumnName(ReportColumn.Provider), GetReportColumnName(ReportColumn.Provider), ColumnAlign.LeftCenter, MAP_COL_PROVIDER_NAME, ReportColumn.Provider, "PROVIDER_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_VENDOR, GetReportColumnName(ReportColumn.Vendor), GetReportColumnName(ReportColumn.Vendor), ColumnAlign.LeftCenter, MAP_COL_VENDOR_NAME, ReportColumn.Vendor, "VENDOR_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_TERMINAL, GetReportColumnName(ReportColumn.Terminal), Resource.String("STR_TERMINAL_REPORT_NAME"), ColumnAlign.LeftCenter, MAP_COL_TERMINAL_NAME, ReportColumn.Terminal, "TERMINAL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            // In gaming hall mode the venue column gets the gaming hall venue header and full
            // width while the acronym column gets width 0. Otherwise both use VenueId headers and
            // get width 0 unless venues are enabled, so they stay in the list but take no width.
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
            {
              _styles.Add(new ColumnSettings(WIDTH_COL_VENUE, Resource.String("STR_GAMING_HALL_VENUE"), Resource.String("STR_GAMING_HALL_VENUE"), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WIDTH_COL_OPERATOR, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            else
            {
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ID : 0, GetReportColumnName(ReportColumn.VenueId), GetReportColumnName(ReportColumn.VenueId), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ACRONYM : 0, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            _styles.Add(new ColumnSettings(WIDTH_COL_FLOOR, GetReportColumnName(ReportColumn.Floor), GetReportColumnName(ReportColumn.Floor), ColumnAlign.LeftCenter, MAP_COL_FLOOR_ID, ReportColumn.Floor, "FLOOR_ID", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_ACCOUNT_DENOMINATION, GetReportColumnName(ReportColumn.AccountDenomination), GetReportColumnName(ReportColumn.AccountDenomination), ColumnAlign.RightCenter, MAP_COL_ACCOUNT_DENOMINATION, ReportColumn.AccountDenomination, "ACCOUNT_DENOMINATION", NUM_COLUMNS_PROVIDER_X_advanced - 2));
            break;
          // Information here is provider, model, vendor, terminal, venue id, venue acronym, floor
          // and denomination, eight columns, the order GetReportDataList_x adds its values.
          case ReportType.Information:
            _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GetReportColumnName(ReportColumn.Provider), GetReportColumnName(ReportColumn.Provider), ColumnAlign.LeftCenter, MAP_COL_PROVIDER_NAME, ReportColumn.Provider, "PROVIDER_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_MODEL, GetReportColumnName(ReportColumn.Model), GetReportColumnName(ReportColumn.Model), ColumnAlign.LeftCenter, MAP_COL_MODEL_NAME, ReportColumn.Model, "MODEL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_VENDOR, GetReportColumnName(ReportColumn.Vendor), GetReportColumnName(ReportColumn.Vendor), ColumnAlign.LeftCenter, MAP_COL_VENDOR_NAME, ReportColumn.Vendor, "VENDOR_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_TERMINAL, GetReportColumnName(ReportColumn.Terminal), Resource.String("STR_TERMINAL_REPORT_NAME"), ColumnAlign.LeftCenter, MAP_COL_TERMINAL_NAME, ReportColumn.Terminal, "TERMINAL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
            {
              _styles.Add(new ColumnSettings(WIDTH_COL_VENUE, Resource.String("STR_GAMING_HALL_VENUE"), Resource.String("STR_GAMING_HALL_VENUE"), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WIDTH_COL_OPERATOR, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            else
            {
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ID : 0, GetReportColumnName(ReportColumn.VenueId), GetReportColumnName(ReportColumn.VenueId), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ACRONYM : 0, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            _styles.Add(new ColumnSettings(WIDTH_COL_FLOOR, GetReportColumnName(ReportColumn.Floor), GetReportColumnName(ReportColumn.Floor), ColumnAlign.LeftCenter, MAP_COL_FLOOR_ID, ReportColumn.Floor, "FLOOR_ID", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_ACCOUNT_DENOMINATION, GetReportColumnName(ReportColumn.AccountDenomination), GetReportColumnName(ReportColumn.AccountDenomination), ColumnAlign.RightCenter, MAP_COL_ACCOUNT_DENOMINATION, ReportColumn.AccountDenomination, "ACCOUNT_DENOMINATION", NUM_COLUMNS_PROVIDER_X_advanced - 2));
            break;
          // Location in the _x layout has no venue column in any mode: location, area, bank and
          // position.
          case ReportType.Location:
            _styles.Add(new ColumnSettings(WIDTH_COL_LOCATION, GetReportColumnName(ReportColumn.Location), GetReportColumnName(ReportColumn.Location), ColumnAlign.LeftCenter, MAP_COL_LOCATION, ReportColumn.Location, "LOCATION", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_AREA, GetReportColumnName(ReportColumn.Area), GetReportColumnName(ReportColumn.Area), ColumnAlign.LeftCenter, MAP_COL_AREA, ReportColumn.Area, "AREA", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_BANK, GetReportColumnName(ReportColumn.Bank), GetReportColumnName(ReportColumn.Bank), ColumnAlign.LeftCenter, MAP_COL_BANK, ReportColumn.Bank, "BANK", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_POSITION, GetReportColumnName(ReportColumn.Position), GetReportColumnName(ReportColumn.Position), ColumnAlign.RightCenter, MAP_COL_POSITION, ReportColumn.Position, "POSITION", NUM_COLUMNS_PROVIDER_X_advanced));
            break;
          default:
            break;
        }
      }

      return _styles;
    } // GetColumnStyles_x

    /// <summary>
    /// Layout of the advanced report, like GetColumnStyles_x except in the Provider section. With
    /// gaming hall mode on that section has nine columns, starting with the operator inscription
    /// and adding a machine id column after the terminal; otherwise it has seven.
    /// </summary>
    public static List<ColumnSettings> GetColumnStyles_x_advandced(ReportType Type)
    {
      List<ColumnSettings> _styles;

      _styles = new List<ColumnSettings>();

      foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
      {
        switch ((Type & _type) == _type ? _type : ReportType.None)
        {
          case ReportType.Provider:

            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
            {
              // The header is the STR_COMPANY_A text with every uppercase 'A' character replaced
              // by a space.
              _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, Resource.String("STR_COMPANY_A").Replace('A', ' '), Resource.String("STR_COMPANY_A").Replace('A', ' '), ColumnAlign.LeftCenter, MAP_COL_EGM_INSCRIPTION, ReportColumn.Operator, MAP_COL_EGM_INSCRIPTION, NUM_COLUMNS_PROVIDER_X_advanced));
            }

            _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GetReportColumnName(ReportColumn.Provider), GetReportColumnName(ReportColumn.Provider), ColumnAlign.LeftCenter, MAP_COL_PROVIDER_NAME, ReportColumn.Provider, "PROVIDER_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_VENDOR, GetReportColumnName(ReportColumn.Vendor), GetReportColumnName(ReportColumn.Vendor), ColumnAlign.LeftCenter, MAP_COL_VENDOR_NAME, ReportColumn.Vendor, "VENDOR_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_TERMINAL, GetReportColumnName(ReportColumn.Terminal), Resource.String("STR_TERMINAL_REPORT_NAME"), ColumnAlign.LeftCenter, MAP_COL_TERMINAL_NAME, ReportColumn.Terminal, "TERMINAL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
            {
              // The header comes from the GeneralParam EGM.MachineId.Name with an empty default,
              // so when that parameter is unset this column has an empty header.
              _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GeneralParam.GetString("EGM", "MachineId.Name", ""), GeneralParam.GetString("EGM", "MachineId.Name", ""), ColumnAlign.LeftCenter, MAP_COL_EGM_MACHINEIDNANE, ReportColumn.MachineIdName, MAP_COL_EGM_MACHINEIDNANE, NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WIDTH_COL_VENUE, Resource.String("STR_GAMING_HALL_VENUE"), Resource.String("STR_GAMING_HALL_VENUE"), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WIDTH_COL_OPERATOR, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            else
            {
              // Outside gaming hall mode the venue id and acronym columns follow the same width
              // rule as in GetColumnStyles_x.
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ID : 0, GetReportColumnName(ReportColumn.VenueId), GetReportColumnName(ReportColumn.VenueId), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ACRONYM : 0, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            _styles.Add(new ColumnSettings(WIDTH_COL_FLOOR, GetReportColumnName(ReportColumn.Floor), GetReportColumnName(ReportColumn.Floor), ColumnAlign.LeftCenter, MAP_COL_FLOOR_ID, ReportColumn.Floor, "FLOOR_ID", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_ACCOUNT_DENOMINATION, GetReportColumnName(ReportColumn.AccountDenomination), GetReportColumnName(ReportColumn.AccountDenomination), ColumnAlign.RightCenter, MAP_COL_ACCOUNT_DENOMINATION, ReportColumn.AccountDenomination, "ACCOUNT_DENOMINATION", NUM_COLUMNS_PROVIDER_X_advanced - 2));
            break;
          case ReportType.Information:
            _styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GetReportColumnName(ReportColumn.Provider), GetReportColumnName(ReportColumn.Provider), ColumnAlign.LeftCenter, MAP_COL_PROVIDER_NAME, ReportColumn.Provider, "PROVIDER_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_MODEL, GetReportColumnName(ReportColumn.Model), GetReportColumnName(ReportColumn.Model), ColumnAlign.LeftCenter, MAP_COL_MODEL_NAME, ReportColumn.Model, "MODEL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_VENDOR, GetReportColumnName(ReportColumn.Vendor), GetReportColumnName(ReportColumn.Vendor), ColumnAlign.LeftCenter, MAP_COL_VENDOR_NAME, ReportColumn.Vendor, "VENDOR_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_TERMINAL, GetReportColumnName(ReportColumn.Terminal), Resource.String("STR_TERMINAL_REPORT_NAME"), ColumnAlign.LeftCenter, MAP_COL_TERMINAL_NAME, ReportColumn.Terminal, "TERMINAL_NAME", NUM_COLUMNS_PROVIDER_X_advanced));
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
            {
              _styles.Add(new ColumnSettings(WIDTH_COL_VENUE, Resource.String("STR_GAMING_HALL_VENUE"), Resource.String("STR_GAMING_HALL_VENUE"), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WIDTH_COL_OPERATOR, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            else
            {
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ID : 0, GetReportColumnName(ReportColumn.VenueId), GetReportColumnName(ReportColumn.VenueId), ColumnAlign.LeftCenter, MAP_COL_EXTERNAL_VENUE_ID, ReportColumn.VenueId, "EXTERNAL_VENUE_ID", NUM_COLUMNS_PROVIDER_X_advanced));
              _styles.Add(new ColumnSettings(WELVOLIA.CommonA.Misc.IsVenueEnabled() ? WIDTH_COL_VENUE_ACRONYM : 0, GetReportColumnName(ReportColumn.VenueAcronym), GetReportColumnName(ReportColumn.VenueAcronym), ColumnAlign.Center, MAP_COL_VENUE_ACRONYM, ReportColumn.VenueAcronym, "VENUE_ACRONYM", NUM_COLUMNS_PROVIDER_X_advanced));
            }
            _styles.Add(new ColumnSettings(WIDTH_COL_FLOOR, GetReportColumnName(ReportColumn.Floor), GetReportColumnName(ReportColumn.Floor), ColumnAlign.LeftCenter, MAP_COL_FLOOR_ID, ReportColumn.Floor, "FLOOR_ID", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_ACCOUNT_DENOMINATION, GetReportColumnName(ReportColumn.AccountDenomination), GetReportColumnName(ReportColumn.AccountDenomination), ColumnAlign.RightCenter, MAP_COL_ACCOUNT_DENOMINATION, ReportColumn.AccountDenomination, "ACCOUNT_DENOMINATION", NUM_COLUMNS_PROVIDER_X_advanced - 2));
            break;
          case ReportType.Location:
            _styles.Add(new ColumnSettings(WIDTH_COL_LOCATION, GetReportColumnName(ReportColumn.Location), GetReportColumnName(ReportColumn.Location), ColumnAlign.LeftCenter, MAP_COL_LOCATION, ReportColumn.Location, "LOCATION", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_AREA, GetReportColumnName(ReportColumn.Area), GetReportColumnName(ReportColumn.Area), ColumnAlign.LeftCenter, MAP_COL_AREA, ReportColumn.Area, "AREA", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_BANK, GetReportColumnName(ReportColumn.Bank), GetReportColumnName(ReportColumn.Bank), ColumnAlign.LeftCenter, MAP_COL_BANK, ReportColumn.Bank, "BANK", NUM_COLUMNS_PROVIDER_X_advanced));
            _styles.Add(new ColumnSettings(WIDTH_COL_POSITION, GetReportColumnName(ReportColumn.Position), GetReportColumnName(ReportColumn.Position), ColumnAlign.RightCenter, MAP_COL_POSITION, ReportColumn.Position, "POSITION", NUM_COLUMNS_PROVIDER_X_advanced));
            break;
          default:
            break;
        }
      }

      return _styles;
    } // GetColumnStyles_x_advandced

    //------------------------------------------------------------------------------
    // PURPOSE: Get the object of a column for a terminal.
    //
    //  PARAMS:
    //      - INPUT:
    //          - TerminalId
    //          - Column
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //    
    public static object GetReportData(Int32 TerminalId, ReportColumn Column)
    {
      // Passes site 0: at a center the filter then requires te_site_id = 0, elsewhere the site id
      // is ignored.
      return GetReportData(0, TerminalId, Column);
    } // GetReportData

    //------------------------------------------------------------------------------
    // PURPOSE: Get the object of a column for a terminal.
    //
    //  PARAMS:
    //      - INPUT:
    //          - SiteId
    //          - TerminalId
    //          - Column
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //  
    public static object GetReportData(Int32 SiteId, Int32 TerminalId, ReportColumn Column)
    {
      // Nothing is loaded yet, or the last load returned no rows; null is returned without
      // building a filter.
      if (m_terminal_data == null || m_terminal_data.Rows.Count == 0)
      {
        return null;
      }

      try
      {
        string _where;
        DataRow[] _terminal;

        // DataTable.Select filter text. For example terminal 42 at a center with site 3 gives
        // te_terminal_id = 42 AND te_site_id = 3; away from a center it is just te_terminal_id =
        // 42.
        _where = "te_terminal_id = " + TerminalId + (m_is_center ? " AND te_site_id = " + SiteId : "");
        _terminal = m_terminal_data.Select(_where);

        // Fill the report row
        if (_terminal != null && _terminal.Length != 0)
        {
          // Only the first matching row is read. ColumnMapName maps eight columns and returns an
          // empty name for the rest, so asking for Vendor or Model makes the indexer throw; the
          // catch logs it and null is returned. A NULL cell comes back as DBNull.Value, not null.
          return _terminal[0][ColumnMapName(Column)];
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // GetReportData

    //------------------------------------------------------------------------------
    // PURPOSE: Get the data list of a type of report with all columns.
    //
    //  PARAMS:
    //      - INPUT:
    //          - TerminalId
    //          - Type: Type of report
    //
    //      - OUTPUT:
    //          - DataTable with columns for report.
    //
    // RETURNS:
    //    
    public static List<object> GetReportDataList(Int32 TerminalId, ReportType Type)
    {
      // Passes site 0, with the same effect on the center filter as the site-less GetReportData.
      return GetReportDataList(0, TerminalId, Type);
    } // GetReportDataList

    //------------------------------------------------------------------------------
    // PURPOSE: Get the data list of a type of report with all columns.
    //
    //  PARAMS:
    //      - INPUT:
    //          - SiteId
    //          - TerminalId
    //          - Type: Type of report
    //
    //      - OUTPUT:
    //          - DataTable with columns for report.
    //
    // RETURNS:
    //    
    public static List<object> GetReportDataList(Int32 SiteId, Int32 TerminalId, ReportType Type)
    {
      String _where;
      DataRow[] _terminal;
      DataRow _row;
      List<object> _report;

      // Values are appended section by section in ascending ReportType order, the same walk
      // GetColumnStyles uses. An empty list means no cached data, no matching terminal, or a
      // failure before the first value; a failure later leaves the values added so far.
      _report = new List<object>();

      if (m_terminal_data == null || m_terminal_data.Rows.Count == 0)
      {
        return _report;
      }

      try
      {
        _where = "te_terminal_id = " + TerminalId + (m_is_center ? " AND te_site_id = " + SiteId : "");
        _terminal = m_terminal_data.Select(_where);

        // Fill the report row
        if (_terminal != null && _terminal.Length != 0)
        {
          // Only the first match is used; when no row matches, the list stays empty and no error
          // is logged.
          _row = _terminal[0];

          foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
          {
            switch ((Type & _type) == _type ? _type : ReportType.None)
            {
              //
              // From column 1 to NUM_COLUMNS_PROVIDER
              //
              case ReportType.Provider:
                _report.Add(_row[MAP_COL_PROVIDER_NAME]);
                _report.Add(_row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "");
                _report.Add(_row[MAP_COL_TERMINAL_NAME]);

                // NULL vendor and floor become empty strings; provider and terminal names are
                // added unchanged, DBNull included.
                _report.Add(_row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "");

                // Example: 0.05 with te_iso_code USD gives "0.05 USD"; 1234.5 gives "1,234.50 USD"
                // under a culture that groups with commas, since N2 follows the current culture.
                // NULL, zero or negative gives "---".
                String _account_denomination = AUDIT_NONE_STRING;
                if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                {
                  _account_denomination = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                }
                _report.Add(_account_denomination);
                break;

              //
              // From column NUM_COLUMNS_PROVIDER + 1 to NUM_COLUMNS_PROVIDER + NUM_COLUMNS_INFORMATION
              //
              case ReportType.Information:
                _report.Add(_row[MAP_COL_PROVIDER_NAME]);
                // Information adds six values: provider, model, vendor, terminal, floor and
                // denomination, with NULL model, vendor and floor turned into empty strings.
                _report.Add(_row[MAP_COL_MODEL_NAME] != DBNull.Value ? _row[MAP_COL_MODEL_NAME] : "");
                _report.Add(_row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "");
                _report.Add(_row[MAP_COL_TERMINAL_NAME]);

                _report.Add(_row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "");

                String _account_denomination2 = AUDIT_NONE_STRING;
                if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                {
                  _account_denomination2 = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                }
                _report.Add(_account_denomination2);
                break;

              case ReportType.Location:
                {
                  // VENUE
                  if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                  {
                    // concat_venue is one of the columns selected only when the site is not a
                    // center.
                    _report.Add(_row[MAP_COL_VENUE_CONCAT_VENUE]);
                  }

                  // A NULL position is passed as a null int, and a NULL smoking flag as false.
                  _report.Add(WELVOLIA.CommonA.Misc.LocationIDFromExternalsID(_row[MAP_COL_AR_EXTERNAL_ID].ToString(),
                                                              _row[MAP_COL_BK_EXTERNAL_ID].ToString(),
                                                              _row.IsNull(MAP_COL_POSITION) ? (int?)null : (int)_row[MAP_COL_POSITION],
                                                              !_row.IsNull(MAP_COL_AR_SMOKING) && (Boolean)_row[MAP_COL_AR_SMOKING]));
                  // Area and bank names are added unchanged, DBNull included.
                  _report.Add(_row[MAP_COL_AREA]);
                  _report.Add(_row[MAP_COL_BANK]);


                  // Formatted with #,#: 1234 becomes "1,234" and 0 becomes an empty string. A NULL
                  // position is added as DBNull.Value.
                  if (_row[MAP_COL_POSITION] != null && _row[MAP_COL_POSITION] != DBNull.Value)
                  {
                    _report.Add(String.Format("{0:#,#}", _row[MAP_COL_POSITION]));
                  }
                  else
                  {
                    _report.Add(_row[MAP_COL_POSITION]);
                  }

                  break;
                }
              case ReportType.Configuration:
                // gt_name is selected only when the site is not a center; cabinet type and number
                // of lines are added unchanged.
                _report.Add(_row[MAP_COL_CONFIG_GAME_TYPE]);
                // Catalogue attributes: GetAttributeValue gives an empty string when the ATT_VAL_
                // column is missing and a single space when its value is NULL.
                _report.Add(GetAttributeValue(_row, CatalogSystemType.ClassType));
                _report.Add(GetAttributeValue(_row, CatalogSystemType.GameDescription));
                _report.Add(_row[MAP_COL_CONFIG_CABINET_TYPE]);
                // Max bet, payout and jackpot contribution use two decimals, the last two with a
                // percent sign, and are blank when NULL or not positive; for example 95 gives
                // "95.00%".
                _report.Add(GetFormatDecimal(_row, MAP_COL_CONFIG_MAX_BET));
                _report.Add(GetFormatDecimal(_row, MAP_COL_CONFIG_THEORETICAL_PAYOUT, "%"));
                _report.Add(GetFormatDecimal(_row, MAP_COL_CONFIG_JACKPOT_CONTRIBUTION, "%"));
                _report.Add(_row[MAP_COL_CONFIG_NUMBER_OF_LINES]);
                _report.Add(GetAttributeValue(_row, CatalogSystemType.NumberOfReels));
                _report.Add(GetAttributeValue(_row, CatalogSystemType.ProgressiveType));
                Double _wap_value;
                // WAP shows Yes only when the attribute parses as a number greater than zero; an
                // empty string, a single space, "0" or text give No.
                _report.Add(Double.TryParse(GetAttributeValue(_row, CatalogSystemType.WAP), out _wap_value) && _wap_value > 0 ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"));
                _report.Add(_row[MAP_COL_MODEL_NAME]);
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _report;
    } // GetReportDataList


    public static List<object> GetReportDataList_x(Int32 TerminalId, ReportType Type, int DefaultVenueId)
    {
      // Passes site 0, so at a center only site 0 rows can match.
      return GetReportDataList_x(0, TerminalId, Type, DefaultVenueId);
    } // GetReportDataList_x

    //------------------------------------------------------------------------------
    // PURPOSE: Get the data list of a type of report with all columns.
    //
    //  PARAMS:
    //      - INPUT:
    //          - TerminalId
    //          - Type: Type of report
    //
    //      - OUTPUT:
    //          - DataTable with columns for report.
    //
    // RETURNS:
    //    
    public static List<object> GetReportDataList_x(Int32 SiteId, Int32 TerminalId, ReportType Type, int DefaultVenueId)
    {
      String _where;
      DataRow[] _terminal;
      DataRow _row;
      // The _x layout: venue fields follow the terminal name and are blank for a terminal whose
      // ve_venue_id equals DefaultVenueId. There is no Configuration case, so that flag adds
      // nothing here.
      List<object> _report = new List<object>();

      if (m_terminal_data == null || m_terminal_data.Rows.Count == 0)
      {
        return _report;
      }

      try
      {
        // Same filter as GetReportData: terminal id, plus site id at a center.
        _where = "te_terminal_id = " + TerminalId + (m_is_center ? " AND te_site_id = " + SiteId : "");
        _terminal = m_terminal_data.Select(_where);

        // Fill the report row
        if (_terminal != null && _terminal.Length != 0)
        {
          _row = _terminal[0];

          foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
          {
            switch ((Type & _type) == _type ? _type : ReportType.None)
            {
              //
              // From column 1 to NUM_COLUMNS_PROVIDER_X
              // FOR REPORT PROVINCIAL V2
              case ReportType.Provider:
                _report.Add(_row[MAP_COL_PROVIDER_NAME]);
                _report.Add(_row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "");
                _report.Add(_row[MAP_COL_TERMINAL_NAME]);

                // In gaming hall mode the venue cell shows venue_id_short_name, otherwise the
                // external venue id. Example: with DefaultVenueId 1, a terminal in venue 1 gets
                // empty venue and acronym cells, one in venue 7 gets its values.
                if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                {
                  // ve_venue_id is unboxed straight to int; a NULL id (no venue joined) makes the
                  // cast throw InvalidCastException, the catch logs it and the values added so far
                  // are returned.
                  _report.Add(((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId) ? _row[MAP_COL_VENUE_ID_SHORT_NAME] : "");
                }
                else
                {
                  _report.Add(((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId) ? _row[MAP_COL_EXTERNAL_VENUE_ID] : "");
                }
                // ve_venue_type_id is unboxed as VENUE_TYPE and turned into a localized label by
                // GetVenueAcronym.
                _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? GetVenueAcronym((VENUE_TYPE)_row[MAP_COL_VENUE_ACRONYM]) : "");
                _report.Add(_row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "");

                String _account_denomination = AUDIT_NONE_STRING;
                // Same denomination rule as the plain list: two decimals plus the ISO code, or
                // "---" when NULL or not positive.
                if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                {
                  _account_denomination = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                }
                _report.Add(_account_denomination);
                break;

              //
              // From column NUM_COLUMNS_PROVIDER + 1 to NUM_COLUMNS_PROVIDER + NUM_COLUMNS_INFORMATION -- Devolver del 1 al 6 y de 8 a 10
              //
              case ReportType.Information:
                // Information adds eight values here: provider, model, vendor, terminal, venue,
                // acronym, floor and denomination.
                _report.Add(_row[MAP_COL_PROVIDER_NAME]);
                _report.Add(_row[MAP_COL_MODEL_NAME] != DBNull.Value ? _row[MAP_COL_MODEL_NAME] : "");
                _report.Add(_row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "");
                _report.Add(_row[MAP_COL_TERMINAL_NAME]);

                if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                {
                  _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? _row[MAP_COL_VENUE_ID_SHORT_NAME] : "");
                }
                else
                {
                  _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? _row[MAP_COL_EXTERNAL_VENUE_ID] : "");
                }
                _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? GetVenueAcronym((VENUE_TYPE)_row[MAP_COL_VENUE_ACRONYM]) : "");
                _report.Add(_row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "");

                String _account_denomination2 = AUDIT_NONE_STRING;
                if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                {
                  _account_denomination2 = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                }
                _report.Add(_account_denomination2);
                break;

              //
              // From column 8 to 11 Replace to 11 to 14

              case ReportType.Location:

                // Location adds four values in every mode: the computed location id, area, bank
                // and the formatted position.
                _report.Add(WELVOLIA.CommonA.Misc.LocationIDFromExternalsID(_row[MAP_COL_AR_EXTERNAL_ID].ToString(),
                                                            _row[MAP_COL_BK_EXTERNAL_ID].ToString(),
                                                            _row.IsNull(MAP_COL_POSITION) ? (int?)null : (int)_row[MAP_COL_POSITION],
                                                            !_row.IsNull(MAP_COL_AR_SMOKING) && (Boolean)_row[MAP_COL_AR_SMOKING]));
                _report.Add(_row[MAP_COL_AREA]);
                _report.Add(_row[MAP_COL_BANK]);


                // As in the plain list, 1234 becomes "1,234", 0 becomes an empty string and NULL
                // stays DBNull.Value.
                if (_row[MAP_COL_POSITION] != null && _row[MAP_COL_POSITION] != DBNull.Value)
                {
                  _report.Add(String.Format("{0:#,#}", _row[MAP_COL_POSITION]));
                }
                else
                {
                  _report.Add(_row[MAP_COL_POSITION]);
                }
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _report;
    } // GetReportDataList_x


    public static List<object> GetReportDataList_x_advanced(Int32 TerminalId, ReportType Type, int DefaultVenueId)
    {
      // Passes site 0, so at a center only site 0 rows can match.
      return GetReportDataList_x_advanced(0, TerminalId, Type, DefaultVenueId);
    } // GetReportDataList_x_advanced

    //---advanced
    public static List<object> GetReportDataList_x_advanced(Int32 SiteId, Int32 TerminalId, ReportType Type, int DefaultVenueId)
    {
      String _where;
      DataRow[] _terminal;
      DataRow _row;
      // The advanced layout differs from GetReportDataList_x only in the Provider section. In
      // gaming hall mode that section adds nine values: inscription, provider, model, terminal,
      // machine id, venue short name, acronym, floor and denomination; otherwise seven, with the
      // vendor in the model's place and no inscription or machine id.
      List<object> _report = new List<object>();

      if (m_terminal_data == null || m_terminal_data.Rows.Count == 0)
      {
        return _report;
      }

      try
      {
        _where = "te_terminal_id = " + TerminalId + (m_is_center ? " AND te_site_id = " + SiteId : "");
        _terminal = m_terminal_data.Select(_where);

        // Fill the report row
        if (_terminal != null && _terminal.Length != 0)
        {
          _row = _terminal[0];

          foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
          {
            switch ((Type & _type) == _type ? _type : ReportType.None)
            {
              //
              // From column 1 to NUM_COLUMNS_PROVIDER_X
              // FOR REPORT PROVINCIAL V2
              case ReportType.Provider:

                // A NULL inscription becomes an empty string; the inscription column is selected
                // only in gaming hall mode at a non-center site.
                if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                {
                  _report.Add(_row[MAP_COL_EGM_INSCRIPTION] != DBNull.Value ? _row[MAP_COL_EGM_INSCRIPTION] : "");
                }

                _report.Add(_row[MAP_COL_PROVIDER_NAME]);
                if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                {
                  // Here the model name goes in unconverted, so a NULL model stays DBNull.Value.
                  _report.Add(_row[MAP_COL_MODEL_NAME]);
                }
                else
                {
                  _report.Add(_row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "");
                }
                _report.Add(_row[MAP_COL_TERMINAL_NAME]);

                if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                {
                  // machine_id_name comes from te_machine_id at a non-center site and is added
                  // unchanged, DBNull included.
                  _report.Add(_row[MAP_COL_EGM_MACHINEIDNANE]);
                  _report.Add(((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId) ? _row[MAP_COL_VENUE_ID_SHORT_NAME] : "");
                }
                else
                {
                  _report.Add(((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId) ? _row[MAP_COL_EXTERNAL_VENUE_ID] : "");
                }

                // Blank for the default venue; otherwise the VENUE_TYPE label from
                // GetVenueAcronym.
                _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? GetVenueAcronym((VENUE_TYPE)_row[MAP_COL_VENUE_ACRONYM]) : "");

                _report.Add(_row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "");

                String _account_denomination = AUDIT_NONE_STRING;
                if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                {
                  _account_denomination = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                }
                _report.Add(_account_denomination);
                break;

              //
              // From column NUM_COLUMNS_PROVIDER + 1 to NUM_COLUMNS_PROVIDER + NUM_COLUMNS_INFORMATION -- Devolver del 1 al 6 y de 8 a 10
              //
              case ReportType.Information:
                // Information is the same eight values as in GetReportDataList_x.
                _report.Add(_row[MAP_COL_PROVIDER_NAME]);
                _report.Add(_row[MAP_COL_MODEL_NAME] != DBNull.Value ? _row[MAP_COL_MODEL_NAME] : "");
                _report.Add(_row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "");
                _report.Add(_row[MAP_COL_TERMINAL_NAME]);

                if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                {
                  _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? _row[MAP_COL_VENUE_ID_SHORT_NAME] : "");
                }
                else
                {
                  _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? _row[MAP_COL_EXTERNAL_VENUE_ID] : "");
                }
                _report.Add((int)_row[MAP_COL_VENUE_ID] != DefaultVenueId ? GetVenueAcronym((VENUE_TYPE)_row[MAP_COL_VENUE_ACRONYM]) : "");
                _report.Add(_row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "");

                String _account_denomination2 = AUDIT_NONE_STRING;
                if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                {
                  _account_denomination2 = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                }
                _report.Add(_account_denomination2);
                break;

              //
              // From column 8 to 11 Replace to 11 to 14

              case ReportType.Location:
                // Location is the same four values as in GetReportDataList_x.
                _report.Add(WELVOLIA.CommonA.Misc.LocationIDFromExternalsID(_row[MAP_COL_AR_EXTERNAL_ID].ToString(),
                                                            _row[MAP_COL_BK_EXTERNAL_ID].ToString(),
                                                            _row.IsNull(MAP_COL_POSITION) ? (int?)null : (int)_row[MAP_COL_POSITION],
                                                            !_row.IsNull(MAP_COL_AR_SMOKING) && (Boolean)_row[MAP_COL_AR_SMOKING]));
                _report.Add(_row[MAP_COL_AREA]);
                _report.Add(_row[MAP_COL_BANK]);

                if (_row[MAP_COL_POSITION] != null && _row[MAP_COL_POSITION] != DBNull.Value)
                {
                  _report.Add(String.Format("{0:#,#}", _row[MAP_COL_POSITION]));
                }
                else
                {
                  _report.Add(_row[MAP_COL_POSITION]);
                }
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _report;
    } // GetReportDataList_x_advanced




    //------------------------------------------------------------------------------
    // PURPOSE: Get the data list of a type of report with all columns.
    //
    //  PARAMS:
    //      - INPUT:
    //          - SourceTable: A datatable with TerminalID and SiteId columns
    //
    //      - OUTPUT:
    //          - SourceTable: The columns will be added depending of type of report and field to save the values of the report type marked in Type
    //
    // RETURNS:
    //  True si it was successful        
    public static Boolean GetReportDataTable(ref DataTable SourceTable, ReportType Type)
    {
      // With no cached rows it returns false before touching SourceTable, so a null argument stays
      // null.
      if (m_terminal_data == null || m_terminal_data.Rows.Count == 0)
      {
        return false;
      }

      Boolean _new;
      // Copy of a caller's table, used only by the catch to find and remove columns this call
      // added; for a table built here it stays null.
      DataTable _back = null;
      DataRow _row;

      // A null table means "all cached terminals": a new table is built and handed back to the
      // caller. Rows are then filled by position, so row N of the built table corresponds to row N
      // of m_terminal_data.
      _new = (SourceTable == null);

      if (_new)
      {
        // Columns added by name only are string columns, so every value copied in, ids included,
        // is stored as text.
        SourceTable = new DataTable();
        SourceTable.Columns.Add(MAP_COL_TERMINAL_ID);

        if (m_is_center)
        {
          SourceTable.Columns.Add(MAP_COL_SITE_ID);
        }

        foreach (DataRow _terminal in m_terminal_data.Rows)
        {
          // Rows.Add with one value fills the first column, the terminal id. Rows are added in
          // cache order, which the index-based loops below rely on.
          _row = SourceTable.Rows.Add(_terminal[MAP_COL_TERMINAL_ID]);

          if (m_is_center)
          {
            _row[MAP_COL_SITE_ID] = _terminal[MAP_COL_SITE_ID];
          }
        }
      }
      else
      {
        // A caller's table must carry te_terminal_id, and at a center te_site_id as well; without
        // them the call returns false and the table is left unchanged.
        if (!SourceTable.Columns.Contains(MAP_COL_TERMINAL_ID) || (m_is_center && !SourceTable.Columns.Contains(MAP_COL_SITE_ID)))
        {
          return false;
        }

        // Copy duplicates schema and rows; only its column names are used later.
        _back = SourceTable.Copy();
      }

      try
      {
        // Names added below must not already exist in SourceTable: Columns.Add throws
        // DuplicateNameException on a repeated name, and the catch turns that into false. Provider
        // and Information add several of the same names. Configuration has no case here and adds
        // nothing.
        foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
        {
          ReportType _t = ((Type & _type) == _type) ? _type : ReportType.None;

          switch (_t)
          {
            case ReportType.Provider:
              SourceTable.Columns.Add(MAP_COL_PROVIDER_NAME);
              SourceTable.Columns.Add(MAP_COL_VENDOR_NAME);
              SourceTable.Columns.Add(MAP_COL_TERMINAL_NAME);
              SourceTable.Columns.Add(MAP_COL_FLOOR_ID);
              SourceTable.Columns.Add(MAP_COL_ACCOUNT_DENOMINATION);

              if (_new)
              {
                // New table: row _idx was created from cache row _idx, so values are copied by
                // index with no lookup; NULLs become empty strings.
                for (int _idx = 0; _idx < m_terminal_data.Rows.Count; _idx++)
                {
                  SourceTable.Rows[_idx][MAP_COL_PROVIDER_NAME] = m_terminal_data.Rows[_idx][MAP_COL_PROVIDER_NAME] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_PROVIDER_NAME] : "";
                  SourceTable.Rows[_idx][MAP_COL_VENDOR_NAME] = m_terminal_data.Rows[_idx][MAP_COL_VENDOR_NAME] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_VENDOR_NAME] : "";
                  SourceTable.Rows[_idx][MAP_COL_TERMINAL_NAME] = m_terminal_data.Rows[_idx][MAP_COL_TERMINAL_NAME] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_TERMINAL_NAME] : "";
                  SourceTable.Rows[_idx][MAP_COL_FLOOR_ID] = m_terminal_data.Rows[_idx][MAP_COL_FLOOR_ID] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_FLOOR_ID] : "";
                  // Same denomination rule as the list methods: two decimals plus the ISO code, or
                  // "---".
                  String _account_denomination = AUDIT_NONE_STRING;
                  if (m_terminal_data.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(m_terminal_data.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                  {
                    _account_denomination = String.Format("{0:N2}", m_terminal_data.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION]) + " " + m_terminal_data.Rows[_idx][MAP_COL_TERMINAL_ISO_CODE];
                  }
                  SourceTable.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION] = _account_denomination;
                }
              }
              else
              {
                // Caller's table: each row is matched to the cache by terminal id, and at a center
                // by site id as well. Rows with a NULL id, or a NULL site at a center, keep NULL
                // in the new columns.
                foreach (DataRow _dr in SourceTable.Rows)
                {
                  _row = null;

                  if (_dr[MAP_COL_TERMINAL_ID] != null && _dr[MAP_COL_TERMINAL_ID] != DBNull.Value)
                  {
                    if (m_is_center)
                    {
                      if (_dr[MAP_COL_SITE_ID] != null && _dr[MAP_COL_SITE_ID] != DBNull.Value)
                      {
                        // Indexing [0] assumes the terminal is cached; an id with no cached row
                        // makes the indexing throw, which ends the whole call in the catch, where
                        // the added columns are removed.
                        _row = m_terminal_data.Select("te_terminal_id = " + _dr[MAP_COL_TERMINAL_ID] + " AND te_site_id = " + _dr[MAP_COL_SITE_ID])[0];
                      }
                    }
                    else
                    {
                      _row = m_terminal_data.Select("te_terminal_id = " + _dr[MAP_COL_TERMINAL_ID])[0];
                    }
                  }
                  if (_row != null)
                  {
                    _dr[MAP_COL_PROVIDER_NAME] = _row[MAP_COL_PROVIDER_NAME] != DBNull.Value ? _row[MAP_COL_PROVIDER_NAME] : "";
                    _dr[MAP_COL_VENDOR_NAME] = _row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "";
                    _dr[MAP_COL_TERMINAL_NAME] = _row[MAP_COL_TERMINAL_NAME] != DBNull.Value ? _row[MAP_COL_TERMINAL_NAME] : "";
                    _dr[MAP_COL_FLOOR_ID] = _row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "";

                    String _account_denomination = AUDIT_NONE_STRING;
                    if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                    {
                      _account_denomination = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                    }

                    _dr[MAP_COL_ACCOUNT_DENOMINATION] = _account_denomination;
                  }
                }
              }
              break;
            case ReportType.Information:
              SourceTable.Columns.Add(MAP_COL_PROVIDER_NAME);
              // Information adds the model column besides the provider, vendor, terminal, floor
              // and denomination names that Provider also adds.
              SourceTable.Columns.Add(MAP_COL_MODEL_NAME);
              SourceTable.Columns.Add(MAP_COL_VENDOR_NAME);
              SourceTable.Columns.Add(MAP_COL_TERMINAL_NAME);
              SourceTable.Columns.Add(MAP_COL_FLOOR_ID);
              SourceTable.Columns.Add(MAP_COL_ACCOUNT_DENOMINATION);

              if (_new)
              {
                // Same positional copy as the Provider case, with the model included.
                for (int _idx = 0; _idx < m_terminal_data.Rows.Count; _idx++)
                {
                  SourceTable.Rows[_idx][MAP_COL_PROVIDER_NAME] = m_terminal_data.Rows[_idx][MAP_COL_PROVIDER_NAME] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_PROVIDER_NAME] : "";
                  SourceTable.Rows[_idx][MAP_COL_MODEL_NAME] = m_terminal_data.Rows[_idx][MAP_COL_MODEL_NAME] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_MODEL_NAME] : "";
                  SourceTable.Rows[_idx][MAP_COL_VENDOR_NAME] = m_terminal_data.Rows[_idx][MAP_COL_VENDOR_NAME] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_VENDOR_NAME] : "";
                  SourceTable.Rows[_idx][MAP_COL_TERMINAL_NAME] = m_terminal_data.Rows[_idx][MAP_COL_TERMINAL_NAME] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_TERMINAL_NAME] : "";
                  SourceTable.Rows[_idx][MAP_COL_FLOOR_ID] = m_terminal_data.Rows[_idx][MAP_COL_FLOOR_ID] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_FLOOR_ID] : "";
                  String _account_denomination = AUDIT_NONE_STRING;
                  if (m_terminal_data.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(m_terminal_data.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                  {
                    _account_denomination = String.Format("{0:N2}", m_terminal_data.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION]) + " " + m_terminal_data.Rows[_idx][MAP_COL_TERMINAL_ISO_CODE];
                  }
                  SourceTable.Rows[_idx][MAP_COL_ACCOUNT_DENOMINATION] = _account_denomination;
                }
              }
              else
              {
                // Same per-row lookup as the Provider case, with the same rules for NULL ids and
                // uncached terminals.
                foreach (DataRow _dr in SourceTable.Rows)
                {
                  _row = null;

                  if (_dr[MAP_COL_TERMINAL_ID] != null && _dr[MAP_COL_TERMINAL_ID] != DBNull.Value)
                  {
                    if (m_is_center)
                    {
                      if (_dr[MAP_COL_SITE_ID] != null && _dr[MAP_COL_SITE_ID] != DBNull.Value)
                      {
                        _row = m_terminal_data.Select("te_terminal_id = " + _dr[MAP_COL_TERMINAL_ID] + " AND te_site_id = " + _dr[MAP_COL_SITE_ID])[0];
                      }
                    }
                    else
                    {
                      _row = m_terminal_data.Select("te_terminal_id = " + _dr[MAP_COL_TERMINAL_ID])[0];
                    }
                  }
                  if (_row != null)
                  {
                    _dr[MAP_COL_PROVIDER_NAME] = _row[MAP_COL_PROVIDER_NAME] != DBNull.Value ? _row[MAP_COL_PROVIDER_NAME] : "";
                    _dr[MAP_COL_MODEL_NAME] = _row[MAP_COL_MODEL_NAME] != DBNull.Value ? _row[MAP_COL_MODEL_NAME] : "";
                    _dr[MAP_COL_VENDOR_NAME] = _row[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row[MAP_COL_VENDOR_NAME] : "";
                    _dr[MAP_COL_TERMINAL_NAME] = _row[MAP_COL_TERMINAL_NAME] != DBNull.Value ? _row[MAP_COL_TERMINAL_NAME] : "";
                    _dr[MAP_COL_FLOOR_ID] = _row[MAP_COL_FLOOR_ID] != DBNull.Value ? _row[MAP_COL_FLOOR_ID] : "";

                    String _account_denomination = AUDIT_NONE_STRING;
                    if (_row[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row[MAP_COL_ACCOUNT_DENOMINATION]) > 0)
                    {
                      _account_denomination = String.Format("{0:N2}", _row[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row[MAP_COL_TERMINAL_ISO_CODE];
                    }

                    _dr[MAP_COL_ACCOUNT_DENOMINATION] = _account_denomination;
                  }
                }
              }
              break;
            case ReportType.Location:
              {
                // The venue column is created only in gaming hall mode, and each fill below checks
                // the mode again before writing it.
                if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                {
                  SourceTable.Columns.Add(MAP_COL_VENUE_CONCAT_VENUE);
                }
                SourceTable.Columns.Add(MAP_COL_LOCATION);
                SourceTable.Columns.Add(MAP_COL_AREA);
                SourceTable.Columns.Add(MAP_COL_BANK);
                SourceTable.Columns.Add(MAP_COL_POSITION);

                if (_new)
                {
                  for (int _idx = 0; _idx < m_terminal_data.Rows.Count; _idx++)
                  {
                    if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                    {
                      SourceTable.Rows[_idx][MAP_COL_VENUE_CONCAT_VENUE] = m_terminal_data.Rows[_idx][MAP_COL_VENUE_CONCAT_VENUE] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_VENUE_CONCAT_VENUE] : "";
                    }

                    // Computed, not copied: LocationIDFromExternalsID gets the area and bank
                    // external ids as strings (empty for NULL, since DBNull.ToString gives an
                    // empty string), the position or null, and the smoking flag with NULL read as
                    // false.
                    SourceTable.Rows[_idx][MAP_COL_LOCATION] = WELVOLIA.CommonA.Misc.LocationIDFromExternalsID(m_terminal_data.Rows[_idx][MAP_COL_AR_EXTERNAL_ID].ToString(),
                                                                                                  m_terminal_data.Rows[_idx][MAP_COL_BK_EXTERNAL_ID].ToString(),
                                                                                                  m_terminal_data.Rows[_idx][MAP_COL_POSITION] != DBNull.Value ? (int)m_terminal_data.Rows[_idx][MAP_COL_POSITION] : (int?)null,
                                                                                                  !m_terminal_data.Rows[_idx].IsNull(MAP_COL_AR_SMOKING) && (Boolean)m_terminal_data.Rows[_idx][MAP_COL_AR_SMOKING]);
                    SourceTable.Rows[_idx][MAP_COL_AREA] = m_terminal_data.Rows[_idx][MAP_COL_AREA] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_AREA] : "";
                    SourceTable.Rows[_idx][MAP_COL_BANK] = m_terminal_data.Rows[_idx][MAP_COL_BANK] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_BANK] : "";
                    // The position is copied raw, not formatted with #,# as in the list methods;
                    // NULL becomes an empty string.
                    SourceTable.Rows[_idx][MAP_COL_POSITION] = m_terminal_data.Rows[_idx][MAP_COL_POSITION] != DBNull.Value ? m_terminal_data.Rows[_idx][MAP_COL_POSITION] : "";
                  }
                }
                else
                {
                  foreach (DataRow _dr in SourceTable.Rows)
                  {
                    _row = null;

                    if (_dr[MAP_COL_TERMINAL_ID] != null && _dr[MAP_COL_TERMINAL_ID] != DBNull.Value)
                    {
                      if (m_is_center)
                      {
                        if (_dr[MAP_COL_SITE_ID] != null && _dr[MAP_COL_SITE_ID] != DBNull.Value)
                        {
                          _row = m_terminal_data.Select("te_terminal_id = " + _dr[MAP_COL_TERMINAL_ID] + " AND te_site_id = " + _dr[MAP_COL_SITE_ID])[0];
                        }
                      }
                      else
                      {
                        _row = m_terminal_data.Select("te_terminal_id = " + _dr[MAP_COL_TERMINAL_ID])[0];
                      }
                    }
                    if (_row != null)
                    {
                      if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                      {
                        _dr[MAP_COL_VENUE_CONCAT_VENUE] = _row[MAP_COL_VENUE_CONCAT_VENUE] != DBNull.Value ? _row[MAP_COL_VENUE_CONCAT_VENUE] : "";
                      }

                      // Same location computation as for a new table, from the matched cache row.
                      _dr[MAP_COL_LOCATION] = WELVOLIA.CommonA.Misc.LocationIDFromExternalsID(_row[MAP_COL_AR_EXTERNAL_ID].ToString(),
                                                                                  _row[MAP_COL_BK_EXTERNAL_ID].ToString(),
                                                                                  _row[MAP_COL_POSITION] != DBNull.Value ? (int)_row[MAP_COL_POSITION] : (int?)null,
                                                                                  !_row.IsNull(MAP_COL_AR_SMOKING) && (Boolean)_row[MAP_COL_AR_SMOKING]);
                      _dr[MAP_COL_AREA] = _row[MAP_COL_AREA] != DBNull.Value ? _row[MAP_COL_AREA] : "";
                      _dr[MAP_COL_BANK] = _row[MAP_COL_BANK] != DBNull.Value ? _row[MAP_COL_BANK] : "";
                      _dr[MAP_COL_POSITION] = _row[MAP_COL_POSITION] != DBNull.Value ? _row[MAP_COL_POSITION] : "";
                    }
                  }
                }
                break;
              }
            default:
              break;
          }
        }
        // SourceTable, whether built here or passed in, now holds the requested columns.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        // Rollback applies only to a caller's table: columns not found in the copy are removed,
        // walking from the last index down so that removal does not shift indexes still to be
        // visited. A table built by this call has no copy, so the caller receives the partly built
        // table through ref together with false.
        if (_back != null)
        {
          for (int _idx = SourceTable.Columns.Count - 1; _idx >= 0; _idx--)
          {
            if (!_back.Columns.Contains(SourceTable.Columns[_idx].ColumnName))
            {
              SourceTable.Columns.RemoveAt(_idx);
            }
          }
        }

        return false;
      }

    } // GetReportDataTable

    //------------------------------------------------------------------------------
    // PURPOSE: Get the number of columns to a report all columns.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Type: Type of report
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //    
    public static int NumColumns(ReportType Type)
    {
      // Column counts for the plain report: Provider 6 in gaming hall mode and 4 otherwise,
      // Information 5, Location 5 or 4, Configuration 12. Example: Provider|Location gives 4+4 = 8
      // with gaming hall mode off and 6+5 = 11 with it on.
      int _num_cols;

      _num_cols = 0;

      foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
      {
        switch ((Type & _type) == _type ? _type : ReportType.None)
        {
          case ReportType.Provider:
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
            {
              _num_cols += NUM_COLUMNS_PROVIDER_X;
            }
            else
            {
              _num_cols += NUM_COLUMNS_PROVIDER;
            }
            break;
          case ReportType.Information:
            _num_cols += NUM_COLUMNS_INFORMATION;
            break;
          case ReportType.Location:
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
            {
              _num_cols += (NUM_COLUMNS_LOCATION);
            }
            else
            {
              _num_cols += (NUM_COLUMNS_LOCATION - 1);
            }
            break;
          case ReportType.Configuration:
            _num_cols += NUM_COLUMNS_CONFIGURATION;
            break;
          default:
            break;
        }
      }

      return _num_cols;
    } // NumColumns

    //------------------------------------------------------------------------------
    // PURPOSE: Get the number of columns to a report all columns.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Type: Type of report
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //    
    public static int NumColumns_x(ReportType Type)
    {
      // Fixed counts for the _x layout, with no mode check and no Configuration case: Provider 6,
      // Information 5, Location 5; all three together give 16.
      int _num_cols;
      _num_cols = 0;

      foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
      {
        switch ((Type & _type) == _type ? _type : ReportType.None)
        {
          case ReportType.Provider:
            _num_cols += NUM_COLUMNS_PROVIDER_X;
            break;
          case ReportType.Information:
            _num_cols += NUM_COLUMNS_INFORMATION;
            break;
          case ReportType.Location:
            _num_cols += NUM_COLUMNS_LOCATION;
            break;
          default:
            break;
        }
      }

      return _num_cols;
    } // NumColumns_x

    /// <summary>
    /// Like NumColumns_x but a Provider section counts 8; Provider|Information|Location gives 8+5+5
    /// = 18.
    /// </summary>
    public static int NumColumns_x_advanced(ReportType Type)
    {
      int _num_cols;

      _num_cols = 0;

      foreach (ReportType _type in Enum.GetValues(typeof(ReportType)))
      {
        switch ((Type & _type) == _type ? _type : ReportType.None)
        {
          case ReportType.Provider:
            _num_cols += NUM_COLUMNS_PROVIDER_X_advanced;
            break;
          case ReportType.Information:
            _num_cols += NUM_COLUMNS_INFORMATION;
            break;
          case ReportType.Location:
            _num_cols += NUM_COLUMNS_LOCATION;
            break;
          default:
            break;
        }
      }

      return _num_cols;
    } // NumColumns_x_advanced

    //------------------------------------------------------------------------------
    // PURPOSE: Get the column name to DataTable source
    //
    //  PARAMS:
    //      - INPUT:
    //          - Column
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //   
    public static string ColumnMapName(ReportColumn Column)
    {
      // Maps a ReportColumn to the cached column name that GetReportData reads.
      switch (Column)
      {
        case ReportColumn.Provider:
          return MAP_COL_PROVIDER_NAME;
        case ReportColumn.Terminal:
          return MAP_COL_TERMINAL_NAME;
        case ReportColumn.Floor:
          return MAP_COL_FLOOR_ID;
        case ReportColumn.AccountDenomination:
          return MAP_COL_ACCOUNT_DENOMINATION;
        case ReportColumn.Area:
          return MAP_COL_AREA;
        case ReportColumn.Bank:
          return MAP_COL_BANK;
        case ReportColumn.Position:
          return MAP_COL_POSITION;
        case ReportColumn.Location:
          return MAP_COL_LOCATION;
      }

      // Every other column, such as Vendor, Model or the configuration columns, ends here; an
      // empty name makes a later DataRow lookup throw ArgumentException.
      return "";
    } // ColumnMapName

    //------------------------------------------------------------------------------
    // PURPOSE: Get the column name ask to GP
    //
    //  PARAMS:
    //      - INPUT:
    //          - Column
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //   
    public static string GetReportColumnName(ReportColumn Column)
    {
      // Header text for a column: the GeneralParam in group NLS.Site with key "<group>.Name",
      // falling back to the resource string. For Provider the key is Provider.Name, so setting
      // that parameter changes the header without touching resources.
      string _group;
      string _default;
      switch (Column)
      {
        case ReportColumn.Provider:
          _group = "Provider";
          _default = Resource.String("STR_TERMINAL_REPORT_PROVIDER");
          break;
        case ReportColumn.Terminal:
          _group = "Terminal";
          _default = Resource.String("STR_TERMINAL_REPORT_TERMINAL");
          break;
        case ReportColumn.Floor:
          _group = "Floor";
          _default = Resource.String("STR_MAILING_TERMINALS_WITHOUT_ACTIVITY_COLUMN_05");
          break;
        case ReportColumn.Area:
          _group = "Area";
          _default = Resource.String("STR_TERMINAL_REPORT_AREA");
          break;
        case ReportColumn.Bank:
          _group = "Bank";
          _default = Resource.String("STR_TERMINAL_REPORT_BANK");
          break;
        case ReportColumn.Position:
          _group = "Position";
          _default = Resource.String("STR_TERMINAL_REPORT_POSITION");
          break;
        case ReportColumn.AccountDenomination:
          _group = "AccountDenomination";
          _default = Resource.String("STR_TERMINAL_REPORT_ACCOUNT_DENOMINATION");
          break;
        case ReportColumn.Vendor:
          _group = "Vendor";
          _default = Resource.String("STR_TERMINAL_LABEL_TEXT_VENDOR");
          break;
        case ReportColumn.Location:
          _group = "Location";
          _default = Resource.String("STR_TERMINAL_REPORT_LOCATION");
          break;
        case ReportColumn.VenueId:
          _group = "VenueId";
          _default = Resource.String("STR_TERMINAL_REPORT_VENUE");
          break;
        // VenueAcronym shares the VenueId key and resource, so both columns get the same header
        // text.
        case ReportColumn.VenueAcronym:
          _group = "VenueId";
          _default = Resource.String("STR_TERMINAL_REPORT_VENUE");
          break;
        case ReportColumn.Model:
          _group = "Model";
          _default = Resource.String("STR_TERMINAL_REPORT_MODEL");
          break;
        case ReportColumn.Venue:
          _group = "Venue";
          _default = Resource.String("STR_GAMING_HALL_VENUE");
          break;
        case ReportColumn.GameType:
          _group = "Game Type";
          _default = Resource.String("STR_TERMINAL_REPORT_GAME_TYPE");
          break;
        case ReportColumn.ClassType:
          _group = "Class Type";
          _default = Resource.String("STR_TERMINAL_REPORT_CLASS_TYPE");
          break;
        case ReportColumn.GameDescription:
          _group = "Game Description";
          _default = Resource.String("STR_TERMINAL_REPORT_GAME_DESCRIPTION");
          break;
        case ReportColumn.CabinetType:
          _group = "Cabinet Type";
          _default = Resource.String("STR_TERMINAL_REPORT_CABINET_TYPE");
          break;
        case ReportColumn.MaxBet:
          _group = "Max Bet";
          _default = Resource.String("STR_TERMINAL_REPORT_MAX_BET");
          break;
        case ReportColumn.TheoreticalPayout:
          _group = "Theoretical Payout";
          _default = Resource.String("STR_TERMINAL_REPORT_THEORETICAL_PAYOUT");
          break;
        case ReportColumn.JackpotContribution:
          _group = "Jackpot Contribution";
          _default = Resource.String("STR_TERMINAL_REPORT_JACKPOT_CONTRIBUTION");
          break;
        case ReportColumn.NumberOfLines:
          _group = "Number Of Lines";
          _default = Resource.String("STR_TERMINAL_REPORT_NUMBER_OF_LINES");
          break;
        case ReportColumn.NumberOfReels:
          _group = "Number Of Reels";
          _default = Resource.String("STR_TERMINAL_REPORT_NUMBER_OF_REELS");
          break;
        case ReportColumn.ProgressiveType:
          _group = "Progressive Type";
          _default = Resource.String("STR_TERMINAL_REPORT_PROGRESSIVE_TYPE");
          break;
        case ReportColumn.Wap:
          _group = "Wap";
          _default = Resource.String("STR_TERMINAL_REPORT_WAP");
          break;
        // An unlisted column asks for key ".Name" with an empty default.
        default:
          _group = String.Empty;
          _default = String.Empty;
          break;
      }
      // Every header request reads GeneralParam, so a column style list is built from the
      // parameter values current at that moment.
      return GeneralParam.GetString("NLS.Site", String.Format("{0}.Name",_group), _default);
    } // GetReportColumnName

    //------------------------------------------------------------------------------
    // PURPOSE: Get VenueAcronym
    //
    //  PARAMS:
    //      - INPUT:
    //          - VenueTypeId: id of venue type
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //   
    public static string GetVenueAcronym(VENUE_TYPE VenueTypeId)
    {
      // Maps a venue type to its localized short label; any value outside the five listed types
      // gets the unknown-acronym resource.
      string _venue_acronym = "";

      switch (VenueTypeId)
      {
        case VENUE_TYPE.SITE:
          _venue_acronym = Resource.String("STR_TERMINAL_REPORT_SITE_ACRONYM");
          break;
        case VENUE_TYPE.GAMING_HALL:
          _venue_acronym = Resource.String("STR_TERMINAL_REPORT_GAMINGLHALL_ACRONYM");
          break;
        case VENUE_TYPE.SUPER_SITE:
          _venue_acronym = Resource.String("STR_TERMINAL_REPORT_SUPERSITE_ACRONYM");
          break;
        case VENUE_TYPE.WAREHOUSE:
          _venue_acronym = Resource.String("STR_TERMINAL_REPORT_WAREHOUSE_ACRONYM");
          break;
        case VENUE_TYPE.CEMENTERY_WHS:
          _venue_acronym = Resource.String("STR_TERMINAL_REPORT_CEMENTERYWHS_ACRONYM");
          break;
        default:
          _venue_acronym = Resource.String("STR_TERMINAL_REPORT_UNKOWN_ACRONYM ");
          break;
      }

      return _venue_acronym;
    } // GetVenueAcronym

    //------------------------------------------------------------------------------
    // PURPOSE: Get Format Decimal
    //
    //  PARAMS:
    //      - INPUT:
    //          - Row
    //          - Field
    //          - Symbol
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //    
    private static String GetFormatDecimal(DataRow Row, String Field, String Symbol = "")
    {
      // Formats a cell with N2 and appends Symbol; NULL, zero and negative values give an empty
      // string. Example: 12.5 with "%" gives "12.50%". Convert.ToDecimal throws on a non-numeric
      // cell, which the calling method's catch handles.
      String _value = "";

      if (Row[Field] != DBNull.Value && Convert.ToDecimal(Row[Field]) > 0)
      {
        _value = String.Format("{0:N2}", Row[Field]) + Symbol;
      }

      return _value;
    } // GetFormatDecimal

    //------------------------------------------------------------------------------
    // PURPOSE: Get Attribute
    //
    //  PARAMS:
    //      - INPUT:
    //          - Row
    //          - Field
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //    
    private static String GetAttributeValue(DataRow Row, CatalogSystemType Field)
    {
      String _value = string.Empty;
      // The column name is ATT_VAL_ followed by the enum's integer value, so an enum value n reads
      // column ATT_VAL_n.
      String _field = "ATT_VAL_" + Convert.ToString((Int32)Field);

      // A missing column gives an empty string; this is the case at a center, where the query does
      // not join ATTR.
      if (Row.Table.Columns.Contains(_field))
      {
        // A present but NULL value gives a single space, which differs from the empty string
        // returned for a missing column.
        _value = Row[_field] != null && Row[_field] != DBNull.Value ? Row[_field].ToString() : " ";
      }
      return _value;
    } // GetAttributeValue

  } // TerminalReport
} // WELVOLIA.Common
