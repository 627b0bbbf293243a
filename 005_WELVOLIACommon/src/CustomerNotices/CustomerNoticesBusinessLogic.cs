using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common.TITO;

namespace WELVOLIA.Common.CustomerNotices
{
    public static class CustomerNoticesBusinessLogic
    {
        /// <summary>
        /// Checks whether the notices feature is enabled or not
        /// </summary>
        /// <returns>Whether the notices functionality is enabled in GP</returns>
        public static Boolean IsCustomerNoticesEnabled()
        {
            // If the general parameter is absent, the feature counts as enabled.
            return GeneralParam.GetBoolean("Notices", "Enabled", true);
        }

        /// <summary>
        /// Gets the notices from a customer, filtered by priority option and return modes.
        /// </summary>
        /// <param name="AccountId">Target account</param>
        /// <param name="Option">Priority are to be filtered (cashier, reception...)</param>
        /// <param name="ReturnMode">Return criteria to apply (all notices, active popups...)</param>
        /// <returns>List of notices for a customer</returns>
        public static DataTable GetActiveNoticesForCustomer(Int64 AccountId, CustomerNoticesPriorityOptions Option, CustomerNoticesReturnMode ReturnMode)
        {
            DataTable _customer_notices;
            StringBuilder _sb;

            _customer_notices = new DataTable("CUSTOMER_NOTICES");

            // When popups are required but the customer has none, an empty table with no columns
            // is returned, so callers must not rely on a schema.
            if (!HasToReturnNotices(AccountId, Option, ReturnMode))
            {
                // Simply return an empty table.
                return _customer_notices;
            }
            _sb = new StringBuilder();
            _sb.AppendLine("     SELECT   CN_NOTICE_ID                                                         ");
            _sb.AppendLine("          ,   CNP_PRIORITY_ID                                                      ");
            _sb.AppendLine("          ,   CNP_PRIORITY_NAME                                                    ");
            _sb.AppendLine("          ,   ISNULL(CN_LAST_UPDATE_DATE, CN_CREATION_DATE)     AS  CN_DATE        ");
            _sb.AppendLine("          ,   GU_USERNAME                                       AS  CN_USER        ");
            _sb.AppendLine("          ,   CN_TEXT                                                              ");
            _sb.AppendLine("          ,   CN_HEADER                                                            ");
            // The status and timestamp are cast so the columns come back as an int and an 8-byte
            // array. That lets the persistence code parse CN_STATUS and cast CN_TIMESTAMP to
            // Byte[].
            _sb.AppendLine("          ,   CAST(CN_STATUS  AS INT)                           AS  CN_STATUS      ");
            // CN_STATUS_DESC and CN_MODIFIED are placeholder columns for the caller to fill in.
            // The database never supplies their values.
            _sb.AppendLine("          ,   CAST(NULL  AS NVARCHAR(50))                       AS  CN_STATUS_DESC ");
            _sb.AppendLine("          ,   CAST(0  AS BIT)                                   AS  CN_MODIFIED    ");
            _sb.AppendLine("          ,   CAST(CN_TIMESTAMP  AS VARBINARY(8))               AS  CN_TIMESTAMP   ");
            _sb.AppendLine("          ,   CN_CUSTOMER_ID                                                       ");
            _sb.AppendLine("       FROM   CUSTOMER_NOTICES                                                     ");
            _sb.AppendLine(" INNER JOIN   CUSTOMER_NOTICES_PRIORITY                                            ");
            _sb.AppendLine("         ON   CNP_PRIORITY_ID = CN_PRIORITY_ID                                     ");
            _sb.AppendLine(" INNER JOIN   GUI_USERS GU                                                         ");
            // The inner join drops any notice whose last updating user, or creating user when
            // there was no update, has no row in GUI_USERS.
            _sb.AppendLine("         ON   GU_USER_ID = ISNULL(CN_LAST_UPDATE_USER_ID, CN_CREATION_USER_ID)     ");
            _sb.AppendLine("      WHERE   CN_STATUS = @pStatus                                                 ");
            _sb.AppendLine("        AND   CN_CUSTOMER_ID = @pAccountId                                         ");
            // Notices are sorted by priority order first, then newest change first within each
            // priority.
            _sb.AppendLine("   ORDER BY   CNP_PRIORITY_ORDER ASC                                               ");
            _sb.AppendLine("          ,   ISNULL(CN_LAST_UPDATE_DATE, CN_CREATION_DATE) DESC                   ");
            
            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = CustomerNoticesStatus.Active;
                        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

                        using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                        {
                            _adapter.Fill(_customer_notices);
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                // A failed query is logged, and whatever rows were filled, usually none, are
                // returned instead of an error.
                Log.Exception(_e);
            }
            return _customer_notices;
        }

        /// <summary>
        /// Gets the proper description attached to a notice status.
        /// </summary>
        /// <param name="NoticeStatus">Status to transform</param>
        /// <returns>Pretty meaningful string to show in the GUI.</returns>
        public static String GetNoticeStatusDescription(CustomerNoticesStatus NoticeStatus)
        {
            switch (NoticeStatus)
            {
                case CustomerNoticesStatus.Inactive:
                    return Resource.String("STR_CUSTOMER_NOTICES_STATUS_DEACTIVE");
                case CustomerNoticesStatus.Active:
                    return Resource.String("STR_CUSTOMER_NOTICES_STATUS_ACTIVE");
                default:
                    return Resource.String("STR_CUSTOMER_NOTICES_STATUS_UNKNOWN");
            }
        }
        
