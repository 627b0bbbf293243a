/*
 * Builds and clears the gift-of-the-month notices for an account. GiftOfTheMonthNotification reads
 * each unread qualifying gift instance through DB_GetNotification, turns each row into "id~body"
 * with DB_NotificationMapper and joins the entries with "|". SetNotificationReadGOM sets
 * GIN_NOTIFICATION to 1 on one instance and commits only when exactly one row changed. That
 * removes the instance from later reads, because the select keeps only rows whose flag is NULL or
 * 0. Each public method opens its own DB_TRX.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.InTouch
{
    
    public class InTouchNotificationGOM
    {
        /// <summary>
        /// Ordinals of the two columns in the SELECT of GetNotificationQuery, in that order.
        /// </summary>
        private const int GIN_GIFT_INSTANCE_ID = 0;
        private const int PM_NOTIFICATION_GOM = 1;

        /// <summary>
        /// SEPARATOR1_CHAR splits an instance id from its text and SEPARATOR2_CHAR splits entries,
        /// e.g. instances 10 and 12 with bodies A and B give "10~A|12~B".
        /// </summary>
        private const String SEPARATOR1_CHAR = "~";
        private const String SEPARATOR2_CHAR = "|";

        public String GiftOfTheMonthNotification(Int64 AccountId)
        {
            List<String> _notificationGOM = new List<String>();

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // If the read throws, the list stays the empty one created above, so an error
                    // and an account with no notices both return an empty string.
                    _notificationGOM = DB_GetNotification(AccountId, _db_trx.SqlTransaction);
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return String.Join(SEPARATOR2_CHAR, _notificationGOM.ToArray());
        } // GiftOfTheMonthNotification


        public Boolean SetNotificationReadGOM(Int64 Gin_Gift_Instance_Id)
        {
            Boolean _updated = false;

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // Any other row count leaves the transaction uncommitted and the result false;
                    // exceptions are logged and also give false.
                    if (DB_SetNotificationReadGOM(Gin_Gift_Instance_Id, _db_trx.SqlTransaction))
                    {
                        _db_trx.SqlTransaction.Commit();
                        _updated = true;
                    }

                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return _updated;
        } // SetNotificationReadGOM

        private bool DB_SetNotificationReadGOM(Int64 gin_Gift_Instance_Id, SqlTransaction SqlTrx)
        { 
            using (SqlCommand _sql_command = new SqlCommand(SetNotificationReadGOM_Query(gin_Gift_Instance_Id), SqlTrx.Connection, SqlTrx))
            {
                _sql_command.Parameters.Add("@pGiftInstanceId", SqlDbType.BigInt).Value = gin_Gift_Instance_Id;

                // True only for exactly one affected row, so an unknown id that matches 0 rows
                // reports failure.
                return (_sql_command.ExecuteNonQuery() == 1);
            }
        } // DB_SetNotificationReadGOM

        private String SetNotificationReadGOM_Query(Int64 gin_Gift_Instance_Id)
        {
            StringBuilder _sb = new StringBuilder();
            // The id reaches the statement only through the @pGiftInstanceId parameter.
            _sb.AppendLine("UPDATE GIFT_INSTANCES SET GIN_NOTIFICATION = 1 ");
            _sb.AppendLine(" WHERE GIN_GIFT_INSTANCE_ID = @pGiftInstanceId");

            return _sb.ToString();
        } // SetNotificationReadGOM_Query

        private String GetNotificationQuery()
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("      SELECT    GIN_GIFT_INSTANCE_ID                                                                        ");
            _sb.AppendLine("              , ISNULL(PM_NOTIFICATION_GOM, '') AS PM_NOTIFICATION_GOM                                      ");
            _sb.AppendLine("        FROM    GIFT_INSTANCES                                                                              ");
            _sb.AppendLine("  INNER JOIN    GIFTS               ON GIN_GIFT_ID                      = GI_GIFT_ID                        ");
            _sb.AppendLine("  INNER JOIN    ACCOUNT_PROMOTIONS  ON ACCOUNT_PROMOTIONS.ACP_UNIQUE_ID = GIFT_INSTANCES.GIN_DATA_01        ");
            _sb.AppendLine("  INNER JOIN    PROMOTIONS          ON PROMOTIONS.PM_PROMOTION_ID       = ACCOUNT_PROMOTIONS.ACP_PROMO_ID   ");
            // Rows qualify when the gift is available, the instance belongs to the account, links
            // through GIN_DATA_01 to an account promotion, has GIN_POINTS 0 and is not yet flagged
            // (NULL counts as unread), and its promotion has the requested credit type and a
            // notification text.
            _sb.AppendLine("       WHERE    GI_AVAILABLE = 1                                                                            ");
            _sb.AppendLine("         AND    GIN_ACCOUNT_ID  = @pAccountId                                                               ");
            _sb.AppendLine("     AND NOT    GIN_DATA_01 IS NULL                                                                         ");
            _sb.AppendLine("         AND    GIN_POINTS = 0                                                                              ");
            _sb.AppendLine("	       AND    ISNULL(GIN_NOTIFICATION, 0) = 0                                                             ");
            _sb.AppendLine("	       AND    PM_CREDIT_TYPE = @pAccountPromoCreditType                                                   ");
            _sb.AppendLine("	       AND    PM_NOTIFICATION_GOM IS NOT NULL                                                             ");

            return _sb.ToString();
        } // GetNotificationQuery

        private List<String> DB_GetNotification(Int64 AccountId, SqlTransaction SqlTrx)
        {
            List<String> _notificationGOM = new List<String>();

            String _notificationItem = String.Empty ;


            using (SqlCommand _sql_command = new SqlCommand(GetNotificationQuery(), SqlTrx.Connection, SqlTrx))
            {
                _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                // The credit type is fixed to ACCOUNT_PROMO_CREDIT_TYPE.NR2; unlike in the public
                // methods, exceptions here are not caught and reach the caller.
                _sql_command.Parameters.Add("@pAccountPromoCreditType", SqlDbType.BigInt).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.NR2;

                using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                {
                    while (_sql_reader.Read())
                    {
                        _notificationItem = DB_NotificationMapper(_sql_reader);

                        // The mapper returns null for rows with a NULL instance id, and those rows
                        // are left out.
                        if (_notificationItem != null)
                        {
                            _notificationGOM.Add(_notificationItem);
                        }
                    }
                }

            }
            return _notificationGOM;
        }

        private String DB_NotificationMapper(SqlDataReader SqlReader)
        {
            if (SqlReader[GIN_GIFT_INSTANCE_ID] == DBNull.Value) return null;

            Int64 _ginGiftInstanceId = SqlReader.GetInt64(GIN_GIFT_INSTANCE_ID);
            String _pmNotificationBody = SqlReader.GetString(PM_NOTIFICATION_GOM);

            // Concatenation turns the Int64 into text, e.g. 10 and "Enjoy" give "10~Enjoy".
            return _ginGiftInstanceId + SEPARATOR1_CHAR + _pmNotificationBody;

        }

    }
}
