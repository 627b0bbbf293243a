/*
 * Reads and writes rows of the PLAYER_NOTIFICATION table. PlayerNotification holds one row's
 * values and can insert a new row or delete its own row by Id, while PlayerNotifications loads
 * every row into its List. One insert overload opens and commits its own DB_TRX, and the other
 * runs inside a transaction the caller supplies and leaves the commit to that caller. Each
 * database method catches exceptions and hands them to Log.Exception instead of rethrowing them.
 * The insert's timestamp comes from the server clock, not from the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
    public class PlayerNotification
    {
        /// <summary>
        /// Holds the row key PN_ID, which DeletePlayerNotification uses to pick its row; only the
        /// setter fills it, as GetPlayerNotifications does when loading.
        /// </summary>
        private Int64 m_id;
        private Int32 m_alarm_code;
        private Int64 m_account_id;
        private DateTime m_datetime;
        private Int32 m_terminal_id;
        private String m_source_name;


        public PlayerNotification()
        {

        }

        public Int64 Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public Int32 AlarmCode
        {
            get { return m_alarm_code; }
            set { m_alarm_code = value; }
        }
        public Int64 AccountId
        {
            get { return m_account_id; }
            set { m_account_id = value; }
        }
        public DateTime Datetime
        {
            get { return m_datetime; }
            set { m_datetime = value; }
        }
        public Int32 TerminaId
        {
            get { return m_terminal_id; }
            set { m_terminal_id = value; }
        }
        public String SourceName
        {
            get { return m_source_name; }
            set { m_source_name = value; }
        }

        /// <summary>
        /// Create event player notification
        /// </summary>
        public static void CreatePlayerNotification(Bralavia.Constants.Legacy.AlarmCode PlayerNotificationCode, Int32 TerminalId, String SourceName, Int64 AccountId)
        {
            // The enum is cast to Int64 because an enum does not convert implicitly, and the cast
            // lets the five-argument overload below receive it inside this method's own
            // transaction.
            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    CreatePlayerNotification((Int64)PlayerNotificationCode, TerminalId, SourceName, AccountId, _db_trx.SqlTransaction);
                    _db_trx.Commit();
                }
            }
            catch (Exception _ex)
            {
                // Errors from opening or committing the transaction are logged here and are not
                // rethrown.
                Log.Exception(_ex);
            }

        }

        /// <summary>
        /// Inserts one row on the caller's transaction and its connection; nothing here commits, so
        /// the row stays pending until the caller commits.
        /// </summary>
        public static void CreatePlayerNotification(Int64 PlayerNotificationCode, Int32 TerminalId, String SourceName, Int64 AccountId, SqlTransaction Trx)
        {
            try
            {
                StringBuilder _sb;
                _sb = new StringBuilder();
                _sb.AppendLine(" INSERT INTO  PLAYER_NOTIFICATION  ( PN_ALARM_CODE      ");
                _sb.AppendLine("                                  ,  PN_ACCOUNT_ID      ");
                _sb.AppendLine("                                  ,  PN_DATETIME        ");
                _sb.AppendLine("                                  ,  PN_TERMINAL_ID     ");
                _sb.AppendLine("                                  ,  PN_SOURCE_NAME )   ");
                _sb.AppendLine("                            VALUES ( @pAlarmCode        ");
                _sb.AppendLine("                                  ,  @pAccountId        ");
                // PN_DATETIME is set from the server's GETDATE() when the row is written, so no
                // date parameter is bound.
                _sb.AppendLine("                                  ,  GETDATE()          ");
                _sb.AppendLine("                                  ,  @pTerminalId       ");
                _sb.AppendLine("                                  ,  @pSourceName )     ");

                // SqlClient requires a command to carry the transaction whenever its connection
                // has a local transaction open, so Trx is passed along with Trx.Connection.
                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    // Parameters are bound by name, so their order here does not have to follow
                    // the column order in the SQL text.
                    _sql_cmd.Parameters.Add("@pAlarmCode", System.Data.SqlDbType.Int).Value = PlayerNotificationCode;
                    _sql_cmd.Parameters.Add("@pAccountId", System.Data.SqlDbType.BigInt).Value = AccountId;
                    // A null SourceName is treated by SqlClient as a parameter that was not
                    // supplied, so the insert throws and the exception is only logged.
                    _sql_cmd.Parameters.Add("@pSourceName", System.Data.SqlDbType.VarChar).Value = SourceName;
                    _sql_cmd.Parameters.Add("@pTerminalId", System.Data.SqlDbType.Int).Value = TerminalId;

                    _sql_cmd.ExecuteNonQuery();
                }
            }
            catch (Exception _ex)
            {
                // The caller receives no exception from a failed insert.
                Log.Exception(_ex);
            }
        }

        /// <summary>
        /// Delete a notificacion
        /// </summary>
        public void DeletePlayerNotification()
        {
            // Deletes the row whose PN_ID equals Id, in a transaction of its own; on an instance
            // that was never loaded, Id is 0 and matches only a row with key 0.
            try
            {
                StringBuilder _sb;
                _sb = new StringBuilder();
                _sb.AppendLine(" DELETE FROM  PLAYER_NOTIFICATION    ");
                _sb.AppendLine("       WHERE  PN_ID = @pId           ");

                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _sql_cmd.Parameters.Add("@pId", System.Data.SqlDbType.BigInt).Value = this.Id;

                        _sql_cmd.ExecuteNonQuery();
                    }
                    // The commit is reached only after ExecuteNonQuery returns without throwing.
                    _db_trx.Commit();
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
        }
    }

    public class PlayerNotifications
    {
        /// <summary>
        /// Stays null until GetPlayerNotifications runs or a caller assigns it.
        /// </summary>
        private List<PlayerNotification> list;

        public List<PlayerNotification> List
        {
            get { return list; }
            set { list = value; }
        }

        /// <summary>
        /// Gets player notifications from db
        /// </summary>
        public void GetPlayerNotifications()
        {
            StringBuilder _sb;
            PlayerNotification _player_notification;

             _sb = new StringBuilder();
             // A fresh list replaces any earlier contents before the query runs, so a failed load
             // leaves it empty or holding only the rows read before the error.
             List = new List<PlayerNotification>();
            // The column order fixes the ordinals used below (0 is PN_ID through 5 is
            // PN_SOURCE_NAME); with no ORDER BY, rows come in whatever order the server returns
            // them.
            _sb.AppendLine("   SELECT   PN_ID                 ");
            _sb.AppendLine("          , PN_ALARM_CODE         ");
            _sb.AppendLine("          , PN_ACCOUNT_ID         ");
            _sb.AppendLine("          , PN_DATETIME           ");
            _sb.AppendLine("          , PN_TERMINAL_ID        ");
            _sb.AppendLine("          , PN_SOURCE_NAME        ");
            _sb.AppendLine("     FROM   PLAYER_NOTIFICATION   ");

            using (DB_TRX _db_trx = new DB_TRX())
            {
                // The try sits inside the DB_TRX using block, so query errors are logged while the
                // transaction is still disposed; an error raised while constructing DB_TRX is
                // outside the try and reaches the caller.
                try
                {
                    using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        using (SqlDataReader _mssql_reader = _sql_cmd.ExecuteReader())
                        {
                            while (_mssql_reader.Read())
                            {
                                _player_notification = new PlayerNotification();
                                // Each typed getter throws on a NULL or differently typed column;
                                // for example, a NULL PN_SOURCE_NAME makes GetString(5) throw,
                                // which ends the loop and keeps only the rows already added.
                                _player_notification.Id = _mssql_reader.GetInt64(0);
                                _player_notification.AlarmCode = _mssql_reader.GetInt32(1);
                                _player_notification.AccountId = _mssql_reader.GetInt64(2);
                                _player_notification.Datetime = _mssql_reader.GetDateTime(3);
                                _player_notification.TerminaId = _mssql_reader.GetInt32(4);
                                _player_notification.SourceName = _mssql_reader.GetString(5);

                                List.Add(_player_notification);
                            }
                        } // Using _mssqlReader
                    } // SqlCommand
                }
                catch (Exception _ex)
                {
                    Log.Exception(_ex);
                }
            } // DBTrx
        }
    }
}