        /// <summary>
        /// Checks whether the customer has cashier popups active or not. Query based apprach.
        /// </summary>
        /// <param name="AccountId">Target account</param>
        /// <param name="Option">Priority to query (cashier, reception...)</param>
        /// <param name="ReturnMode">Return criteria to apply (all notices, active popups...)</param>
        /// <returns>Boolean value depending if it has some notice or not</returns>
        private static Boolean HasToReturnNotices(Int64 AccountId, CustomerNoticesPriorityOptions Option, CustomerNoticesReturnMode ReturnMode)
        {
            switch (ReturnMode)
            {
                case CustomerNoticesReturnMode.ReturnAllNotices:
                    // Return all notices. So it hast the return notices.
                    return true;

                // The query in GetActiveNoticesForCustomer does not filter by the option. The
                // option only decides whether any notices are returned at all.
                case CustomerNoticesReturnMode.ReturnAllNoticesOnlyIfCustomerHasPopups:
                    // This option always implies checking the Popup flags
                    return ExistsActivePopups(AccountId, Option);

                // Unrecognized modes throw instead of silently returning nothing.
                default:
                    throw new ArgumentException(
                        String.Format("Invalid CustomerNoticesReturnMode: '{0}' in HasToReturnNotices.", ReturnMode.ToString()));
            }
        }

        /// <summary>
        /// Checks whether there exists any active popup for this account's cashier.
        /// Query based approach.
        /// </summary>
        /// <param name="AccountId">Target account</param>
        /// <param name="Option">Priority zones are to be check</param>
        /// <returns>Answer derived from querying the db</returns>
        private static Boolean ExistsActivePopups(Int64 AccountId, CustomerNoticesPriorityOptions Option)
        {
            StringBuilder _sql_text = new StringBuilder();
            _sql_text.AppendLine(" SELECT   COUNT(*)                              ");
            _sql_text.AppendLine("   FROM   CUSTOMER_NOTICES                      ");
            _sql_text.AppendLine("   JOIN   CUSTOMER_NOTICES_PRIORITY             ");
            _sql_text.AppendLine("     ON   CNP_PRIORITY_ID = CN_PRIORITY_ID      ");
            _sql_text.AppendLine("  WHERE   CN_STATUS = @pStatus                  ");
            _sql_text.AppendLine("    AND   CN_CUSTOMER_ID = @pAccountId          ");
            // Only priorities whose flag bits overlap the requested area are counted.
            _sql_text.AppendLine("    AND   (CNP_FLAGS & @pFlagOption != 0)       ");

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sql_text.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = CustomerNoticesStatus.Active;
                        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                        _cmd.Parameters.Add("@pFlagOption", SqlDbType.Int).Value = GetFlagsFromPriorityOption(Option);

                        Object _query_result = _db_trx.ExecuteScalar(_cmd);
                        // COUNT(*) always returns one row, so this null check only covers an
                        // ExecuteScalar that returns no value.
                        if (_query_result == null)
                        {
                            return false;
                        }
                        // COUNT(*) is an SQL int, which arrives as a boxed Int32, so this unboxing
                        // cast matches it.
                        return (Int32)_query_result > 0;
                    }
                }
            }
            catch (Exception _e)
            {
                Log.Exception(_e);
            }

            // An exception counts as having no popups, so the caller gets an empty table.
            return false;
        }

        /// <summary>
        /// Just a converter between both option types.
        /// </summary>
        /// <param name="Option">CustomerNoticesPriorityOption to convert</param>
        /// <returns>The appropiate converted flag</returns>
        private static CustomerNoticesPriorityFlags GetFlagsFromPriorityOption(CustomerNoticesPriorityOptions Option)
        {
            switch (Option)
            {
                case CustomerNoticesPriorityOptions.ShowInCashier:
                    return CustomerNoticesPriorityFlags.FlagShowInCashier;
                case CustomerNoticesPriorityOptions.ShowInReception:
                    return CustomerNoticesPriorityFlags.FlagShowInReception;
                case CustomerNoticesPriorityOptions.ShowInGamingTables:
                    return CustomerNoticesPriorityFlags.FlagShowInGamingTables;
                default:
                    // Every new priority option has to be mapped here, otherwise checking popups
                    // for it throws.
                    throw new ArgumentException(
                        String.Format("Invalid CustomerNoticesPriorityOptions: '{0}' in GetFlagsFromPriorityOption.", Option.ToString()));
            }
        }

        /// <summary>
        /// Gets the notice header if any
        /// </summary>
        /// <param name="NoticeId">Notice Id</param>
        /// <returns>Notice header if any</returns>
        public static String GetCustomerNoticeHeader(Int64 NoticeId)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   CN_HEADER                    ");
            _sb.AppendLine("   FROM   CUSTOMER_NOTICES             ");
            _sb.AppendLine("  WHERE   CN_NOTICE_ID  = @pNoticeId   ");

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pNoticeId", SqlDbType.BigInt).Value = NoticeId;

                        Object _obj = _db_trx.ExecuteScalar(_cmd);
                        // A missing notice gives null. A NULL header gives DBNull, which would
                        // make the String cast throw, and the catch then returns an empty string.
                        if (_obj != null)
                        {
                            return (String)_obj;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return String.Empty;
        }
    }
}
