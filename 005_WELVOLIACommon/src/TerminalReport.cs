/*
 * Keeps an in-memory table of every terminal row joined with its provider, bank and area, and
 * serves per-terminal report values and column layouts from it. A background thread started by
 * Init reloads the table from the database: at once on start, whenever ForceRefresh signals the
 * shared event, and otherwise after a wait period. Each load swaps in a newly filled table.
 * Readers look rows up by terminal id, and also by site id when the multisite center flag is on,
 * which the load reads from general parameters. The ReportType passed by the caller picks the
 * Provider group, the Location group or both, and the column-style, value-list, table and count
 * methods all walk those groups in the same enum order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using System.Data;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public static class TerminalReport
  {
    /// <summary>
    /// Set from the MultiSite.IsCenter general parameter at the start of every load, before the
    /// query runs; until the first load it is false, so lookups filter on terminal id alone. In the
    /// center setup the joins are limited per site and every lookup also filters on site id.
    /// </summary>
    private static bool m_is_center = false;
    
    #region Attributes
    
    /// <summary>
    /// The cached query result that every reader uses; it starts empty, so readers return null, an
    /// empty list or false until the first load fills it. A load replaces it with one assignment of
    /// a newly filled table.
    /// </summary>
    private static DataTable m_terminal_data = new DataTable();
    /// <summary>
    /// Wait in milliseconds between scheduled reloads; WaitMiliseconds reads and writes it, and the
    /// thread takes up a new value when it next sets its wait after a successful refresh.
    /// </summary>
    private static int WAIT_REFRESH_TIME = 3600*1000;  // 1 hour
    /// <summary>
    /// Created signaled, so the thread's first wait returns at once and the cache is loaded right
    /// after Init. ForceRefresh sets it again; because it is auto-reset, one wait consumes it, and
    /// several Set calls before the thread next waits give a single reload.
    /// </summary>
    private static AutoResetEvent m_terminals_changed = new AutoResetEvent(true);
    #endregion

    #region Constants

    /// <summary>
    /// Column names in the query result, also used as column names in the tables built by
    /// GetReportDataTable; "location" is not selected by the query but is computed from the area
    /// and bank external ids.
    /// </summary>
    private const string MAP_COL_TERMINAL_ID            = "te_terminal_id";
    private const string MAP_COL_SITE_ID                = "te_site_id";
    private const string MAP_COL_PROVIDER_NAME          = "pv_name";
    private const string MAP_COL_VENDOR_NAME            = "te_vendor_id";
    private const string MAP_COL_TERMINAL_NAME          = "te_name";
    private const string MAP_COL_FLOOR_ID               = "te_floor_id";
    private const string MAP_COL_AREA                   = "ar_name";
    private const string MAP_COL_BANK                   = "bk_name";
    private const string MAP_COL_BK_EXTERNAL_ID         = "bk_external_id";
    private const string MAP_COL_AR_EXTERNAL_ID         = "ar_external_id";
    private const string MAP_COL_AR_SMOKING             = "ar_smoking";
    private const string MAP_COL_POSITION               = "te_position";
    private const string MAP_COL_ACCOUNT_DENOMINATION   = "te_sas_accounting_denom";
    private const string MAP_COL_TERMINAL_ISO_CODE      = "te_iso_code";
    private const string MAP_COL_LOCATION               = "location";
    /// <summary>
    /// Column widths passed to ColumnSettings by GetColumnStyles, one for each column in the
    /// Provider and Location groups.
    /// </summary>
    private const int WIDTH_COL_PROVIDER = 2000;
    private const int WIDTH_COL_VENDOR = 2200;
    private const int WIDTH_COL_TERMINAL = 2200;
    private const int WIDTH_COL_FLOOR = 1300;
    private const int WIDTH_COL_LOCATION = 2000;
    private const int WIDTH_COL_AREA = 1900;
    private const int WIDTH_COL_BANK = 1400;
    private const int WIDTH_COL_POSITION = 1000;
    private const int WIDTH_COL_ACCOUNT_DENOMINATION = 2300;

    /// <summary>
    /// Added once per selected group by NumColumns.
    /// </summary>
    private const int NUM_COLUMNS_PROVIDER = 4;
    private const int NUM_COLUMNS_LOCATION = 4;
    /// <summary>
    /// Text shown for the account denomination when it is NULL or not greater than zero.
    /// </summary>
    private const string AUDIT_NONE_STRING = "---";

    #endregion

    #region Private methods
    
    /// <summary>
    /// Builds one query over every terminal row and fills a new table inside the caller's
    /// transaction. The cache field changes only after Fill succeeds, so on any exception the error
    /// is logged, false is returned and the previous cache stays in use. The center flag is
    /// refreshed first, even if the query then fails.
    /// </summary>
    private static Boolean LoadDBData (SqlTransaction Trx)
    {
      m_is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter");

      try
      {
        StringBuilder _sb;
        DataTable _terminal_data;
        _sb = new StringBuilder();

        // Both setups select ar_external_id and bk_external_id, which the Location paths read.
        if ( m_is_center )
        {
          _sb.AppendLine("    SELECT   terminals.*, pv_name, bk_name, bk_area_id, ar_name, ar_external_id, bk_external_id, ar_smoking ");
        }
        else
        {
          _sb.AppendLine("    SELECT   terminals.*, pv_name, bk_name, bk_area_id, ar_name, ar_external_id, bk_external_id, ar_smoking ");
        }
        // Correlated subquery giving each terminal the name of the terminal its te_server_id
        // points at; NULL when there is none.
        _sb.AppendLine("           , (select srv.te_name from terminals srv where srv.te_terminal_id = terminals.te_server_id) as te_server_name "); // terminal server name

        _sb.AppendLine("      FROM   terminals                                          ");
        // In the center setup the joins add site conditions: providers only from site 0, and banks
        // and areas only from the terminal's own site. Because these are LEFT JOINs, terminals
        // without a match keep their row with NULL names.
        _sb.AppendLine(" LEFT JOIN   providers  ON te_prov_id = pv_id                   " + (m_is_center ? " AND pv_site_id = 0 " : "") );
        _sb.AppendLine(" LEFT JOIN   banks      ON te_bank_id = bk_bank_id              " + (m_is_center ? " AND bk_site_id = te_site_id " : ""));
        _sb.AppendLine(" LEFT JOIN   areas      ON bk_area_id = ar_area_id              " + (m_is_center ? " AND bk_site_id = ar_site_id " : ""));
        
        // The command is bound to the transaction's connection and transaction, so the read runs
        // inside the caller's DB_TRX.
        using ( SqlCommand sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx) )
        {
          using ( SqlDataAdapter sql_adapter = new SqlDataAdapter(sql_command) )
          {
            _terminal_data = new DataTable();
            sql_adapter.Fill(_terminal_data);
          }
        }

        m_terminal_data = _terminal_data;
  
        return true;

      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Refresh board data
    //
    //  PARAMS :
    //      - INPUT :
    //
    //      - OUTPUT :
    // 
    // RETURNS :
    //
    private static Boolean Refresh()
    {
      bool _is_ok;

      _is_ok = false;
      using (DB_TRX _db_trx = new DB_TRX())
      {
        _is_ok = LoadDBData(_db_trx.SqlTransaction);
      } // DB_TRX

      return _is_ok;
    } // Refresh

    //------------------------------------------------------------------------------
    // PURPOSE : Thread for refresh report board data when a terminal changes
    //
    //  PARAMS :
    //      - INPUT :
    //
    //      - OUTPUT :
    // 
    // RETURNS :
    //
    private static void TerminalReportThread()
    {
      int wait_hint = 0;
      wait_hint = WAIT_REFRESH_TIME;

      while ( true )
      {
        try
        {
          // Blocks until ForceRefresh signals or wait_hint elapses; either way a reload is tried
          // next. The loop never exits, and any exception is logged and retried after 10 seconds.
          m_terminals_changed.WaitOne(wait_hint);

          // While the database layer is not initialized or its connection is not open, the thread
          // polls every 500 ms without querying.
          if ( !WGDB.Initialized || WGDB.ConnectionState != ConnectionState.Open )
          {
            wait_hint = 500;

            continue;
          }

          // After a failed load the thread retries in 10 seconds instead of waiting the full
          // period; the old cache stays in use.
          if ( Refresh() == false )
          {
            wait_hint = 10*1000;
            Log.Warning("Refresh TerminalReport failed!");

            continue;
          }

          // Only a successful load restores the long wait. The value is read from
          // WAIT_REFRESH_TIME here, so a new WaitMiliseconds value takes effect from this point.
          wait_hint = WAIT_REFRESH_TIME;
        }
        catch ( Exception ex )
        {
          Log.Exception(ex);
          wait_hint = 10000;  // 10s = 10.000 ms
        }
      } //while (true)
    } // TerminalReportThread
    #endregion

    #region Public methods

    /// <summary>
    /// Reload period in milliseconds, used as is as the WaitOne timeout after each successful
    /// refresh.
    /// </summary>
    public static Int32 WaitMiliseconds
    {
      get
      {
        return WAIT_REFRESH_TIME;
      }
      set
      {
        WAIT_REFRESH_TIME = value;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Create initial data and launch the thread to refresh data
    //
    //  PARAMS :
    //      - INPUT :
    //
    //      - OUTPUT :
    // 
    // RETURNS :
    //
    public static Boolean Init()
    {
      try
      {
        Thread _th_terminal_report;

        // Launch the thread.
        _th_terminal_report = new Thread(TerminalReportThread);
        // The event starts signaled, so the first load begins at once. Init returns true without
        // waiting for it, and readers see the empty cache until that load completes.
        _th_terminal_report.Start();

        return true;
      }
      catch (Exception) { }

      // Reached only when creating or starting the thread throws.
      return false;
    }

    public static void ForceRefresh()
    {
      // Wakes the refresh thread so it reloads without waiting out the period. This returns at
      // once; the cache changes later, when that load finishes.
      m_terminals_changed.Set();
    }

    /// <summary>
    /// Builds the grid column layout for the groups selected in Type, in enum order. Type &amp;
    /// _report_type keeps the bits Type shares with each member, and a group's columns are added
    /// when that result is Provider or Location. Full is skipped, so each group is added through
    /// its own member. Example: Type = Provider adds five columns (provider, vendor, terminal,
    /// floor, denomination); adding Location appends location, area, bank and position, for nine in
    /// all.
    /// </summary>
    public static List<ColumnSettings> GetColumnStyles(ReportType Type)
    {
      List<ColumnSettings> _column_styles;
      
      _column_styles = new List<ColumnSettings>();

      foreach ( ReportType _report_type in Enum.GetValues(typeof(ReportType)) )
      {
        if ( _report_type == ReportType.Full )
        {
          continue;
        }

        switch ( Type & _report_type )
        {
          
          case ReportType.Provider:
            _column_styles.Add(new ColumnSettings(WIDTH_COL_PROVIDER, GetReportColumnName(ReportColumn.Provider), GetReportColumnName(ReportColumn.Provider), ColumnAlign.LeftCenter, MAP_COL_PROVIDER_NAME, ReportColumn.Provider));
            _column_styles.Add(new ColumnSettings(WIDTH_COL_VENDOR, GetReportColumnName(ReportColumn.Vendor), GetReportColumnName(ReportColumn.Vendor), ColumnAlign.LeftCenter, MAP_COL_VENDOR_NAME, ReportColumn.Vendor));
            // The terminal column's second header is a resource string, while the other columns
            // repeat the configured name in both headers.
            _column_styles.Add(new ColumnSettings(WIDTH_COL_TERMINAL, GetReportColumnName(ReportColumn.Terminal), Resource.String("STR_TERMINAL_REPORT_NAME"), ColumnAlign.LeftCenter, MAP_COL_TERMINAL_NAME, ReportColumn.Terminal));
            _column_styles.Add(new ColumnSettings(WIDTH_COL_FLOOR, GetReportColumnName(ReportColumn.Floor), GetReportColumnName(ReportColumn.Floor), ColumnAlign.LeftCenter, MAP_COL_FLOOR_ID, ReportColumn.Floor));
            _column_styles.Add(new ColumnSettings(WIDTH_COL_ACCOUNT_DENOMINATION, GetReportColumnName(ReportColumn.AccountDenomination), GetReportColumnName(ReportColumn.AccountDenomination), ColumnAlign.RightCenter, MAP_COL_ACCOUNT_DENOMINATION, ReportColumn.AccountDenomination));
            
            break;
           
          case ReportType.Location:
            
            _column_styles.Add(new ColumnSettings(WIDTH_COL_LOCATION, GetReportColumnName(ReportColumn.Location), GetReportColumnName(ReportColumn.Location), ColumnAlign.LeftCenter, MAP_COL_LOCATION, ReportColumn.Location));
            _column_styles.Add(new ColumnSettings(WIDTH_COL_AREA, GetReportColumnName(ReportColumn.Area), GetReportColumnName(ReportColumn.Area), ColumnAlign.LeftCenter, MAP_COL_AREA, ReportColumn.Area));
            _column_styles.Add(new ColumnSettings(WIDTH_COL_BANK, GetReportColumnName(ReportColumn.Bank), GetReportColumnName(ReportColumn.Bank), ColumnAlign.LeftCenter, MAP_COL_BANK, ReportColumn.Bank));
            _column_styles.Add(new ColumnSettings(WIDTH_COL_POSITION, GetReportColumnName(ReportColumn.Position), GetReportColumnName(ReportColumn.Position), ColumnAlign.RightCenter, MAP_COL_POSITION, ReportColumn.Position));
              
            break;
        
          default:
            break;
        }
      }

      return _column_styles;
    }

    public static object GetReportData(int TerminalId, ReportColumn Column)
    {
      // Uses site 0, which matters only in the center setup, where it restricts the match to
      // te_site_id = 0.
      return GetReportData(0, TerminalId, Column);
    }

    /// <summary>
    /// Returns the raw cached value, possibly DBNull, for one column of the first row that matches
    /// the terminal. It returns null when the cache is empty, nothing matches or the lookup throws.
    /// Example in the center setup: TerminalId 17 and SiteId 3 give the filter "te_terminal_id = 17
    /// AND te_site_id = 3".
    /// </summary>
    public static object GetReportData(int SiteId, int TerminalId, ReportColumn Column)
    {
      if ( m_terminal_data == null || m_terminal_data.Rows.Count == 0 )
      {
        return null;
      }

      try
      {
        String _filter;
        DataRow[] _rows;
        
        _filter = "te_terminal_id = " + TerminalId + (m_is_center ? " AND te_site_id = " + SiteId : "");
        
        _rows = m_terminal_data.Select(_filter);
        
        if ( _rows != null && _rows.Length > 0 )
        {
          return _rows[0][ColumnMapName(Column)];
        }
      }
      catch ( Exception ex )
      {
        Log.Exception(ex);
      }

      return null;
    }

    public static List<object> GetReportDataList(int TerminalId, ReportType Type)
    {
      // Uses site 0, as the single-value overload does.
      return GetReportDataList(0, TerminalId, Type);
    }

    /// <summary>
    /// Returns the formatted values for the first row that matches the terminal, group by group in
    /// enum order and in the same column order as GetColumnStyles. It returns an empty list when
    /// the cache is empty or no row matches. If a conversion throws, the error is logged and the
    /// values added so far are returned.
    /// </summary>
    public static List<object> GetReportDataList(int SiteId, int TerminalId, ReportType Type)
    {
      List<object> _data;
      String _filter;
      DataRow[] _rows;
      DataRow _row_data;

      _data = new List<object>();

      if ( m_terminal_data == null || m_terminal_data.Rows.Count == 0 )
      {
        return _data;
      }
      
      try
      {
        _filter = "te_terminal_id = " + TerminalId + (m_is_center ? " AND te_site_id = " + SiteId : "");
        
        _rows = m_terminal_data.Select(_filter);

        if ( _rows != null && _rows.Length > 0 )
        {
          _row_data = _rows[0];

          foreach ( ReportType _report_type in Enum.GetValues(typeof(ReportType)) )
          {
            if ( _report_type == ReportType.Full )
            {
              continue;
            }

            switch ( Type & _report_type )
            {
              case ReportType.Provider:
                // Provider and terminal names are added as stored, DBNull included, while a NULL
                // vendor or floor becomes an empty string.
                _data.Add(_row_data[MAP_COL_PROVIDER_NAME]);
                _data.Add(_row_data[MAP_COL_VENDOR_NAME] != DBNull.Value ? _row_data[MAP_COL_VENDOR_NAME] : "");
                _data.Add(_row_data[MAP_COL_TERMINAL_NAME]);
                _data.Add(_row_data[MAP_COL_FLOOR_ID] != DBNull.Value ? _row_data[MAP_COL_FLOOR_ID] : "");
                String _denomination_for_account;
                _denomination_for_account = AUDIT_NONE_STRING;
                // The denomination is shown only when it is non-NULL and above zero, formatted
                // with two decimals and followed by the terminal's ISO code; with an en-US
                // culture, 1234.5 and "USD" give "1,234.50 USD". Otherwise it is "---".
                if ( _row_data[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row_data[MAP_COL_ACCOUNT_DENOMINATION]) > 0 )
                {
                  _denomination_for_account = String.Format("{0:N2}", _row_data[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row_data[MAP_COL_TERMINAL_ISO_CODE];
                }
                _data.Add(_denomination_for_account);
              
                break;
  
              case ReportType.Location:

                // A NULL position is passed on as a null Int32?. A NULL smoking flag is passed on
                // as false.
                _data.Add(Misc.LocationIDFromExternalsID(_row_data[MAP_COL_AR_EXTERNAL_ID].ToString(), _row_data[MAP_COL_BK_EXTERNAL_ID].ToString(), _row_data[MAP_COL_POSITION] == DBNull.Value ? (Int32?)null : (Int32?)_row_data[MAP_COL_POSITION], _row_data[MAP_COL_AR_SMOKING] != DBNull.Value && (Boolean)_row_data[MAP_COL_AR_SMOKING]));

                _data.Add(_row_data[MAP_COL_AREA]);
                _data.Add(_row_data[MAP_COL_BANK]);
                if ( _row_data[MAP_COL_POSITION] != null && _row_data[MAP_COL_POSITION] != DBNull.Value )
                {
                  // The "#,#" format adds group separators, so 12345 becomes "12,345" under en-US,
                  // and a position of 0 formats as an empty string. A NULL position goes into the
                  // list as DBNull.
                  _data.Add(String.Format("{0:#,#}", _row_data[MAP_COL_POSITION]));
                }
                else
                {
                  _data.Add(_row_data[MAP_COL_POSITION]);
                }

                break;
            
              default:
                break;
            }
          }
        }
      }
      catch ( Exception ex )
      {
        Log.Exception(ex);
      }

      return _data;
    }

    /// <summary>
    /// Writes per-terminal report columns into a table for the groups in Type and hands it back by
    /// reference. It returns false without changes when the cache is empty, or when a supplied
    /// table lacks te_terminal_id (or te_site_id in the center setup). Each selected group adds its
    /// columns as new string columns; if any of them already exists, Columns.Add throws and the
    /// catch runs.
    /// </summary>
    public static Boolean GetReportDataTable(ref DataTable SourceTable, ReportType Type)
    {
      if ( m_terminal_data == null || m_terminal_data.Rows.Count == 0 )
      {
        return false;
      }

      Boolean _empty_source;
      DataRow _row_data;
      DataTable _data_backup;

      _data_backup = null;
      // With a null source, a new table is filled from every cached row and handed back to the
      // caller, and later rows are written by index. With a supplied source, rows are matched by
      // terminal id, plus site id in the center setup.
      _empty_source = (SourceTable == null);

      if ( _empty_source )
      {
        SourceTable = new DataTable();
        SourceTable.Columns.Add(MAP_COL_TERMINAL_ID);

        if ( m_is_center )
        {
          SourceTable.Columns.Add(MAP_COL_SITE_ID);
        }

        foreach ( DataRow _report_row in m_terminal_data.Rows )
        {
          // Rows are added in the cache's order, so the later loops write row i of the new table
          // from row i of the cache.
          _row_data = SourceTable.Rows.Add(_report_row[MAP_COL_TERMINAL_ID]);

          if ( m_is_center )
          {
            _row_data[MAP_COL_SITE_ID] = _report_row[MAP_COL_SITE_ID];
          }
        }
      }
      else
      {
        if ( !SourceTable.Columns.Contains(MAP_COL_TERMINAL_ID) || (m_is_center && !SourceTable.Columns.Contains(MAP_COL_SITE_ID)) )
        {
          return  false;
        }
        
        // The copy lets the catch hand back the table as it was before any columns were added or
        // rows written; for a newly created table the backup stays null.
        _data_backup = SourceTable.Copy();
      }

      try
      {

        foreach ( ReportType _report_type in Enum.GetValues(typeof(ReportType)) )
        {
          if ( _report_type == ReportType.Full )
          {
            continue;
          }

          switch ( Type & _report_type )
          {
            case ReportType.Provider:
              SourceTable.Columns.Add(MAP_COL_PROVIDER_NAME);
              SourceTable.Columns.Add(MAP_COL_VENDOR_NAME);
              SourceTable.Columns.Add(MAP_COL_TERMINAL_NAME);
              SourceTable.Columns.Add(MAP_COL_FLOOR_ID);
              SourceTable.Columns.Add(MAP_COL_ACCOUNT_DENOMINATION);

              if ( _empty_source )
              {
                // Index-aligned with the rows created above. NULL values become empty strings, and
                // the denomination follows the same rule as in GetReportDataList.
                for ( int _i_drw = 0; _i_drw < m_terminal_data.Rows.Count; _i_drw++ )
                {
                  SourceTable.Rows[_i_drw][MAP_COL_PROVIDER_NAME] = m_terminal_data.Rows[_i_drw][MAP_COL_PROVIDER_NAME] != DBNull.Value ? m_terminal_data.Rows[_i_drw][MAP_COL_PROVIDER_NAME] : "";
                  SourceTable.Rows[_i_drw][MAP_COL_VENDOR_NAME]   = m_terminal_data.Rows[_i_drw][MAP_COL_VENDOR_NAME]   != DBNull.Value ? m_terminal_data.Rows[_i_drw][MAP_COL_VENDOR_NAME]   : "";
                  SourceTable.Rows[_i_drw][MAP_COL_TERMINAL_NAME] = m_terminal_data.Rows[_i_drw][MAP_COL_TERMINAL_NAME] != DBNull.Value ? m_terminal_data.Rows[_i_drw][MAP_COL_TERMINAL_NAME] : "";
                  SourceTable.Rows[_i_drw][MAP_COL_FLOOR_ID]      = m_terminal_data.Rows[_i_drw][MAP_COL_FLOOR_ID]      != DBNull.Value ? m_terminal_data.Rows[_i_drw][MAP_COL_FLOOR_ID]      : "";
                  String _denomination_for_account;
                  _denomination_for_account = AUDIT_NONE_STRING;
                  if ( m_terminal_data.Rows[_i_drw][MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(m_terminal_data.Rows[_i_drw][MAP_COL_ACCOUNT_DENOMINATION]) > 0 )
                  {
                    _denomination_for_account = String.Format("{0:N2}", m_terminal_data.Rows[_i_drw][MAP_COL_ACCOUNT_DENOMINATION]) + " " + m_terminal_data.Rows[_i_drw][MAP_COL_TERMINAL_ISO_CODE];
                  }
                  SourceTable.Rows[_i_drw][MAP_COL_ACCOUNT_DENOMINATION] = _denomination_for_account;
                }
              }
              else
              {
                foreach (DataRow _source_row in SourceTable.Rows)
                {
                  _row_data = null;
                  // Source rows with a NULL terminal id, or in the center setup a NULL site id,
                  // are left with their new columns empty. For an id with no cached match, Select
                  // returns an empty array, indexing it throws, and the catch restores the backup.
                  if ( _source_row[MAP_COL_TERMINAL_ID] != null && _source_row[MAP_COL_TERMINAL_ID] != DBNull.Value )
                  {
                    if (m_is_center)
                    {
                      if (_source_row[MAP_COL_SITE_ID] != null && _source_row[MAP_COL_SITE_ID] != DBNull.Value)
                      {
                        _row_data = m_terminal_data.Select("te_terminal_id = " + _source_row[MAP_COL_TERMINAL_ID] + " AND te_site_id = " + _source_row[MAP_COL_SITE_ID])[0];
                      }
                    }
                    else
                    {
                      _row_data = m_terminal_data.Select("te_terminal_id = " + _source_row[MAP_COL_TERMINAL_ID])[0];
                    }
                  }

                  if ( _row_data != null )
                  {
                    _source_row[MAP_COL_PROVIDER_NAME] = _row_data[MAP_COL_PROVIDER_NAME] != DBNull.Value ? _row_data[MAP_COL_PROVIDER_NAME] : "";
                    _source_row[MAP_COL_VENDOR_NAME]   = _row_data[MAP_COL_VENDOR_NAME]   != DBNull.Value ? _row_data[MAP_COL_VENDOR_NAME]   : "";
                    _source_row[MAP_COL_TERMINAL_NAME] = _row_data[MAP_COL_TERMINAL_NAME] != DBNull.Value ? _row_data[MAP_COL_TERMINAL_NAME] : "";
                    _source_row[MAP_COL_FLOOR_ID]      = _row_data[MAP_COL_FLOOR_ID]      != DBNull.Value ? _row_data[MAP_COL_FLOOR_ID]      : "";
                    String _denomination_for_account;
                    _denomination_for_account = AUDIT_NONE_STRING;
                    if ( _row_data[MAP_COL_ACCOUNT_DENOMINATION] != DBNull.Value && Convert.ToDecimal(_row_data[MAP_COL_ACCOUNT_DENOMINATION]) > 0 )
                    {
                      _denomination_for_account = String.Format("{0:N2}", _row_data[MAP_COL_ACCOUNT_DENOMINATION]) + " " + _row_data[MAP_COL_TERMINAL_ISO_CODE];
                    }
                    _source_row[MAP_COL_ACCOUNT_DENOMINATION] = _denomination_for_account;
                  }
                }                  
              }                
              break;

            case ReportType.Location:
              
              SourceTable.Columns.Add(MAP_COL_LOCATION);
              SourceTable.Columns.Add(MAP_COL_AREA);
              SourceTable.Columns.Add(MAP_COL_BANK);
              SourceTable.Columns.Add(MAP_COL_POSITION);

              if ( _empty_source )
              {

                for ( int _i_drw = 0; _i_drw < m_terminal_data.Rows.Count; _i_drw++ )
                {
                  // The location id comes from Misc.LocationIDFromExternalsID, given the area and
                  // bank external ids, the position as a nullable Int32 and the smoking flag with
                  // NULL taken as false.
                  SourceTable.Rows[_i_drw][MAP_COL_LOCATION] = Misc.LocationIDFromExternalsID(m_terminal_data.Rows[_i_drw][MAP_COL_AR_EXTERNAL_ID].ToString(), m_terminal_data.Rows[_i_drw][MAP_COL_BK_EXTERNAL_ID].ToString(), m_terminal_data.Rows[_i_drw][MAP_COL_POSITION] != DBNull.Value ? (Int32?)m_terminal_data.Rows[_i_drw][MAP_COL_POSITION] : null, m_terminal_data.Rows[_i_drw][MAP_COL_AR_SMOKING] != DBNull.Value && (Boolean)m_terminal_data.Rows[_i_drw][MAP_COL_AR_SMOKING]);

                  SourceTable.Rows[_i_drw][MAP_COL_AREA]     = m_terminal_data.Rows[_i_drw][MAP_COL_AREA]     != DBNull.Value ? m_terminal_data.Rows[_i_drw][MAP_COL_AREA]     : "";
                  SourceTable.Rows[_i_drw][MAP_COL_BANK]     = m_terminal_data.Rows[_i_drw][MAP_COL_BANK]     != DBNull.Value ? m_terminal_data.Rows[_i_drw][MAP_COL_BANK]     : "";
                  // A NULL position becomes an empty string here; in this table the position is
                  // stored unformatted, unlike the "#,#" text from GetReportDataList.
                  SourceTable.Rows[_i_drw][MAP_COL_POSITION] = m_terminal_data.Rows[_i_drw][MAP_COL_POSITION] != DBNull.Value ? m_terminal_data.Rows[_i_drw][MAP_COL_POSITION] : "";
                }
              }
              else
              {
                foreach (DataRow _source_row in SourceTable.Rows)
                {
                  _row_data = null;
                  if ( _source_row[MAP_COL_TERMINAL_ID] != null && _source_row[MAP_COL_TERMINAL_ID] != DBNull.Value )
                  {
                    
                    if ( m_is_center )
                    {
                      if ( _source_row[MAP_COL_SITE_ID] != null && _source_row[MAP_COL_SITE_ID] != DBNull.Value )
                      {
                        // Same lookup as in the Provider group, repeated for each selected group,
                        // so a supplied table is searched once per group.
                        _row_data = m_terminal_data.Select("te_terminal_id = " + _source_row[MAP_COL_TERMINAL_ID] + " AND te_site_id = " + _source_row[MAP_COL_SITE_ID])[0];
                      
                      }
                    }
                    else
                    {
                      _row_data = m_terminal_data.Select("te_terminal_id = " + _source_row[MAP_COL_TERMINAL_ID])[0];
                    }
                  }

                  if ( _row_data != null )
                  {
                    _source_row[MAP_COL_LOCATION] = Misc.LocationIDFromExternalsID(_row_data[MAP_COL_AR_EXTERNAL_ID].ToString(), _row_data[MAP_COL_BK_EXTERNAL_ID].ToString(), _row_data[MAP_COL_POSITION] != DBNull.Value ? (Int32?)_row_data[MAP_COL_POSITION] : null, _row_data[MAP_COL_AR_SMOKING] != DBNull.Value && (Boolean)_row_data[MAP_COL_AR_SMOKING]);

                    _source_row[MAP_COL_AREA]     = _row_data[MAP_COL_AREA]     != DBNull.Value ? _row_data[MAP_COL_AREA]     : "";
                    _source_row[MAP_COL_BANK]     = _row_data[MAP_COL_BANK]     != DBNull.Value ? _row_data[MAP_COL_BANK]     : "";
                    _source_row[MAP_COL_POSITION] = _row_data[MAP_COL_POSITION] != DBNull.Value ? _row_data[MAP_COL_POSITION] : "";
                  }
                }
              }
              break;

            default:
              break;
          }
        }

        // Also true when Type selects neither group; the table then holds only the id columns.
        return true;
      }
      catch ( Exception ex )
      {
        Log.Exception(ex);
        // Because SourceTable is passed by reference, the caller gets the backup copy, or null
        // when the table was created here.
        SourceTable = _data_backup;

        return false;
      }
    }

    /// <summary>
    /// Adds a fixed count per selected group, with the same masking as GetColumnStyles. For
    /// example, Provider|Location gives 4 + 4 = 8, and a Type with neither group gives 0.
    /// </summary>
    public static int NumColumns(ReportType Type)
    {
      int _num_columns;

      _num_columns = 0;
      
      foreach ( ReportType _report_type in Enum.GetValues(typeof(ReportType)) )
      {
        if ( _report_type == ReportType.Full )
        {
          continue;
        }

        switch ( Type & _report_type )
        {
          case ReportType.Provider:
            _num_columns += NUM_COLUMNS_PROVIDER;
            break;

          case ReportType.Location:
            _num_columns += NUM_COLUMNS_LOCATION;
            break;

          default:
            break;
        }
      }

      return _num_columns;
    }

    /// <summary>
    /// Maps a report column to its cache column name; Vendor and Location have no case here and
    /// give an empty string.
    /// </summary>
    public static String ColumnMapName(ReportColumn Column)
    {
      switch ( Column )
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
        
        default:
          return "";
      }
    }

    /// <summary>
    /// Reads the display name from the "NLS.Site" general parameters under "&lt;field&gt;.Name",
    /// falling back to a resource string. For example, Bank looks up "Bank.Name" with the
    /// STR_TERMINAL_REPORT_BANK text as the default. A column without a case looks up ".Name" with
    /// an empty default.
    /// </summary>
    public static String GetReportColumnName(ReportColumn Column)
    {
      String _field_name;
      String _default_name;

      switch (Column)
      {
        case ReportColumn.Provider:
          _field_name = "Provider";
          _default_name = Resource.String("STR_TERMINAL_REPORT_PROVIDER");
          break;

        case ReportColumn.Terminal:
          _field_name = "Terminal";
          _default_name = Resource.String("STR_TERMINAL_REPORT_TERMINAL");
          break;

        case ReportColumn.Floor:
          _field_name = "Floor";
          _default_name = Resource.String("STR_MAILING_TERMINALS_WITHOUT_ACTIVITY_COLUMN_05");
          break;

        case ReportColumn.Area:
          _field_name = "Area";
          _default_name = Resource.String("STR_TERMINAL_REPORT_AREA");
          break;

        case ReportColumn.Bank:
          _field_name = "Bank";
          _default_name = Resource.String("STR_TERMINAL_REPORT_BANK");
          break;

        case ReportColumn.Position:
          _field_name = "Position";
          _default_name = Resource.String("STR_TERMINAL_REPORT_POSITION");
          break;

        case ReportColumn.AccountDenomination:
          _field_name = "AccountDenomination";
          _default_name = Resource.String("STR_TERMINAL_REPORT_ACCOUNT_DENOMINATION");
          break;

        case ReportColumn.Vendor:
          _field_name = "Vendor";
          _default_name = Resource.String("STR_TERMINAL_LABEL_TEXT_VENDOR");
          break;

        case ReportColumn.Location:
          _field_name = "Location";
          _default_name = Resource.String("STR_TERMINAL_REPORT_LOCATION");
          break;
        default:
          _field_name = String.Empty;
          _default_name = String.Empty;
          break;
      }

      return GeneralParam.GetString("NLS.Site", String.Format("{0}.Name", _field_name), _default_name);
    } // GetReportColumnName

    #endregion
  }

  /// <summary>
  /// One grid column's layout as built by GetColumnStyles: width, two header texts, the cache
  /// column it shows, alignment and the report column it stands for.
  /// </summary>
  public struct ColumnSettings
  {
    public Int32 Width;
    public String Header0;
    public String Header1;
    public String MappingName;
    public ColumnAlign Alignment;
    public ReportColumn Column;

    public ColumnSettings(Int32 Width, String Header0, String Header1, ColumnAlign Alignment, String MappingName, ReportColumn Column)
    {
      this.Width              = Width;
      this.Header0            = Header0;
      this.Header1            = Header1;
      this.MappingName        = MappingName;
      this.Alignment          = Alignment;
      this.Column             = Column;
    }
  }
}
