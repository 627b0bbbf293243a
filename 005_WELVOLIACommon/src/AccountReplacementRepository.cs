/*
 * Reads and writes CARDS_REPLACEMENT_HISTORY rows that tie an account to a card's track data,
 * remote type, activation flag and in-use flag. Create inserts a row that starts in use.
 * ActiveCard and DisableCard change flags on rows matched by account and track data. The
 * IsUsedCard, IsCardActive and GetLastTrackNumberActive queries read those rows back. Methods
 * taking a SqlTransaction run inside the caller's transaction, while IsUsedCard and
 * GetLastTrackNumberActive open their own DB_TRX. Write methods log exceptions and return false,
 * and read methods let exceptions propagate.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace WELVOLIA.Common
{
    public class AccountReplacementRepository
    {
        /// <summary>
        /// Returns true once the insert runs without throwing; the affected-row count is not read.
        /// Any exception is logged and gives false.
        /// </summary>
        public static Boolean Create(AccountReplacementHistoryDTO model, SqlTransaction SqlTrx)
        {
            Boolean _result;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("INSERT INTO CARDS_REPLACEMENT_HISTORY     ");
                sb.AppendLine("		(CRH_OLD_TRACK_DATA                    ");
                sb.AppendLine("		,CRH_NEW_TRACK_DATA                    ");
                sb.AppendLine("		,CRH_REPLACEMENT_DATE                  ");
                sb.AppendLine("		,CRH_REMOTE_TYPE                       ");
                sb.AppendLine("		,CRH_REMOTE_ACTIVATION                 ");
                sb.AppendLine("		,CRH_IS_IN_USE                         ");
                sb.AppendLine("		,CRH_ACCOUNT_ID                        ");
                sb.AppendLine("		,CRH_OPERATION_ID)                     ");
                sb.AppendLine("VALUES  (@pOldTrackData                   ");
                sb.AppendLine("        ,@pNewTrackData                   ");
                sb.AppendLine("	       ,@pReplacementDate                ");
                sb.AppendLine("	       ,@pRemoteType                     ");
                sb.AppendLine("	       ,@pRemoteActivation               ");
                sb.AppendLine("	       ,@pIsInUse                        ");
                sb.AppendLine("	       ,@pAccountID                      ");
                sb.AppendLine("	       ,@pOperationID)                   ");

                using (SqlCommand _sql_command = new SqlCommand(sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    // A null OldTrackData is sent as DBNull, so the first card of an account is
                    // stored with NULL old track data.
                    _sql_command.Parameters.Add("@pOldTrackData", SqlDbType.NVarChar).Value = (Object)model.OldTrackData ?? DBNull.Value;
                    _sql_command.Parameters.Add("@pNewTrackData", SqlDbType.NVarChar).Value = model.NewTrackData;
                    // The replacement date is the application's local time.
                    // GetLastTrackNumberActive orders by this column to pick the latest card.
                    _sql_command.Parameters.Add("@pReplacementDate", SqlDbType.DateTime).Value = DateTime.Now;
                    _sql_command.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = model.RemoteCardType;
                    _sql_command.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = model.IsCardActive;
                    // Every new row starts in use; DisableCard later clears this flag.
                    _sql_command.Parameters.Add("@pIsInUse", SqlDbType.Bit).Value = true;
                    _sql_command.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = model.AccountID;
                    _sql_command.Parameters.Add("@pOperationID", SqlDbType.BigInt).Value = model.OperationID;


                    _sql_command.ExecuteNonQuery();
                    _result = true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                _result = false;
            }
            return _result;
        }

        /// <summary>
        /// This is the only caller of RemoteActivationUpdate, so within this class the activation
        /// flag is only ever set to true.
        /// </summary>
        public static Boolean ActiveCard(long accountID, string trackData, SqlTransaction sqlTrx)
        {
            return RemoteActivationUpdate(accountID, trackData, true, sqlTrx);
        }

        /// <summary>
        /// Clears the in-use flag on every row matching the account and track data, which can be
        /// several rows. Returns true even when no row matched.
        /// </summary>
        public static Boolean DisableCard(long accountID, string trackData, SqlTransaction SqlTrx)
        {
            Boolean _result;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("UPDATE CARDS_REPLACEMENT_HISTORY                             ");
                sb.AppendLine(" SET CRH_IS_IN_USE = @pIsInUse                               ");
                sb.AppendLine("WHERE CRH_ACCOUNT_ID = @pAccountID                           ");
                sb.AppendLine(" AND  CRH_NEW_TRACK_DATA = @pTrackData                       ");

                using (SqlCommand _sql_command = new SqlCommand(sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pIsInUse", SqlDbType.Bit).Value = false;
                    _sql_command.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
                    _sql_command.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;

                    _sql_command.ExecuteNonQuery();
                    _result = true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                _result = false;
            }
            return _result;
        }

        /// <summary>
        /// Counts rows whose new track data and remote type match, across all accounts and
        /// regardless of the in-use or activation flags. It opens its own DB_TRX instead of joining
        /// a caller's transaction. A database error propagates to the caller.
        /// </summary>
        public static Boolean IsUsedCard(string trackData, RemoteCardType cardType)
        {
            StringBuilder sb;
            int _trackDataCount = 0;

            sb = new StringBuilder();
            sb.AppendLine("SELECT COUNT(CRH_NEW_TRACK_DATA)                     ");
            sb.AppendLine("FROM   CARDS_REPLACEMENT_HISTORY                     ");
            sb.AppendLine("WHERE  CRH_NEW_TRACK_DATA = @pTrackData              ");
            sb.AppendLine("  AND  CRH_REMOTE_TYPE = @pRemoteType                ");

            using (DB_TRX _trx = new DB_TRX())
            {
                using (SqlCommand _sql_cmd = new SqlCommand(sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                {
                    _sql_cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;
                    _sql_cmd.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = cardType;

                    // COUNT returns an int, so the direct cast matches the scalar's type.
                    _trackDataCount = (int)_sql_cmd.ExecuteScalar();
                }
            }

            // A count of 0 means the card was never recorded for this type. Any positive count,
            // duplicates included, gives true.
            if (_trackDataCount <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when any row for this account and remote type has the activation flag set. The
        /// in-use flag is not checked, so a disabled but activated row still counts.
        /// </summary>
        public static Boolean IsCardActive(long accountID, RemoteCardType cardType, SqlTransaction SqlTrx)
        {
            int _result = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT COUNT(CRH_NEW_TRACK_DATA)                     ");
            sb.AppendLine("FROM   CARDS_REPLACEMENT_HISTORY                     ");
            sb.AppendLine("WHERE  CRH_ACCOUNT_ID = @pAccountID                  ");
            sb.AppendLine("  AND  CRH_REMOTE_ACTIVATION = @pRemoteActivation    ");
            sb.AppendLine("  AND  CRH_REMOTE_TYPE = @pRemoteType                ");
            using (SqlCommand _sql_cmd = new SqlCommand(sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
                _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
                _sql_cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = true;
                _sql_cmd.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = cardType;
                _result = (int)_sql_cmd.ExecuteScalar();
            }
            if (_result <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches by track data alone, across every account and remote type, and ignores the
        /// in-use flag.
        /// </summary>
        public static Boolean IsCardActive(String trackData, SqlTransaction SqlTrx)
        {
            int _result = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT COUNT(CRH_NEW_TRACK_DATA)                     ");
            sb.AppendLine("FROM   CARDS_REPLACEMENT_HISTORY                     ");
            sb.AppendLine("WHERE  CRH_NEW_TRACK_DATA    = @pTrackData           ");
            sb.AppendLine("  AND  CRH_REMOTE_ACTIVATION = @pRemoteActivation    ");

            using (SqlCommand _sql_cmd = new SqlCommand(sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
                _sql_cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;
                _sql_cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = true;
                _result = (int)_sql_cmd.ExecuteScalar();
            }
            if (_result <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the new track data of the activated row with the latest replacement date for
        /// this account and type, or an empty string when there is none. If two rows share the same
        /// date, the query does not fix which one is returned.
        /// </summary>
        public static String GetLastTrackNumberActive(long accountID, RemoteCardType cardType)
        {
            String _result = String.Empty;

            StringBuilder sb = new StringBuilder();
            DataTable _tempDataTable = new DataTable();
            sb.AppendLine("SELECT TOP 1 CRH_NEW_TRACK_DATA                     ");
            sb.AppendLine("FROM  CARDS_REPLACEMENT_HISTORY                     ");
            sb.AppendLine("WHERE CRH_ACCOUNT_ID = @pAccountID                  ");
            sb.AppendLine("  AND CRH_REMOTE_TYPE = @pRemoteType                ");
            sb.AppendLine("  AND CRH_REMOTE_ACTIVATION = @pRemoteActivation    ");
            sb.AppendLine("ORDER BY CRH_REPLACEMENT_DATE DESC                  ");

            using (DB_TRX _trx = new DB_TRX())
            {
                using (SqlCommand _sql_cmd = new SqlCommand(sb.ToString(), _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                {
                    _sql_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
                    _sql_cmd.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = cardType;
                    _sql_cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = true;
                    using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
                    {
                        _sql_da.Fill(_tempDataTable);
                    }
                }
            }
            if (_tempDataTable.Rows.Count > 0)
            {
                // A NULL track data value converts to an empty string through DBNull.ToString.
                _result = _tempDataTable.Rows[0]["CRH_NEW_TRACK_DATA"].ToString();
            }
            return _result;
        }

        /// <summary>
        /// Edit the flag IsCardActive
        /// </summary>
        private static Boolean RemoteActivationUpdate(long accountID, string trackData, Boolean isActiveCard, SqlTransaction SqlTrx)
        {
            Boolean _result;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("UPDATE CARDS_REPLACEMENT_HISTORY                             ");
                sb.AppendLine(" SET CRH_REMOTE_ACTIVATION = @pRemoteActivation              ");
                sb.AppendLine("WHERE CRH_ACCOUNT_ID = @pAccountID                           ");
                sb.AppendLine(" AND  CRH_NEW_TRACK_DATA = @pTrackData                       ");

                using (SqlCommand _sql_command = new SqlCommand(sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = isActiveCard;
                    _sql_command.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
                    _sql_command.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;

                    // Updates every row matching the account and track data and returns true even
                    // when no row matched. Exceptions are logged and give false.
                    _sql_command.ExecuteNonQuery();
                    _result = true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                _result = false;
            }
            return _result;
        }

    }
}
