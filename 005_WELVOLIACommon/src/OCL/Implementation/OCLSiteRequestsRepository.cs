/*
 * Stores OCL site requests in the DATACENTER_SITE_REQUESTS table: it reads the next pending
 * requests and inserts, updates, deletes and renumbers them. Each query this class builds runs
 * while holding one static lock, so repository instances in the same process never run them at the
 * same time. Insert, update, delete and renumbering run in the caller's SqlTransaction and leave
 * the commit to the caller, while reading and sequence allocation open their own DB_TRX. Insert
 * and renumbering first draw a transaction sequence id from DB_GetSequenceId, which commits
 * separately, and then write it onto the request object. Failures are logged and reported as false
 * or a possibly partial list, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Data.SqlClient;
using System.Xml;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;


namespace WELVOLIA.Common.OCL.Implementation
{
    public class OCLSiteRequestsRepository : IOCLSiteRequestsRepository
    {
        #region CONSTANTS

        const Int32 SECONDS_TO_RETRY_EXPIRED_REQUESTS = 7200; // 2 hours
        
        #endregion

        #region Static Attributes

        /// <summary>
        /// The lock is static, so it is shared by all instances and serializes the queries of every
        /// repository object in the process; it does not coordinate with other processes or with
        /// the database.
        /// </summary>
        private static Object m_lock_repository = new Object();

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Gets a List of the pending requests
        /// </summary>
        /// <returns>A List of the not processed requests</returns>
        public List<IOCLSiteRequests> GetNextPending(Int64 LastPendingRequest)
        {
            StringBuilder _sb;
            IOCLSiteRequests _site_request;
            DataTable _dt_pending_requests;
            List<IOCLSiteRequests> _list_result = new List<IOCLSiteRequests>();

            _sb = new StringBuilder();
            _site_request = null;
            _dt_pending_requests = new DataTable();

            try
            {
                // The lock is held for the whole read, including the factory call for each row, so
                // inserts and updates from other threads wait until the batch is built.
                lock (m_lock_repository)
                {
                    // Ordered by id, so the ten rows returned are the lowest ids after the given
                    // one; a caller that pages by the largest id seen does not skip rows.
                    _sb.AppendLine(" SELECT  TOP 10 DSR_REQUEST_ID                                   ");
                    _sb.AppendLine("        ,       DSR_TRANSACTION_SEQ_ID                           ");
                    _sb.AppendLine("        ,       DSR_ACCOUNT_ID                                   ");
                    _sb.AppendLine("        ,       DSR_CREATED                                      ");
                    _sb.AppendLine("        ,       DSR_LAST_UPDATED                                 ");
                    _sb.AppendLine("        ,       DSR_TYPE                                         ");
                    _sb.AppendLine("        ,       DSR_STATUS                                       ");
                    _sb.AppendLine("        ,       DSR_DETAILS                                      ");
                    _sb.AppendLine("        ,       DSR_PRIORITY                                     ");
                    _sb.AppendLine("        ,       DSR_REMAINING_TRIES                              ");
                    _sb.AppendLine("   FROM   DATACENTER_SITE_REQUESTS                               ");
                    // This condition excludes every id up to and including the given one; passing
                    // 0 takes the lowest pending ids above 0.
                    _sb.AppendLine("  WHERE   DSR_REQUEST_ID > @pLastPendingRequest                  ");
                    _sb.AppendLine("  AND     DSR_STATUS = @pPendingStatus                           ");
                    _sb.AppendLine("  ORDER BY DSR_REQUEST_ID                                        ");


                    // Reads through its own DB_TRX, which is disposed without Commit; only the
                    // factory commits it, to delete a row whose details can't be read.
                    using (DB_TRX _db_trx = new DB_TRX())
                    {
                        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                        {
                            // Status is bound as TinyInt, so the PENDING value must fit in 0..255.
                            _cmd.Parameters.Add("@pPendingStatus", SqlDbType.TinyInt).Value = (Int16)OCLSiteRequest_Status.PENDING;
                            _cmd.Parameters.Add("@pLastPendingRequest", SqlDbType.BigInt).Value = LastPendingRequest;

                            using (SqlDataAdapter _da_pending_requests = new SqlDataAdapter(_cmd))
                            {
                                _da_pending_requests.Fill(_dt_pending_requests);
                            }

                            // With no rows the early return is skipped and the same empty list is
                            // returned at the end.
                            if (_dt_pending_requests.Rows.Count > 0)
                            {
                                foreach (DataRow _dr_request in _dt_pending_requests.Rows)
                                {
                                    // The factory receives this read transaction, so any database
                                    // work it does runs in the same DB_TRX.
                                    _site_request = OCLSiteRequestsFactory.CreateRequestFromDataRow(_dr_request, _db_trx.SqlTransaction);

                                    _list_result.Add(_site_request);
                                }
                                return _list_result;
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // Exceptions are logged, not rethrown, and the list built so far is returned; it
                // is empty if the failure came before the first row.
                Log.Exception(_ex);
            }

            return _list_result;
        } // GetNextPending 

        /// <summary>
        /// Inserts a request in the repository.
        /// </summary>
        public Boolean DB_InsertRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
        {
            SqlParameter _sql_pram;
            String _xml_detail = String.Empty;
            Int64 _transaction_sequence = 0;

            try
            {
                // The sequence id is drawn before the lock and is committed by DB_GetSequenceId,
                // so it is not rolled back with SqlTrx if the insert then fails.
                if (!DB_GetSequenceId(out _transaction_sequence))
                {
                    Log.Error("OpenCloseLoop==> DB_GetSequenceId() Error Getting SequeceId.");

                    return false;
                }

                // The id is written onto the request before the insert, so the object keeps the
                // new sequence id even when the method returns false.
                SiteRequest.RequestTransactionSequenceId = _transaction_sequence;

                lock (m_lock_repository)
                {
                    StringBuilder _sql_strb;

                    _sql_strb = new StringBuilder();
                    // Serialization happens before the command is built; an exception from
                    // DetailsSerialize is caught below and reported as false.
                    _xml_detail = SiteRequest.DetailsSerialize();

                    _sql_strb.AppendLine(" INSERT INTO DATACENTER_SITE_REQUESTS ");
                    _sql_strb.AppendLine("           ( DSR_ACCOUNT_ID           ");
                    _sql_strb.AppendLine("           , DSR_TRANSACTION_SEQ_ID   ");
                    _sql_strb.AppendLine("           , DSR_TYPE                 ");
                    _sql_strb.AppendLine("           , DSR_STATUS               ");
                    _sql_strb.AppendLine("           , DSR_DETAILS              ");
                    _sql_strb.AppendLine("           , DSR_PRIORITY             ");
                    _sql_strb.AppendLine("           , DSR_REMAINING_TRIES      ");
                    _sql_strb.AppendLine("           )                          ");
                    _sql_strb.AppendLine("      VALUES                          ");
                    _sql_strb.AppendLine("           ( @pAccountId              ");
                    _sql_strb.AppendLine("           , @pTransactionSequenceId  ");
                    _sql_strb.AppendLine("           , @pType                   ");
                    _sql_strb.AppendLine("           , @pStatus                 ");
                    _sql_strb.AppendLine("           , @pDetails                ");
                    _sql_strb.AppendLine("           , @pPriority               ");
                    _sql_strb.AppendLine("           , @pRemainingTries         ");
                    _sql_strb.AppendLine("           )                          ");
                    // SCOPE_IDENTITY returns the identity created by this insert in this scope, so
                    // identities made by triggers or other sessions are not read back.
                    _sql_strb.AppendLine(" SET @pRequestId = SCOPE_IDENTITY()   ");

                    // SqlTrx must carry an open connection; a null SqlTrx throws inside the try
                    // and is reported as false.
                    using (SqlCommand _cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
                    {
                        _cmd.Parameters.Add("@pTransactionSequenceId", SqlDbType.BigInt).Value = SiteRequest.RequestTransactionSequenceId;
                        _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = SiteRequest.RequestAccountId;
                        _cmd.Parameters.Add("@pType", SqlDbType.TinyInt).Value = (Int32)SiteRequest.RequestType;
                        _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = (Int32)SiteRequest.RequestStatus;
                        _cmd.Parameters.Add("@pDetails", SqlDbType.Xml).Value = _xml_detail;
                        _cmd.Parameters.Add("@pPriority", SqlDbType.TinyInt).Value = (Int32)SiteRequest.RequestPriority;
                        // TinyInt columns hold 0..255, so a type, status, priority or remaining
                        // tries value outside that range makes the command fail and the method
                        // return false.
                        _cmd.Parameters.Add("@pRemainingTries", SqlDbType.TinyInt).Value = SiteRequest.RequestNumRemainingTries;

                        _sql_pram = new SqlParameter("@pRequestId", SqlDbType.BigInt);
                        _sql_pram.Direction = ParameterDirection.Output;
                        _cmd.Parameters.Add(_sql_pram);

                        // RequestId is set only when exactly one row was inserted; otherwise the
                        // request keeps its previous id and false is returned.
                        if (_cmd.ExecuteNonQuery() == 1)
                        {
                            SiteRequest.RequestId = (Int64)_sql_pram.Value;

                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Updates a request in the repository.
        /// </summary>
        public Boolean DB_UpdateRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
        {
            try
            {
                lock (m_lock_repository)
                {
                    StringBuilder _sql_strb;

                    _sql_strb = new StringBuilder();

                    // Details, account id and sequence id are not written here;
                    // DB_UpdateRequestSequenceId handles the sequence id.
                    _sql_strb.AppendLine(" UPDATE   DATACENTER_SITE_REQUESTS                   ");
                    // The last-updated time comes from the database clock, not from the request's
                    // RequestLastUpdated.
                    _sql_strb.AppendLine("    SET   DSR_LAST_UPDATED        = GETDATE()        ");
                    _sql_strb.AppendLine("        , DSR_REMAINING_TRIES     = @pRemainingTries ");
                    _sql_strb.AppendLine("        , DSR_STATUS              = @pStatus         ");
                    _sql_strb.AppendLine("        , DSR_TYPE                = @pType           ");
                    _sql_strb.AppendLine("        , DSR_PRIORITY            = @pPrioriry       ");
                    _sql_strb.AppendLine("  WHERE   DSR_REQUEST_ID          = @pRequestId      ");

                    using (SqlCommand _cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
                    {
                        _cmd.Parameters.Add("@pRemainingTries", SqlDbType.Int).Value = SiteRequest.RequestNumRemainingTries;
                        _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = SiteRequest.RequestStatus;
                        _cmd.Parameters.Add("@pType", SqlDbType.TinyInt).Value = SiteRequest.RequestType;
                        _cmd.Parameters.Add("@pPrioriry", SqlDbType.TinyInt).Value = SiteRequest.RequestPriority;
                        _cmd.Parameters.Add("@pRequestId", SqlDbType.BigInt).Value = SiteRequest.RequestId;

                        // Zero affected rows, as when the id no longer exists, gives false without
                        // an exception.
                        if (_cmd.ExecuteNonQuery() == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes a request in the repository.
        /// </summary>
        public Boolean DB_DeleteRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
        {
            // Deletes by RequestId only; nothing else on the request is checked.
            return DB_DeleteRequestById(SiteRequest.RequestId, SqlTrx);
        }

        /// <summary>
        /// Deletes a request in the repository.
        /// </summary>
        public Boolean DB_DeleteRequestById(Int64 RequestId, SqlTransaction SqlTrx)
        {
            try
            {
                lock (m_lock_repository)
                {
                    StringBuilder _sql_strb;

                    _sql_strb = new StringBuilder();

                    _sql_strb.AppendLine(" DELETE FROM DATACENTER_SITE_REQUESTS ");
                    _sql_strb.AppendLine("  WHERE DSR_REQUEST_ID = @pRequestId  ");

                    using (SqlCommand _cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
                    {
                        _cmd.Parameters.Add("@pRequestId", SqlDbType.BigInt).Value = RequestId;

                        // Returns true only when exactly one row was deleted; a missing id gives
                        // false.
                        if (_cmd.ExecuteNonQuery() == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Updates the request sequence id with a new one.
        /// </summary>
        public Boolean DB_UpdateRequestSequenceId(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
        {
            Int64 _transaction_sequence_id;
            _transaction_sequence_id = 0;
            String _request_xml_detail = String.Empty;

            try
            {
                // Draws a fresh sequence id through DB_GetSequenceId, which commits on its own
                // before this update runs in SqlTrx.
                if (!DB_GetSequenceId(out _transaction_sequence_id))
                {
                    Log.Error("OpenCloseLoop==> DB_GetSequenceId() Error Getting SequeceId.");

                    return false;
                }

                // The object gets the new id before the update, so it differs from the stored row
                // if the update then fails.
                SiteRequest.RequestTransactionSequenceId = _transaction_sequence_id;

                lock (m_lock_repository)
                {
                    StringBuilder _sql_strb;

                    _sql_strb = new StringBuilder();

                    _sql_strb.AppendLine(" UPDATE   DATACENTER_SITE_REQUESTS                          ");
                    _sql_strb.AppendLine("    SET   DSR_TRANSACTION_SEQ_ID  = @pTransactionSequenceId ");
                    _sql_strb.AppendLine("  WHERE   DSR_REQUEST_ID          = @pRequestId             ");


                    using (SqlCommand _cmd = new SqlCommand(_sql_strb.ToString(), SqlTrx.Connection, SqlTrx))
                    {

                        _cmd.Parameters.Add("@pTransactionSequenceId", SqlDbType.BigInt).Value = _transaction_sequence_id;
                        _cmd.Parameters.Add("@pRequestId", SqlDbType.BigInt).Value = SiteRequest.RequestId;

                        // True only if exactly one row with RequestId was updated.
                        if (_cmd.ExecuteNonQuery() == 1)
                        {
                            return true;
                        }
                    }
                }
            }

            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Gets the new sequenceId per request.
        /// </summary>
        public Boolean DB_GetSequenceId(out Int64 TransactionSequenceId)
        {
            // Zeroed first because out parameters must be assigned on every path, including an
            // exception before any call; on a false return the value may be 0 or the raw sequence
            // value.
            TransactionSequenceId = 0;
            Int32 _site_id = 0;
            String _siteId = String.Empty;

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // Takes the next OpenCloseLoopSiteRequests sequence value inside this method's
                    // own DB_TRX, not in the caller's transaction.
                    if (!Sequences.GetValue(_db_trx.SqlTransaction, SequenceId.OpenCloseLoopSiteRequests, out TransactionSequenceId))
                    {
                        Log.Error("OpenCloseLoop==> Error Getting SequeceId. Sequences.GetValue()");

                        return false;
                    }

                    // The Site/Identifier general parameter must parse as an Int32; if it does
                    // not, false is returned and TransactionSequenceId still holds the raw
                    // sequence value.
                    if (!int.TryParse(Misc.ReadGeneralParams("Site", "Identifier"), out _site_id))
                    {
                        Log.Error("OpenCloseLoop==> Error Getting SequeceId. ReadGeneralParams()");

                        return false;
                    }

                    // The site id is appended as decimal digits, so sequence 1234 and site 7 give
                    // "12347", which parses to 12347. A negative site id puts a minus sign inside
                    // the string, and a result beyond the Int64 range fails the parse; both cases
                    // return false with the out value set to 0.
                    if (!long.TryParse(TransactionSequenceId.ToString() + _site_id.ToString(), out TransactionSequenceId))
                    {
                        Log.Error("OpenCloseLoop==> Error Getting SequeceId. Sequences.GetValue()");

                        return false;
                    }

                    // The commit runs only after all three steps succeed; the early returns leave
                    // the using block without calling Commit.
                    _db_trx.Commit();
                }
            }
            catch (Exception _ex)
            {
                // Exceptions, including any from creating DB_TRX, are logged and reported as
                // false.
                Log.Exception(_ex);

                return false;
            }

            // Reached only when no exception occurred; an exception is logged and reports false.
            return true;
        }

        #endregion
    }
}
