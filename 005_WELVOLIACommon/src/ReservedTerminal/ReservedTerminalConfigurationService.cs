/*
 * Loads every row of RESERVED_TERMINAL_CONFIGURATION into an in-memory table when constructed,
 * using commands bound to one DB_TRX transaction, and keys that table by holder level. Save walks
 * the request's time levels, rewrites the row for each level that already exists or adds a new
 * row, then writes the changes back through the adapter's insert and update commands and commits.
 * Read hands the cached table to a factory without querying again. The transaction must exist
 * before the commands are built, because each command takes its connection and transaction from
 * it; Dispose releases the table, the adapter and the transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.ReservedTerminal
{
    public class ReservedTerminalConfigurationService : IReservedTerminalConfigurationService, IDisposable
    {
        /// <summary>
        /// Its select fills m_table once; its insert and update commands write added and modified
        /// rows back during Save.
        /// </summary>
        private SqlDataAdapter m_adapter;
        /// <summary>
        /// Cached copy of the configuration rows, keyed on RTC_HOLDER_LEVEL so Find can look rows
        /// up by level.
        /// </summary>
        private DataTable m_table;
        /// <summary>
        /// Supplies the connection and transaction shared by every command, and is committed by
        /// Save.
        /// </summary>
        private DB_TRX m_db_trx;
        
        public ReservedTerminalConfigurationService()
        {
            // Must be created first, since each Get*Command call reads m_db_trx.SqlTransaction.
            m_db_trx = new DB_TRX();

            m_table = new DataTable();
            m_adapter = new SqlDataAdapter();
            m_adapter.SelectCommand = GetReadCommand();
            m_adapter.InsertCommand = GetCreateCommand();
            // No delete command is set; Save only adds or modifies rows, so none is needed.
            m_adapter.UpdateCommand = GetUpdateCommand();
            // The select runs inside the transaction; later changes by other writers are not seen
            // by this instance.
            m_adapter.Fill(m_table);

            // Set after Fill because Rows.Find needs a primary key. If the loaded data held
            // duplicate holder levels, setting the key would throw.
            m_table.PrimaryKey = new DataColumn[] { m_table.Columns["RTC_HOLDER_LEVEL"] };
        }
        
        public ReservedTerminalResponseBase Save(ReservedTerminalSaveRequest request)
        {
            try
            {
                DataRow rowFind;
                
                // If the request lists the same level twice, the second pass finds the row the
                // first pass added and updates it instead of adding a duplicate.
                foreach (AccountTimeLevel accountTimeLevel in request.TimeLevels)
                {
                    rowFind = Find(accountTimeLevel.LevelType);

                    if (rowFind == null)
                    {
                        Create(accountTimeLevel);
                    }
                    else
                    {
                        Update(accountTimeLevel, rowFind);
                    }
                }

                // Sends an INSERT for each added row and an UPDATE for each modified row;
                // unchanged rows produce no statement.
                m_adapter.Update(m_table);
                // Commits only after every row has been written; any earlier exception skips the
                // commit.
                m_db_trx.Commit();

                // Success is reported as code 1 with a true flag.
                return ReservedTerminalResponseBaseFactory.Create(1, "Transaction complete", true);
            }
            catch (Exception ex)
            {
                // Any exception from lookup, serialization, writing or commit becomes a -1 failure
                // carrying the exception message; nothing is rethrown.
                return ReservedTerminalResponseBaseFactory.Create(-1, ex.Message, false);
            }
        }

        public ReservedTerminalResponseBase Read()
        {
            try
            {
                // Reflects the rows loaded at construction plus any changes made by Save on this
                // same instance.
                return ReservedTerminalResponseBaseFactory.Create(m_table);
            }
            catch (Exception ex)
            {
                return ReservedTerminalResponseBaseFactory.Create(-1, ex.Message, false);
            }
        }

        /// <summary>
        /// Each field is nulled after disposal, so a second Dispose call skips it.
        /// </summary>
        public void Dispose()
        {
            if (m_table != null)
            {
                m_table.Dispose();
                m_table = null;
            }

            if (m_adapter != null)
            {
                m_adapter.Dispose();
                m_adapter = null;
            }

            if (m_db_trx != null)
            {
                m_db_trx.Dispose();
                m_db_trx = null;
            }
        }

        //PRIVATE
        private SqlCommand GetReadCommand()
        {
            // The selected column names become the DataTable's columns, which Create, Update and
            // the parameter SourceColumn mappings refer to by name. The trailing spaces keep the
            // appended fragments apart.
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT RTC_HOLDER_LEVEL               ");
            sb.Append("      ,RTC_MINUTES                    ");
            sb.Append("      ,RTC_TERMINAL_LIST              ");
            sb.Append("      ,RTC_SELECTED_TERMINALS         ");
            sb.Append("      ,RTC_CREATE_DATE                ");
            sb.Append("      ,RTC_UPDATE_DATE                ");
            sb.Append("      ,RTC_ENABLED                    ");
            sb.Append("      ,RTC_COIN_IN                    ");
            sb.Append("      ,RTC_STATUS                     ");
            sb.Append("FROM RESERVED_TERMINAL_CONFIGURATION  ");

            // A command on a connection with an open transaction must carry that transaction, so
            // both are taken from m_db_trx.
            return new SqlCommand(sb.ToString(), m_db_trx.SqlTransaction.Connection, m_db_trx.SqlTransaction);
        }

        private SqlCommand GetCreateCommand()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT INTO RESERVED_TERMINAL_CONFIGURATION   ");
            sb.Append("       (RTC_HOLDER_LEVEL                      ");
            sb.Append("       ,RTC_MINUTES                           ");
            sb.Append("       ,RTC_TERMINAL_LIST                     ");
            sb.Append("       ,RTC_SELECTED_TERMINALS                ");
            sb.Append("       ,RTC_CREATE_DATE                       ");
            sb.Append("       ,RTC_UPDATE_DATE                       ");
            sb.Append("       ,RTC_ENABLED                           ");
            sb.Append("       ,RTC_COIN_IN                           ");
            sb.Append("       ,RTC_STATUS)                           ");
            sb.Append("       VALUES                                 ");
            sb.Append("       (@pHolderLevel                         ");
            sb.Append("       ,@pMinutes                             ");
            sb.Append("       ,@pTerminalList                        ");
            sb.Append("       ,@pSelectedTerminals                   ");
            sb.Append("       ,@pCreateDate                          ");
            sb.Append("       ,@pUpdateDate                          ");
            sb.Append("       ,@pEnabled                             ");
            sb.Append("       ,@pCoinIn                              ");
            sb.Append("       ,@pStatus)                             ");

            // Each parameter's SourceColumn makes the adapter copy that column's value from the
            // added row when it runs the insert.
            SqlCommand sqlCommand = new SqlCommand(sb.ToString(), m_db_trx.SqlTransaction.Connection, m_db_trx.SqlTransaction);
            sqlCommand.Parameters.Add("@pHolderLevel", SqlDbType.Int).SourceColumn = "RTC_HOLDER_LEVEL";
            sqlCommand.Parameters.Add("@pMinutes", SqlDbType.Int).SourceColumn = "RTC_MINUTES";
            sqlCommand.Parameters.Add("@pTerminalList", SqlDbType.Xml).SourceColumn = "RTC_TERMINAL_LIST";
            sqlCommand.Parameters.Add("@pSelectedTerminals", SqlDbType.Xml).SourceColumn = "RTC_SELECTED_TERMINALS";
            sqlCommand.Parameters.Add("@pCreateDate ", SqlDbType.DateTime).SourceColumn = "RTC_CREATE_DATE";
            sqlCommand.Parameters.Add("@pUpdateDate", SqlDbType.DateTime).SourceColumn = "RTC_UPDATE_DATE";
            sqlCommand.Parameters.Add("@pEnabled", SqlDbType.Bit).SourceColumn = "RTC_ENABLED";
            sqlCommand.Parameters.Add("@pCoinIn", SqlDbType.Decimal).SourceColumn = "RTC_COIN_IN";
            sqlCommand.Parameters.Add("@pStatus", SqlDbType.Decimal).SourceColumn = "RTC_STATUS";

            return sqlCommand;
        }

        private SqlCommand GetUpdateCommand()
        {
            StringBuilder sb = new StringBuilder();

            // RTC_CREATE_DATE and RTC_STATUS are not in the SET list, so they keep the values
            // written at insert time.
            sb.Append("UPDATE  RESERVED_TERMINAL_CONFIGURATION  SET         ");
            sb.Append("        RTC_MINUTES = @pMinutes                      ");
            sb.Append("       ,RTC_TERMINAL_LIST = @pTerminalList           ");
            sb.Append("       ,RTC_SELECTED_TERMINALS = @pSelectedTerminals ");
            sb.Append("       ,RTC_UPDATE_DATE =  @pUpdateDate              ");
            sb.Append("       ,RTC_ENABLED =  @pEnabled                     ");
            sb.Append("       ,RTC_COIN_IN =  @pCoinIn                      ");
            // Matches on the table's primary key, so each modified row updates at most one
            // database row.
            sb.Append("WHERE   RTC_HOLDER_LEVEL = @pHolderLevel             ");

            SqlCommand sqlCommand = new SqlCommand(sb.ToString(), m_db_trx.SqlTransaction.Connection, m_db_trx.SqlTransaction);
            sqlCommand.Parameters.Add("@pHolderLevel", SqlDbType.Int).SourceColumn = "RTC_HOLDER_LEVEL";
            sqlCommand.Parameters.Add("@pMinutes", SqlDbType.Int).SourceColumn = "RTC_MINUTES";
            sqlCommand.Parameters.Add("@pTerminalList", SqlDbType.Xml).SourceColumn = "RTC_TERMINAL_LIST";
            sqlCommand.Parameters.Add("@pSelectedTerminals", SqlDbType.Xml).SourceColumn = "RTC_SELECTED_TERMINALS";
            sqlCommand.Parameters.Add("@pUpdateDate", SqlDbType.DateTime).SourceColumn = "RTC_UPDATE_DATE";
            sqlCommand.Parameters.Add("@pEnabled", SqlDbType.Bit).SourceColumn = "RTC_ENABLED";
            sqlCommand.Parameters.Add("@pCoinIn", SqlDbType.Decimal).SourceColumn = "RTC_COIN_IN";

            return sqlCommand;
        }

        /// <summary>
        /// Casts the enum to int to match the int key column, so a level whose value is 2 finds the
        /// row with RTC_HOLDER_LEVEL 2. Returns null when no row has that level, which Save treats
        /// as the signal to create one.
        /// </summary>
        private DataRow Find(HolderLevelType levelType)
        {
            return m_table.Rows.Find(new object[] { (int)levelType });
        }

        /// <summary>
        /// Builds a new row in the Added state for the adapter to insert. The create and update
        /// dates both come from WGDB.Now, and RTC_STATUS starts at 1.
        /// </summary>
        private void Create(AccountTimeLevel accountTimeLevel)
        {
            DataRow row = m_table.NewRow();
            row["RTC_HOLDER_LEVEL"] = (int) accountTimeLevel.LevelType;
            row["RTC_MINUTES"] = accountTimeLevel.Minutes;
            row["RTC_TERMINAL_LIST"] = accountTimeLevel.TerminalList;
            // The terminals are converted by ProviderListFactory and stored as serialized XML,
            // matching the XML-typed parameter.
            row["RTC_SELECTED_TERMINALS"] = XmlSerializationHelper.CleanSerialize(ProviderListFactory.Create(accountTimeLevel.Terminals));
            row["RTC_CREATE_DATE"] = WGDB.Now;
            row["RTC_UPDATE_DATE"] = WGDB.Now;
            row["RTC_ENABLED"] = accountTimeLevel.Enabled;
            row["RTC_COIN_IN"] = accountTimeLevel.CoinIn;
            row["RTC_STATUS"] = 1;
            // Adding a row with an existing key would throw, but Save calls this only after Find
            // has returned null.
            m_table.Rows.Add(row);
        }

        /// <summary>
        /// Writes the same fields as the UPDATE command, apart from the key. Changing any field
        /// marks the row Modified, so the adapter issues an UPDATE for it.
        /// </summary>
        private void Update(AccountTimeLevel accountTimeLevel, DataRow rowFind)
        {
            rowFind["RTC_MINUTES"] = accountTimeLevel.Minutes;
            rowFind["RTC_TERMINAL_LIST"] = accountTimeLevel.TerminalList;
            rowFind["RTC_SELECTED_TERMINALS"] = XmlSerializationHelper.CleanSerialize(ProviderListFactory.Create(accountTimeLevel.Terminals));
            rowFind["RTC_UPDATE_DATE"] = WGDB.Now;
            rowFind["RTC_ENABLED"] = accountTimeLevel.Enabled;
            rowFind["RTC_COIN_IN"] = accountTimeLevel.CoinIn;
        }
    }
}
