/*
 * Writes edits to customer notices back to the database in one transaction, together with the
 * cashier and account movement records that log each edit. customerNoticeModification walks a
 * DataTable of notices and picks the rows whose text or status differ from their original values.
 * For each such row it adds movement rows to two in-memory tables, updates the notice under a
 * timestamp check and copies the result into the history table. The movement tables are saved and
 * the transaction committed only after every row has succeeded; any failure returns false before
 * Commit. recoverCurrentTimeStamp separately reads a notice's current timestamp on a transaction
 * the caller supplies.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.CustomerNotices
{
    /// <summary>
    /// Static class in charge of the Customer Notices data persistence layer
    /// </summary>
    public static class CustomerNoticesPersistenceLogic
    {
        /// <summary>
        /// Modify an existent notice
        /// </summary>
        /// <param name="Dt_customer_notices">Notices list to modify</param>
        /// <returns>Flag about the execution status</returns>
        public static bool customerNoticeModification(DataTable Dt_customer_notices)
        {
            try
            {
                // All later steps use this one transaction, which is passed down to every helper,
                // so the operation, movements, notice updates and history rows are committed
                // together by the single Commit near the end.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    long _operation_id;

                    // One operation with zero amounts is created before any row is checked; its id
                    // ties together every cashier and account movement written in this batch,
                    // however many notices change.
                    if (!Operations.DB_InsertOperation(OperationCode.CUSTOMER_NOTICE_OPERATION, CommonCashierInformation.UserId,
                        0, 0, 0, Currency.Zero, Currency.Zero, 0, 0, String.Empty, out _operation_id, _db_trx.SqlTransaction))
                    {
                        Log.Error("Customer notices persistence error -> db operation error");

                        return false;
                    }

                    // Passed by ref to AddCashierMovs on every iteration, so the master cashier
                    // movement is added only once per call, for the first modified row.
                    Boolean _is_generated_master_row;
                    Boolean _has_some_notice_changed;

                    _is_generated_master_row = false;
                    _has_some_notice_changed = false;

                    // Both tables only buffer rows; nothing is written until their Save calls
                    // after the loop, inside the same transaction.
                    CashierMovementsTable _cashier_movs_table = new CashierMovementsTable(CommonCashierInformation.CashierSessionInfo());
                    AccountMovementsTable _account_movs_table = new AccountMovementsTable(CommonCashierInformation.CashierSessionInfo());

                    // Rows are handled in table order; a failure on any row returns false at once,
                    // and earlier updates stay uncommitted because Commit is never reached.
                    foreach (DataRow _customer_notice in Dt_customer_notices.Rows)
                    {
                        // Process only if the row has been modified
                        if (!IsRowModified(_customer_notice)) continue;

                        // Set before any write, so a table whose rows are all unchanged takes the
                        // early return after the loop.
                        _has_some_notice_changed = true;

                        // Get the notice data
                        String _notice_id = _customer_notice["CN_NOTICE_ID"].ToString();
                        // A DBNull customer id becomes an empty string here and Int64.Parse throws
                        // FormatException, which the outer catch turns into false.
                        Int64 _customer_id = Int64.Parse(_customer_notice["CN_CUSTOMER_ID"].ToString());
                        // The notice id is kept as a string for the detail cashier movement and
                        // later parsed as Int32 for the update, so an id above Int32.MaxValue
                        // throws OverflowException and ends in the outer catch.
                        String _text = _customer_notice["CN_TEXT"].ToString();
                        CustomerNoticesStatus _status = (CustomerNoticesStatus)Int32.Parse(_customer_notice["CN_STATUS"].ToString());
                        // This is the timestamp read when the table was loaded;
                        // customerNoticeUpdate uses it as a concurrency token, so an edit made
                        // elsewhere since loading makes that update fail.
                        Byte[] _timeStamp = (Byte[])_customer_notice["CN_TIMESTAMP"];

                        //Insert cashier movements
                        if (!AddCashierMovs(_operation_id, _customer_id, _notice_id, ref _is_generated_master_row, _cashier_movs_table, _db_trx.SqlTransaction))
                        {
                            Log.Error("Customer notices persistence error -> cashier movements");
                            return false;
                        }

                        //Insert account movements
                        if (!AddAccountMovs(_operation_id, _customer_id, _account_movs_table, _db_trx.SqlTransaction))
                        {
                            Log.Error("Customer notices persistence error -> account movements");
                            return false;
                        }

                        // Modify notice
                        if (!customerNoticeUpdate(Int32.Parse(_notice_id), _text, _status, _timeStamp, CommonCashierInformation.UserId, _db_trx.SqlTransaction))
                        {
                            Log.Error("Customer notices persistence error -> change notice");
                            return false;
                        }
                    }

                    // Do nothing in this operation if there have not been any change.
                    if (!_has_some_notice_changed) return true;

                    //Save Cashier Movements
                    if (!_cashier_movs_table.Save(_db_trx.SqlTransaction))
                    {
                        Log.Error("Could not insert the cashier movements");
                        return false;
                    }

                    //Save Account Movements
                    if (!_account_movs_table.Save(_db_trx.SqlTransaction))
                    {
                        Log.Error("Could not insert the account movements");
                        return false;
                    }

                    // Reached only when every modified row, both movement tables and all history
                    // inserts succeeded.
                    _db_trx.Commit();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse and SQL errors from the loop, is logged by
                // message only and the method returns false without committing.
                Log.Message(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Adds the cashier movements
        /// </summary>
        /// <param name="OperationId">Id of the operation</param>
        /// <param name="CustomerId">Account Id</param>
        /// <param name="NoticeId">Notice Id</param>
        /// <param name="IsGeneratedMasterRow">Reference to indicate whether the master row has been generated or not</param>
        /// <param name="CashierMovsTable">Cashier movements table</param>
        /// <param name="Trx">Dabase Transaction</param>
        /// <returns></returns>
        private static Boolean AddCashierMovs(Int64 OperationId, Int64 CustomerId, String NoticeId, ref Boolean IsGeneratedMasterRow, CashierMovementsTable CashierMovsTable,
            SqlTransaction Trx)
        {
            // The flag is owned by the caller: while it is false, a master movement carrying the
            // customer id is added and the flag flipped, so later calls in the same batch add only
            // detail rows. Example: three modified notices give one master and three detail
            // movements, and the master names the first row's customer.
            if (!IsGeneratedMasterRow)
            {
                CashierMovsTable.Add(OperationId, CASHIER_MOVEMENT.CUSTOMER_NOTICES_MODIFICATION_MASTER, 0,
                    CustomerId, String.Empty, CustomerId.ToString());

                IsGeneratedMasterRow = true;
            }

            // One detail movement per modified notice, carrying the notice id as its text value.
            CashierMovsTable.Add(OperationId, CASHIER_MOVEMENT.CUSTOMER_NOTICES_MODIFICATION_DETAIL, 0,
                CustomerId, String.Empty, NoticeId);

            return true;
        }

        /// <summary>
        /// Adds the account movements
        /// </summary>
        /// <param name="OperationId">Id of the operation</param>
        /// <param name="CustomerId">Account Id</param>
        /// <param name="AccountMovsTable">Account movements table</param>
        /// <param name="Trx">Dabase Transaction</param>
        /// <returns></returns>
        private static Boolean AddAccountMovs(Int64 OperationId, Int64 CustomerId, AccountMovementsTable AccountMovsTable,
            SqlTransaction Trx)
        {
            MultiPromos.AccountBalance _balance;

            // Called with AccountBalance.Zero; the balance it reports back supplies the movement's
            // amounts, and if the call fails the whole batch fails.
            if (!MultiPromos.Trx_UpdateAccountBalance(CustomerId, MultiPromos.AccountBalance.Zero, out _balance, Trx))
            {
                return false;
            }

            // The current total is recorded as both the initial and the final balance, with zero
            // in the two middle amounts.
            AccountMovsTable.Add(OperationId, CustomerId, MovementType.CustomerNoticesModification,
                _balance.TotalBalance, 0, 0, _balance.TotalBalance);

            return true;
        }

        /// <summary>
        /// Checks whether the specified row has been modified.
        /// </summary>
        /// <param name="row">Row to check.</param>
        /// <returns>true whether the indicated row has been modified, false otherwise.</returns>
        private static Boolean IsRowModified(DataRow row)
        {
            // Compares current and original values as strings, so DBNull and an empty string count
            // as equal, and only changes to CN_TEXT or CN_STATUS count; edits to other columns
            // such as CN_HEADER are ignored. Example: text "Late" edited to "Late!" returns true.
            // Reading DataRowVersion.Original throws for rows that have no original version, such
            // as newly added ones.
            return !row["CN_TEXT"].ToString().Equals(row["CN_TEXT", DataRowVersion.Original].ToString()) ||
                   !row["CN_STATUS"].ToString().Equals(row["CN_STATUS", DataRowVersion.Original].ToString());
        }

        /// <summary>
        /// Modify a Customer Notice in the store.
        /// </summary>
        /// <param name="customerNoticeID">Notice id</param>
        /// <param name="text">New notice text</param>
        /// <param name="Status">New notice status</param>
        /// <param name="timeStamp">Notice timestamp read when loading</param>
        /// <param name="updateUserID">User performing the modification</param>
        /// <param name="Trx">Database Transaction</param>
        /// <returns>Flag indicating the execution status.</returns>
        private static Boolean customerNoticeUpdate(Int32 customerNoticeID, String text, CustomerNoticesStatus Status, Byte[] timeStamp, Int32 updateUserID, SqlTransaction Trx)
        {
            try
            {
                StringBuilder _sb;

                _sb = new StringBuilder();
                _sb.AppendLine("UPDATE   CUSTOMER_NOTICES                                 ");
                _sb.AppendLine("   SET   CN_TEXT  = @pText                                ");
                _sb.AppendLine("       , CN_STATUS  = @pStatus                            ");
                _sb.AppendLine("       , CN_LAST_UPDATE_DATE  = GETDATE()                 ");
                _sb.AppendLine("       , CN_LAST_UPDATE_USER_ID  = @pUserModificationID   ");
                _sb.AppendLine(" WHERE   CN_NOTICE_ID = @pCustomerNoticeID                ");
                // The timestamp condition is an optimistic concurrency check: if the row changed
                // after it was loaded its rowversion differs, no row matches and the update
                // affects zero rows.
                _sb.AppendLine("   AND   CN_TIMESTAMP = @pTimestamp                       ");

                using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _sql_command.Parameters.Add("@pText", SqlDbType.NVarChar).Value = text;

                    _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;

                    _sql_command.Parameters.Add("@pUserModificationID", SqlDbType.Int).Value = updateUserID;

                    _sql_command.Parameters.Add("@pCustomerNoticeID", SqlDbType.BigInt).Value = customerNoticeID;

                    // The loaded rowversion bytes are sent as a Timestamp parameter and compared
                    // with the stored value.
                    _sql_command.Parameters.Add("@pTimestamp", SqlDbType.Timestamp).Value = timeStamp;

                    // Zero rows means the notice id did not match or the row changed since
                    // loading; the method returns false and the caller abandons the batch.
                    if (_sql_command.ExecuteNonQuery() != 1)
                    {
                        return false;
                    }
                }

                // Insert new row in history table
                if (!InsertCustomerNoticeHistory(customerNoticeID, Trx))
                {
                    // The history row is copied after the update in the same transaction, so it
                    // holds the new text, status, update date and user.
                    return false;
                }

                return true;
            }
            catch (System.Exception e)
            {
                // Exceptions are logged by message and turned into false.
                Log.Message(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Inserts a new notice record in the history table
        /// </summary>
        /// <param name="customerNoticeID">Notice id</param>
        /// <param name="Trx">Database Transaction</param>
        /// <returns></returns>
        private static Boolean InsertCustomerNoticeHistory(Int32 customerNoticeID, SqlTransaction Trx)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            _sb.AppendLine("INSERT INTO CUSTOMER_NOTICES_HISTORY                             ");
            _sb.AppendLine("(                                                                ");
            _sb.AppendLine("           CNH_NOTICE_ID                                         ");
            _sb.AppendLine("         , CNH_PRIORITY_ID                                       ");
            _sb.AppendLine("         , CNH_HEADER                                            ");
            _sb.AppendLine("         , CNH_TEXT                                              ");
            _sb.AppendLine("         , CNH_STATUS                                            ");
            _sb.AppendLine("         , CNH_DATETIME                                          ");
            _sb.AppendLine("         , CNH_USER_ID                                           ");
            _sb.AppendLine(")                                                                ");
            _sb.AppendLine(" SELECT    CN_NOTICE_ID                                          ");
            _sb.AppendLine("         , CN_PRIORITY_ID                                        ");
            _sb.AppendLine("         , CN_HEADER                                             ");
            _sb.AppendLine("         , CN_TEXT                                               ");
            _sb.AppendLine("         , CN_STATUS                                             ");
            // After an update made by customerNoticeUpdate, CN_LAST_UPDATE_DATE is set, so ISNULL
            // picks it; the creation values are used only for notices that were never updated.
            _sb.AppendLine("         , ISNULL(CN_LAST_UPDATE_DATE, CN_CREATION_DATE)         ");
            _sb.AppendLine("         , ISNULL(CN_LAST_UPDATE_USER_ID, CN_CREATION_USER_ID)   ");
            _sb.AppendLine("   FROM    CUSTOMER_NOTICES                                      ");
            _sb.AppendLine("  WHERE    CN_NOTICE_ID = @pCustomerNoticeID                     ");

            using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
                _sql_command.Parameters.Add("@pCustomerNoticeID", SqlDbType.BigInt).Value = customerNoticeID;

                // Exactly one row must be copied; zero means no notice with that id exists.
                return _sql_command.ExecuteNonQuery() == 1;
            }
        }

        /// <summary>
        /// Reads a notice's current rowversion on the caller's transaction; returns the first row's
        /// bytes, or null when no row matches or when an exception has been logged.
        /// </summary>
        public static Byte[] recoverCurrentTimeStamp(Int32 customerNoticeID, SqlTransaction Trx)
        {
            try
            {
                StringBuilder _sb;

                _sb = new StringBuilder();
                _sb.AppendLine(" SELECT   CN_TIMESTAMP                         ");
                _sb.AppendLine("   FROM   CUSTOMER_NOTICES                     ");
                _sb.AppendLine("  WHERE   CN_NOTICE_ID  = @pCustomerNoticeID   ");

                using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _sql_command.Parameters.Add("@pCustomerNoticeID", SqlDbType.BigInt).Value = customerNoticeID;

                    using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                    {
                        // The loop returns on its first row, so at most one row is ever read.
                        while (_sql_reader.Read())
                        {
                            return (Byte[])_sql_reader.GetValue(0);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Message(e.Message);
            }

            return null;
        }

    }
}
