using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.InTouch
{
    /// <summary>
    /// Reads and upserts INTOUCH_TERMINAL_ACTIVITY rows keyed by terminal id, and lists the
    /// configured InTouch servers.
    /// </summary>
    public class InTouchTerminalActivity
    {
        #region Private Constants

        /// <summary>
        /// These ordinals assume SELECT * returns id, name, server, traffic and last activity in
        /// that order. Adding or reordering table columns shifts them.
        /// </summary>
        private const int DB_TERMINAL_ID = 0;
        private const int DB_TERMINAL_NAME = 1;
        private const int DB_SERVER_NAME = 2;
        private const int DB_TRAFFIC = 3;
        private const int DB_LAST_ACTIVITY = 4;

        #endregion

        #region Public Properties

        /// <summary>Gets the list of cashier servers available.</summary>
        public List<String> ServerList
        {
            // The list is rebuilt from general params on every get, so each call returns a new
            // list reflecting current settings. The order is the base URL, then .1 to .4. Empty
            // entries are skipped and duplicate hosts are kept.
            get
            {
                m_server_list = new List<String>();

                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url", String.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.1", String.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.2", String.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.3", String.Empty));
                AddServerToList(GeneralParam.GetString("DisplayTouch", "InTouchWeb.Url.4", String.Empty));

                return m_server_list;
            }
        }

        #endregion

        #region Private Parameters
        private List<String> m_server_list;
        #endregion

        #region Public Functions

        /// <summary> Get a list of terminals activity table elements </summary>
        /// <param name="Filters">Query filters in string format</param>
        /// <returns>A list of terminal activity elements</returns>
        public List<InTouchTerminalActivityModel> GetTerminalActivityList(List<String> Filters = null)
        {
            // This only reads, so the transaction is never committed.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return GetTerminalActivityList(_db_trx.SqlTransaction, Filters);
            }
        }
        /// <summary> Get a list of terminals activity table elements </summary>
        /// <param name="SqlTrx">Sql Transaction that is being used</param>
        /// <param name="Filters">Query filters in string format</param>
        /// <returns>A list of terminal activity elements</returns>
        public List<InTouchTerminalActivityModel> GetTerminalActivityList(SqlTransaction SqlTrx, List<String> Filters = null)
        {
            return DB_GetTerminalActivityList(SqlTrx, Filters);
        }
        /// <summary> Returns a model of type InTouchTerminalActivityModel </summary>
        /// <param name="TerminalID">Unique id of the terminal that is going to be searched</param>
        /// <returns>One InTouchTerminalActivityModel element</returns>
        public InTouchTerminalActivityModel Read(Int32 TerminalID)
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return DB_Read(TerminalID, _db_trx.SqlTransaction);
            }
        }
        /// <summary> Inserts or updates a model of type InTouchTerminalActivityModel </summary>
        /// <param name="Item">Model of type InTouchTerminalActivityModel that is going to be inserted/updated</param>
        /// <returns>True if the model was inserted/updated successfully, false if not</returns>
        public Boolean Save(InTouchTerminalActivityModel Item)
        {
            // The return value is the commit result. A failed save leaves the transaction
            // uncommitted.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                if (Save(Item, _db_trx.SqlTransaction))
                {
                    return _db_trx.Commit();
                }
            }

            return false;
        }
        /// <summary> Inserts or updates a model of type InTouchTerminalActivityModel </summary>
        /// <param name="Item">Model of type InTouchTerminalActivityModel that is going to be inserted/updated</param>
        /// <param name="SqlTrx">Sql Transaction that is being used</param>
        /// <returns>True if the model was inserted/updated successfully, false if not</returns>
        public Boolean Save(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            return DB_Save(Item, SqlTrx);
        }
        #endregion

        #region Database Functions

        /// Retrieves a list with all the info contained in the INTOUCH_TERMINAL_ACTIVITY filtered table
        private List<InTouchTerminalActivityModel> DB_GetTerminalActivityList(SqlTransaction SqlTrx, List<String> Filters = null)
        {
            // Returns null on error, while a query with no rows gives an empty list. Callers must
            // handle both.
            List<InTouchTerminalActivityModel> _terminalActivityList = new List<InTouchTerminalActivityModel>();

            try
            {
                using (SqlCommand _sql_command = new SqlCommand(DB_Read_Filtered_Query(Filters), SqlTrx.Connection, SqlTrx))
                {
                    InTouchTerminalActivityModel _terminalActivity;
                    using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                    {
                        while (_sql_reader.Read())
                        {
                            // A row whose mapping fails is still added, carrying whatever fields
                            // were set before the failure.
                            _terminalActivity = TerminalActivityItemMapFromSqlReader(_sql_reader, SqlTrx);

                            if (_terminalActivity != null)
                            {
                                _terminalActivityList.Add(_terminalActivity);
                            }
                        }
                    }

                    return _terminalActivityList;
                }
            }
            catch (Exception _ex)
            {
                Log.Error("DB_GetTerminalActivityList --> Error on read all Terminal activity list");
                Log.Exception(_ex);
            }
            return null;
        }

        /// Retrieves a model of type InTouchTerminalActivityModel filtered by the TerminalID
        private InTouchTerminalActivityModel DB_Read(Int32 TerminalID, SqlTransaction SqlTrx)
        {
            try
            {
                // This uses the same ordinals as the list mapper, but a null traffic value throws
                // here. That error is logged and yields null, where the list would show 0.
                using (SqlCommand _sql_command = new SqlCommand(DB_Read_ByID_Query(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalID;

                    using (SqlDataReader _reader = _sql_command.ExecuteReader())
                    {
                        if (_reader.Read())
                        {
                            InTouchTerminalActivityModel _terminalActivity;

                            _terminalActivity = new InTouchTerminalActivityModel()
                            {
                                TerminalId = _reader.GetInt32(0),
                                TerminalName = _reader.GetString(1),
                                ServerName = _reader.GetString(2),
                                Traffic = _reader.GetDecimal(3),
                                LastActivity = _reader.GetDateTime(4)
                            };

                            return _terminalActivity;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("DB_Read_ByID --> Error reading terminal: {0}", TerminalID));
                Log.Exception(_ex);
            }

            // Null means either no such terminal or a read error.
            return null;
        }

        /// Retrieves a boolean if the terminal is already been read
        private Boolean DB_Read_ByID(Int32 TerminalID, SqlTransaction SqlTrx)
        {
            // A read error reports false, which makes DB_Save fall through to an insert.
            try
            {
                using (SqlCommand _sql_command = new SqlCommand(DB_Read_ByID_Query(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalID;
                    using (SqlDataReader _reader = _sql_command.ExecuteReader())
                    {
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

        /// Saves the model, Inserts or Updates depending of the existence of the model ID on the Database table
        private Boolean DB_Save(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            // The existence check and the write share the caller's transaction.
            if (DB_Read_ByID(Item.TerminalId, SqlTrx))
            {
                return DB_Update(Item, SqlTrx);
            }
            else
            {
                return DB_Insert(Item, SqlTrx);
            }
        }

        /// Insert a model into the Database
        private Boolean DB_Insert(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            try
            {
                // ITA_LAST_ACTIVITY comes from the server's GETDATE(). Item.LastActivity is
                // ignored on both insert and update.
                using (SqlCommand _sql_command = new SqlCommand(DB_Insert_Query(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = Item.TerminalId;
                    _sql_command.Parameters.Add("@pTerminalName", SqlDbType.NVarChar).Value = Item.TerminalName;
                    _sql_command.Parameters.Add("@pServerName", SqlDbType.NVarChar).Value = Item.ServerName;
                    _sql_command.Parameters.Add("@pTraffic", SqlDbType.Decimal).Value = Item.Traffic;

                    // Succeeds only when exactly one row is inserted.
                    if (_sql_command.ExecuteNonQuery() == 1)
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


        /// Updates an existing model into the Database
        private Boolean DB_Update(InTouchTerminalActivityModel Item, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _sql_command = new SqlCommand(DB_Update_Query(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = Item.TerminalId;
                    _sql_command.Parameters.Add("@pTerminalName", SqlDbType.NVarChar).Value = Item.TerminalName;
                    _sql_command.Parameters.Add("@pServerName", SqlDbType.NVarChar).Value = Item.ServerName;
                    _sql_command.Parameters.Add("@pTraffic", SqlDbType.Decimal).Value = Item.Traffic;
                    // Zero rows, such as a terminal removed after the existence check, reports
                    // false.
                    if (_sql_command.ExecuteNonQuery() == 1)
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

        #endregion

        #region Query methods

        /// Returns a string indicating  the query needed to read the filtered list
        private String DB_Read_Filtered_Query(List<String> Filters = null)
        {
            StringBuilder _sb = new StringBuilder();
            // SELECT * ties the mapper ordinals to the table's physical column order.
            _sb.AppendLine(" SELECT *                            ");
            _sb.AppendLine(" FROM      INTOUCH_TERMINAL_ACTIVITY ");
            // Each filter is inserted verbatim and must be a complete predicate. For example,
            // ["ITA_TRAFFIC > 0", "ITA_SERVER_NAME = 'a'"] yields WHERE ITA_TRAFFIC > 0 AND
            // ITA_SERVER_NAME = 'a'. The filters come before ORDER BY.
            _sb.AppendLine(ProcessQueryFilters(Filters));
            _sb.AppendLine(" ORDER BY  ITA_TERMINAL_ID           ");

            return _sb.ToString();
        }

        /// Returns a string indicating  the query needed to read by ID
        private String DB_Read_ByID_Query()
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("SELECT *                                 ");
            _sb.AppendLine("  FROM  INTOUCH_TERMINAL_ACTIVITY        ");
            _sb.AppendLine(" WHERE  ITA_TERMINAL_ID = @pTerminalID   ");

            return _sb.ToString();
        }

        /// Returns a string indicating  the query needed to insert a new terminal activity
        private String DB_Insert_Query()
        {
            StringBuilder _sb = new StringBuilder();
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

        /// Returns a string indicating  the query needed to update a terminal activity
        private String DB_Update_Query()
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine(" UPDATE   INTOUCH_TERMINAL_ACTIVITY                  ");
            _sb.AppendLine("    SET   ITA_TERMINAL_NAME         = @pTerminalName ");
            _sb.AppendLine("        , ITA_SERVER_NAME           = @pServerName   ");
            _sb.AppendLine("        , ITA_TRAFFIC               = @pTraffic      ");
            _sb.AppendLine("        , ITA_LAST_ACTIVITY         = GETDATE()      ");
            _sb.AppendLine("  WHERE   ITA_TERMINAL_ID           = @pTerminalId   ");

            return _sb.ToString();
        }
        #endregion

        #region Mapper and data helper methods
        /// turns the filter list into a string query
        private String ProcessQueryFilters(List<String> Filters)
        {
            StringBuilder _sb = new StringBuilder();

            if (Filters != null)
            {
                foreach (String Filter in Filters)
                {
                    // The first filter is prefixed with WHERE and later ones with AND. A null or
                    // empty list adds nothing, so all rows are returned.
                    _sb.AppendLine(_sb.ToString().Equals("") ? "WHERE" : "AND");
                    _sb.AppendLine(Filter);
                }
            }

            return _sb.ToString();
        }

        /// Sets a model of type InTouchTerminalActivityModel from a datareader
        private InTouchTerminalActivityModel TerminalActivityItemMapFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
        {
            InTouchTerminalActivityModel _itemTerminalActivity = new InTouchTerminalActivityModel();

            if (!DB_TerminalActivityListItemDataMapper(_itemTerminalActivity, SqlReader, SqlTrx))
            {
                Log.Error(String.Format("InTouchTerminalActivityModel.TerminalActivitytemMappFromSqlReader -> Error on load TerminalId: {0}", SqlReader.GetInt32(DB_TERMINAL_ID)));
            }

            return _itemTerminalActivity;
        }

        /// Sets the model data from a reader
        private Boolean DB_TerminalActivityListItemDataMapper(InTouchTerminalActivityModel Item, SqlDataReader SqlReader, SqlTransaction SqlTrx)
        {
            try
            {
                Item.TerminalId = SqlReader.GetInt32(DB_TERMINAL_ID);
                Item.TerminalName = SqlReader.GetString(DB_TERMINAL_NAME);
                Item.ServerName = SqlReader.GetString(DB_SERVER_NAME);
                // Only traffic tolerates null, as 0. A null name, server or date fails the
                // mapping.
                Item.Traffic = SqlReader.IsDBNull(DB_TRAFFIC) ? 0 : SqlReader.GetDecimal(DB_TRAFFIC);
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

        /// Adds the host name of a given url to the server list
        private void AddServerToList(String ServerURL)
        {
            // An empty string is the default for an unset parameter and adds nothing.
            if (!ServerURL.Equals(""))
            {
                m_server_list.Add(ExtractHostName(ServerURL));
            }
        }

        /// Eliminates SO and PATH from the server URL to extract its Hostname to use it as ID
        private String ExtractHostName(String ServerURL)
        {
            return ServerURL.Replace("https://", string.Empty).Replace("http://", string.Empty).Split('/')[0];
        }
        #endregion
    }
}
