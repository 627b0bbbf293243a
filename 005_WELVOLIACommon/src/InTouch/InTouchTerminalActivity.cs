/*
 * Reads and writes per-terminal activity rows in the INTOUCH_TERMINAL_ACTIVITY table and lists the
 * configured InTouch server hosts. Public methods either open their own DB_TRX or run on a
 * caller's SqlTransaction, then hand off to private DB_ methods that build SQL text, bind
 * parameters and map reader columns by position into InTouchTerminalActivityModel. Saving is an
 * upsert: an existence check by terminal id picks an update or an insert in the same transaction,
 * and the database stamps the last activity time. Errors inside the DB_ methods are logged and
 * turned into null or false rather than thrown.
 */
namespace WELVOLIA.Common.InTouch
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;

    public class InTouchTerminalActivity
    {
        #region "Constants"

        /// <summary>
        /// Column ordinals into the reader; the queries use SELECT *, so these hold only while the
        /// table keeps its columns in this order.
        /// </summary>
        private const Int32 DB_TERMINAL_ID   = 0;
        private const Int32 DB_TERMINAL_NAME = 1;
        private const Int32 DB_SERVER_NAME   = 2;
        private const Int32 DB_TRAFFIC       = 3;
        private const Int32 DB_LAST_ACTIVITY = 4;

        #endregion

        #region Attributes

        /// <summary>
        /// Filled afresh by each read of ServerList.
        /// </summary>
        private List<String> m_server_list; // List of InTouch servers

        #endregion

        #region Properties

        public List<String> ServerList
        {
            get
            {
                // Every get creates a new list and rereads the five general parameters, so each
                // call reflects current settings and returns a distinct list; empty settings are
                // skipped and each URL is reduced to its host.
                this.m_server_list = new List<String>();

                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url", string.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.1", string.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.2", string.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.3", string.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.4", string.Empty));

                return this.m_server_list;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get terminal activity list
        /// </summary>
        /// <param name="Filters"></param>
        public List<InTouchTerminalActivityModel> GetTerminalActivityList(List<String> Filters = null)
        {
            List<InTouchTerminalActivityModel> _terminal_activity_list;

            // The read runs in its own DB_TRX, which this method does not commit since nothing is
            // written.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                _terminal_activity_list = GetTerminalActivityList(_db_trx.SqlTransaction, Filters);
            }

            return _terminal_activity_list;
        }

        /// <summary>
        /// Get terminal activity list
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <param name="Filters"></param>
        public List<InTouchTerminalActivityModel> GetTerminalActivityList(SqlTransaction SqlTrx, List<String> Filters = null)
        {
            return DB_GetTerminalActivityList(SqlTrx, Filters);
        }

        /// <summary>
        /// Read Terminal
        /// </summary>
        /// <param name="TerminalID"></param>
        public InTouchTerminalActivityModel Read(Int32 TerminalID)
        {
            InTouchTerminalActivityModel _terminal_activity_model;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                // Returns null both when the terminal has no row and when the read fails.
                _terminal_activity_model = DB_Read(TerminalID, _db_trx.SqlTransaction);
            }

            return _terminal_activity_model;
        }

        /// <summary>
        /// Save a terminal
        /// </summary>
        /// <param name="Item"></param>
        public Boolean Save(InTouchTerminalActivityModel Item)
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                // Commit is called only after the upsert succeeds, and its result becomes the
                // return value; a failed save returns false without calling Commit.
                if (Save(Item, _db_trx.SqlTransaction))
                {
                    return _db_trx.Commit();
                }
            }

            return false;
        }

        /// <summary>
        /// Save a terminal
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="SqlTrx"></param>
        public Boolean Save(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            // The caller owns SqlTrx and decides whether to commit it.
            return DB_Save(Item, SqlTrx);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Get terminal acivity list
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <param name="Filters"></param>
        private List<InTouchTerminalActivityModel> DB_GetTerminalActivityList(SqlTransaction SqlTrx, List<String> Filters = null)
        {
            List<InTouchTerminalActivityModel> _temp_terminal_list;

            // An empty list means no rows matched, while null means the query failed, so callers
            // must tell the two apart.
            _temp_terminal_list = new List<InTouchTerminalActivityModel>();

            try
            {
                String _query;
                InTouchTerminalActivityModel _terminal_item;

                _query = DB_Read_Filtered_Query(Filters);

                using (SqlCommand _cmd = new SqlCommand(_query, SqlTrx.Connection, SqlTrx))
                {
                    using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
                    {
                        while (_sql_reader.Read())
                        {
                            _terminal_item = TerminalActivityItemMapFromSqlReader(_sql_reader, SqlTrx);
                            if (_terminal_item != null)
                            {
                                _temp_terminal_list.Add(_terminal_item);
                            }
                        }
                    }
                }

                return _temp_terminal_list;
            }
            catch (Exception _ex)
            {
                Log.Error("DB_GetTerminalActivityList --> Error on read all Terminal activity list");
                Log.Exception(_ex);
            }

            return null;
        }

        /// <summary>
        /// Read Terminal
        /// </summary>
        /// <param name="TerminalID"></param>
        /// <param name="SqlTrx"></param>
        private InTouchTerminalActivityModel DB_Read(Int32 TerminalID, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _cmd = new SqlCommand(DB_Read_ByID_Query(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.Int).Value = TerminalID;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // Only the first row is read. Unlike the list mapper, Traffic has no NULL
                        // check here, so a NULL traffic throws inside the try and the method logs
                        // and returns null.
                        if (_reader.Read())
                        {
                            return new InTouchTerminalActivityModel
                            {
                                TerminalId   = _reader.GetInt32(DB_TERMINAL_ID),
                                TerminalName = _reader.GetString(DB_TERMINAL_NAME),
                                ServerName   = _reader.GetString(DB_SERVER_NAME),
                                Traffic      = _reader.GetDecimal(DB_TRAFFIC),
                                LastActivity = _reader.GetDateTime(DB_LAST_ACTIVITY)
                            };                            
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("DB_Read_ByID --> Error reading terminal: {0}", TerminalID));
                Log.Exception(_ex);
            }

            return null;
        }

        /// <summary>
        /// Read Terminal
        /// </summary>
        /// <param name="TerminalID"></param>
        /// <param name="SqlTrx"></param>
        private  Boolean DB_Read_ByID(Int32 TerminalID, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _cmd = new SqlCommand(DB_Read_ByID_Query(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.Int).Value = TerminalID;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // Only tests whether a row exists; a read error is logged and reported as
                        // false, which DB_Save then treats as a missing row and goes on to insert.
                        if (_reader.Read())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("DB_Read_ByID --> Error reading terminal: {0}", TerminalID));
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Save a terminal
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="SqlTrx"></param>
        private Boolean DB_Save(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            // The existence check and the write share SqlTrx, so both run inside the same
            // transaction.
            if (DB_Read_ByID(Item.TerminalId, SqlTrx))
            {
                return DB_Update(Item, SqlTrx);
            }

            return DB_Insert(Item, SqlTrx);
        }

        /// <summary>
        /// Insert a terminal
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="SqlTrx"></param>
        private Boolean DB_Insert(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _cmd = new SqlCommand(DB_Insert_Query(), SqlTrx.Connection, SqlTrx))
                {
                    // ITA_LAST_ACTIVITY comes from GETDATE() in the query, so Item.LastActivity is
                    // never written by an insert or update.
                    _cmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.Int).Value = Item.TerminalId;
                    _cmd.Parameters.Add("@pTerminalName", System.Data.SqlDbType.NVarChar).Value = Item.TerminalName;
                    _cmd.Parameters.Add("@pServerName", System.Data.SqlDbType.NVarChar).Value = Item.ServerName;
                    _cmd.Parameters.Add("@pTraffic", System.Data.SqlDbType.Decimal).Value = Item.Traffic;

                    // Exactly one affected row counts as success; any other count returns false.
                    if (_cmd.ExecuteNonQuery() == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error("DB_Insert --> Error inserting a new terminal activity");
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Update a terminal
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="SqlTrx"></param>
        private Boolean DB_Update(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _cmd = new SqlCommand(DB_Update_Query(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pTerminalId",   System.Data.SqlDbType.Int).Value     = Item.TerminalId;
                    _cmd.Parameters.Add("@pTerminalName", System.Data.SqlDbType.NVarChar).Value = Item.TerminalName;
                    _cmd.Parameters.Add("@pServerName",   System.Data.SqlDbType.NVarChar).Value  = Item.ServerName;
                    _cmd.Parameters.Add("@pTraffic",      System.Data.SqlDbType.Decimal).Value   = Item.Traffic;

                    // An update that matches no row affects zero rows and returns false.
                    if (_cmd.ExecuteNonQuery() == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error("DB_Update --> Error inserting a new terminal activity");
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Read WITH Query
        /// </summary>
        /// <param name="Filters"></param>
        private String DB_Read_Filtered_Query(List<String> Filters = null)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine(" SELECT *                            ");
            _sb.AppendLine(" FROM      INTOUCH_TERMINAL_ACTIVITY ");
            // The filter block sits between FROM and ORDER BY; with no filters it adds only a
            // blank line and every row is returned, ordered by terminal id.
            _sb.AppendLine(ProcessQueryFilters(Filters));
            _sb.AppendLine(" ORDER BY  ITA_TERMINAL_ID           ");

            return _sb.ToString();
        }

        /// <summary>
        /// Read WITH Query
        /// </summary>
        private String DB_Read_ByID_Query()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("SELECT *                                 ");
            _sb.AppendLine("  FROM  INTOUCH_TERMINAL_ACTIVITY        ");
            _sb.AppendLine(" WHERE  ITA_TERMINAL_ID = @pTerminalID   ");

            return _sb.ToString();
        }

        /// <summary>
        /// Insert WITH Query
        /// </summary>
        private String DB_Insert_Query()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine(" INSERT INTO INTOUCH_TERMINAL_ACTIVITY    ");
            _sb.AppendLine("           ( ITA_TERMINAL_ID ,            ");
            _sb.AppendLine("             ITA_TERMINAL_NAME ,          ");
            _sb.AppendLine("             ITA_SERVER_NAME ,            ");
            _sb.AppendLine("             ITA_TRAFFIC ,                ");
            _sb.AppendLine("             ITA_LAST_ACTIVITY )          ");
            _sb.AppendLine(" VALUES    (                              ");
            _sb.AppendLine("             @pTerminalId ,               ");
            _sb.AppendLine("             @pTerminalName ,             ");
            _sb.AppendLine("             @pServerName ,               ");
            _sb.AppendLine("             @pTraffic ,                  ");
            _sb.AppendLine("             GETDATE() )                  ");

            return _sb.ToString();
        }

        /// <summary>
        /// Update WITH Query
        /// </summary>
        private String DB_Update_Query()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine(" UPDATE   INTOUCH_TERMINAL_ACTIVITY                  ");
            _sb.AppendLine("    SET   ITA_TERMINAL_NAME         = @pTerminalName ");
            _sb.AppendLine("        , ITA_SERVER_NAME           = @pServerName   ");
            _sb.AppendLine("        , ITA_TRAFFIC               = @pTraffic      ");
            _sb.AppendLine("        , ITA_LAST_ACTIVITY         = GETDATE()      ");
            _sb.AppendLine("  WHERE   ITA_TERMINAL_ID           = @pTerminalId   ");

            return _sb.ToString();
        }

        /// <summary>
        /// Process query filters
        /// </summary>
        /// <param name="Filters"></param>
        private String ProcessQueryFilters(List<String> Filters)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            if (Filters != null)
            {
                foreach (String _filter in Filters)
                {
                    // The builder is empty only before the first filter, so that one gets WHERE
                    // and each later one AND. Example: filters A = 1 and B = 2 produce WHERE, A =
                    // 1, AND, B = 2 on separate lines; each filter is appended as SQL text exactly
                    // as given.
                    _sb.AppendLine(_sb.ToString().Equals("") ? "WHERE" : "AND");
                    _sb.AppendLine(_filter);
                }
            }

            return _sb.ToString();
        }

        /// <summary>
        /// Create a terminal activity from SqlDataReader
        /// </summary>
        /// <param name="SqlReader"></param>
        /// <param name="SqlTrx"></param>
        private InTouchTerminalActivityModel TerminalActivityItemMapFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
        {
            InTouchTerminalActivityModel _terminalActivity;

            _terminalActivity = new InTouchTerminalActivityModel();

            // When mapping fails the error is logged with the terminal id read again from the
            // reader, and the partly filled model is still returned and added to the list.
            if (!DB_TerminalActivityListItemDataMapper(_terminalActivity, SqlReader, SqlTrx))
            {
                Log.Error(String.Format("InTouchTerminalActivityModel.TerminalActivitytemMappFromSqlReader -> Error on load TerminalId: {0}",  SqlReader.GetInt32(DB_TERMINAL_ID)));
            }

            return _terminalActivity;
        }

        /// <summary>
        /// Get terminal activity from sql reader
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="SqlReader"></param>
        /// <param name="SqlTrx"></param>
        private Boolean DB_TerminalActivityListItemDataMapper(InTouchTerminalActivityModel Item, SqlDataReader SqlReader, SqlTransaction SqlTrx)
        {
            try
            {
                Item.TerminalId   = SqlReader.GetInt32(DB_TERMINAL_ID);
                Item.TerminalName = SqlReader.GetString(DB_TERMINAL_NAME);
                Item.ServerName   = SqlReader.GetString(DB_SERVER_NAME);
                // A NULL traffic maps to 0; the other columns are read without NULL checks, so a
                // NULL in any of them throws and lands in the catch.
                Item.Traffic      = SqlReader.IsDBNull(DB_TRAFFIC) ? 0 : SqlReader.GetDecimal(DB_TRAFFIC);
                Item.LastActivity = SqlReader.GetDateTime(DB_LAST_ACTIVITY);

                return true;
            }
            catch (Exception _ex)
            {
                Log.Error("Error on DB_TerminalActivityListItemDataMapper");
                Log.Exception(_ex);
            }

            Item = null;

            return false;
        }

        /// <summary>
        /// Add input string to list
        /// </summary>
        /// <param name="ServerURL"></param>
        private void AddServerToList(String ServerURL)
        {
            if (!ServerURL.Equals(""))
            {
                this.m_server_list.Add(ExtractHostName(ServerURL));
            }
        }

        /// <summary>
        /// Extract server name from string
        /// </summary>
        /// <param name="ServerURL"></param>
        private String ExtractHostName(String ServerURL)
        {
            return ServerURL.Replace("https://", "").Replace("http://", "").Split('/')[0];
        }
        
        #endregion
    }

    /// <summary>
    /// One activity row; TerminalName is the only property with logic.
    /// </summary>
    public class InTouchTerminalActivityModel
    {
        #region Attributes
        String m_terminal_name;
        #endregion

        #region Properties
        public Int32 TerminalId { get; set; }
        public String TerminalName
        {
            get
            {
                return this.m_terminal_name;
            }
            set
            {
                this.m_terminal_name = value;

                // Bracket characters are removed but the text between them is kept, e.g. [T01]
                // Slot A becomes T01 Slot A; names without brackets are stored as given.
                if (value.Contains("[") || value.Contains("]"))
                {
                    this.m_terminal_name=FormatTerminalName(value);
                }
            }
        }
        public String ServerName { get; set; }
        public Decimal Traffic { get; set; }
        public DateTime LastActivity { get; set; }
        #endregion

        #region constructors

        public InTouchTerminalActivityModel() {}

        public InTouchTerminalActivityModel(Int32 TerminalId, String TerminalName, String ServerName, Decimal Traffic, DateTime LastActivity)
        {
            this.TerminalId   = TerminalId;
            // Assigns through the property, so the bracket stripping applies here too.
            this.TerminalName = TerminalName;
            this.ServerName   = ServerName;
            this.Traffic      = Traffic;
            this.LastActivity = LastActivity;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Delete ' [ ... ] ' from terminal name in the db
        /// </summary>
        /// <param name="TerminalName"></param>
        private String FormatTerminalName(String TerminalName)
        {
            // DB value: '[XXXX] Name of terminal'
            return TerminalName.Replace("[", "").Replace("]", "");
        }
        #endregion
    }
}
