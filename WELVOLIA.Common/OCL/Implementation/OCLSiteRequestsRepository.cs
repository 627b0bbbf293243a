/*
 * Reads and writes the DATACENTER_SITE_REQUESTS queue. GetNextPending pages through pending rows
 * in id order on its own DB_TRX and builds objects through OCLSiteRequestsFactory. Insert, update
 * and delete run on a transaction the caller supplies. Transaction sequence ids come from
 * DB_GetSequenceId, which draws the next sequence value in a separately committed transaction and
 * appends the site identifier's digits. A static lock serializes the statements within the
 * process, and failures are logged and returned as false or a partial list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.OCL.Interface;
using WELVOLIA.Common.OCL.Definitions;
using Bralavia.Logger;
using Bralavia.Database;

namespace WELVOLIA.Common.OCL.Implementation
{
  public class OCLSiteRequestsRepository : IOCLSiteRequestsRepository
  {
    #region Properties

    /// <summary>
    /// Static, so it is shared by every repository instance in the process; it does not coordinate
    /// other processes.
    /// </summary>
    private static Object m_lock_repository = new Object();

    #endregion

    #region Constantes

    private const Int32 SECONDS_TO_RETRY_EXPIRED_REQUESTS = 7200; // 7200 segundos == 120 minutos == 2 horas

    #endregion

    /// <summary>
    /// The caller passes the highest id already handled and gets up to 10 pending requests. For
    /// example, passing 0 yields the ten lowest pending ids, and passing the tenth id fetches the
    /// next page. If building a row throws, the requests already built are returned; entries can be
    /// null for types the factory does not build.
    /// </summary>
    public List<IOCLSiteRequests> GetNextPending(Int64 LastPendingRequest)
    {
      StringBuilder _sb = new StringBuilder();
      IOCLSiteRequests _request = null;
      DataTable _dt_requests = new DataTable();
      List<IOCLSiteRequests> _list_requests = new List<IOCLSiteRequests>();

      try
      {
        lock (m_lock_repository)
        {

          // Ordered by id, so the rows within a page are the lowest ids after the given one.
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
          _sb.AppendLine("  WHERE   DSR_REQUEST_ID > @pLastPendingRequest                  ");
          _sb.AppendLine("  AND     DSR_STATUS = @pPendingStatus                           ");
          _sb.AppendLine("  ORDER BY DSR_REQUEST_ID                                        ");

          // No Commit is called here, but the factory may commit this transaction when it deletes
          // a row it cannot deserialize.
          using (DB_TRX _db_trx = new DB_TRX())
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              // The status enum is sent as Int16 into a TinyInt parameter.
              _cmd.Parameters.Add("@pPendingStatus", SqlDbType.TinyInt).Value = (Int16)OCLSiteRequest_Status.PENDING;
              _cmd.Parameters.Add("@pLastPendingRequest", SqlDbType.BigInt).Value = LastPendingRequest;
              
              
                using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
                {
                  _sql_da.Fill(_dt_requests);
                }

                if(_dt_requests.Rows.Count > 0)
                { 

                  foreach (DataRow _row in _dt_requests.Rows)
                  {
                    _request = OCLSiteRequestsFactory.CreateRequestFromDataRow(_row, _db_trx.SqlTransaction);
                    _list_requests.Add(_request);
                  }

                  return _list_requests;
                }
              }
            }
          }
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return _list_requests;
    } // GetNextPending

    /// <summary>
    /// Assigns a new transaction sequence id, inserts the row and, on success, stores the new
    /// identity in RequestId. The sequence value is drawn and committed before the insert, so it
    /// stays consumed when the insert fails. RequestTransactionSequenceId is already changed on the
    /// object at that point.
    /// </summary>
    public Boolean DB_InsertRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
    {
      SqlParameter _param_output;
      String _request_details= String.Empty;
      Int64 _seq_id = 0;

      try
      {
        if (!DB_GetSequenceId(out _seq_id))
        {
          Log.Error("OpenCloseLoop==> DB_GetSequenceId() Error Getting SequeceId.");
          return false;
        }

        SiteRequest.RequestTransactionSequenceId = _seq_id;

        lock (m_lock_repository)
        {
          StringBuilder _sb;

          _sb = new StringBuilder();
          // Serialization runs inside the try block, so a serializer exception is caught below and
          // returns false.
          _request_details = SiteRequest.DetailsSerialize();

          _sb.AppendLine(" INSERT INTO DATACENTER_SITE_REQUESTS ");
          _sb.AppendLine("           ( DSR_ACCOUNT_ID           ");
          _sb.AppendLine("           , DSR_TRANSACTION_SEQ_ID   ");
          _sb.AppendLine("           , DSR_TYPE                 ");
          _sb.AppendLine("           , DSR_STATUS               ");
          _sb.AppendLine("           , DSR_DETAILS              ");
          _sb.AppendLine("           , DSR_PRIORITY             ");
          _sb.AppendLine("           , DSR_REMAINING_TRIES      ");
          _sb.AppendLine("           )                          ");
          _sb.AppendLine("      VALUES                          ");
          _sb.AppendLine("           ( @pAccountId              ");
          _sb.AppendLine("           , @pTransactionSequenceId  ");
          _sb.AppendLine("           , @pType                   ");
          _sb.AppendLine("           , @pStatus                 ");
          _sb.AppendLine("           , @pDetails                ");
          _sb.AppendLine("           , @pPriority               ");
          _sb.AppendLine("           , @pRemainingTries         ");
          _sb.AppendLine("           )                          ");
          // SCOPE_IDENTITY returns the identity generated by this INSERT and is read back through
          // the output parameter.
          _sb.AppendLine(" SET @pRequestId = SCOPE_IDENTITY()   ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pTransactionSequenceId",SqlDbType.BigInt).Value= SiteRequest.RequestTransactionSequenceId;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = SiteRequest.RequestAccountId;
            _cmd.Parameters.Add("@pType", SqlDbType.TinyInt).Value = (Int32)SiteRequest.RequestType;
            _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = (Int32)SiteRequest.RequestStatus;
            _cmd.Parameters.Add("@pDetails", SqlDbType.Xml).Value = _request_details;
            _cmd.Parameters.Add("@pPriority", SqlDbType.TinyInt).Value = (Int32)SiteRequest.RequestPriority;
            _cmd.Parameters.Add("@pRemainingTries", SqlDbType.TinyInt).Value = SiteRequest.RequestNumRemainingTries;

            _param_output = new SqlParameter("@pRequestId", SqlDbType.BigInt);
            _param_output.Direction = ParameterDirection.Output;
            _cmd.Parameters.Add(_param_output);

            // Exactly one inserted row counts as success.
            if (_cmd.ExecuteNonQuery() == 1)
            {
              SiteRequest.RequestId = (Int64)_param_output.Value;
              return true;
            }
          }

        }
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
        return false;
      }

      return false;
    } // DB_InsertRequest

    /// <summary>
    /// Writes the remaining tries, status, type and priority, and stamps DSR_LAST_UPDATED with the
    /// server time. Details and the sequence id are left unchanged. Returns false when no row has
    /// the request's id, such as a request never inserted, or on error.
    /// </summary>
    public Boolean DB_UpdateRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
    {
      try
      {
        lock (m_lock_repository)
        {
          StringBuilder _sb;

          _sb = new StringBuilder();

          _sb.AppendLine(" UPDATE   DATACENTER_SITE_REQUESTS                   ");
          _sb.AppendLine("    SET   DSR_LAST_UPDATED        = GETDATE()        ");
          _sb.AppendLine("        , DSR_REMAINING_TRIES     = @pRemainingTries ");
          _sb.AppendLine("        , DSR_STATUS              = @pStatus         ");
          _sb.AppendLine("        , DSR_TYPE                = @pType           ");
          _sb.AppendLine("        , DSR_PRIORITY            = @pPrioriry       ");
          _sb.AppendLine("  WHERE   DSR_REQUEST_ID          = @pRequestId      ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pRemainingTries", SqlDbType.Int).Value = SiteRequest.RequestNumRemainingTries;
            _cmd.Parameters.Add("@pStatus", SqlDbType.TinyInt).Value = SiteRequest.RequestStatus;
            _cmd.Parameters.Add("@pType", SqlDbType.TinyInt).Value = SiteRequest.RequestType;
            _cmd.Parameters.Add("@pPrioriry", SqlDbType.TinyInt).Value = SiteRequest.RequestPriority;
            _cmd.Parameters.Add("@pRequestId", SqlDbType.BigInt).Value = SiteRequest.RequestId;

            if (_cmd.ExecuteNonQuery() == 1)
            {
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateRequest

    /// <summary>
    /// Delegates to DB_DeleteRequestById with the request's id.
    /// </summary>
    public Boolean DB_DeleteRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
    {
      return this.DB_DeleteRequestById(SiteRequest.RequestId, SqlTrx);
    } // DB_DeleteRequest

    /// <summary>
    /// True only when exactly one row is deleted; an unknown id returns false.
    /// </summary>
    public Boolean DB_DeleteRequestById(Int64 RequestId, SqlTransaction SqlTrx)
    {
      try
      {
        lock (m_lock_repository)
        {
          StringBuilder _sb;

          _sb = new StringBuilder();

          _sb.AppendLine(" DELETE FROM DATACENTER_SITE_REQUESTS ");
          _sb.AppendLine("  WHERE DSR_REQUEST_ID = @pRequestId  ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pRequestId", SqlDbType.BigInt).Value = RequestId;

            if (_cmd.ExecuteNonQuery() == 1)
            {
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return false;
    } // DB_DeleteRequest
    
    /// <summary>
    /// Draws a fresh sequence id and writes it to the row. The object is updated before the UPDATE
    /// runs, so on failure it holds the new value while the row keeps the old one.
    /// </summary>
    public Boolean DB_UpdateRequestSequenceId(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx)
    {
      Int64 _seq_id = 0;
      String _request_details = String.Empty;

      try
      {

        if (!DB_GetSequenceId(out _seq_id))
        {
          Log.Error("OpenCloseLoop==> DB_GetSequenceId() Error Getting SequeceId.");
          return false;
        }

        SiteRequest.RequestTransactionSequenceId = _seq_id;

        lock (m_lock_repository)
        {
          StringBuilder _sb;

          _sb = new StringBuilder();

          _sb.AppendLine(" UPDATE   DATACENTER_SITE_REQUESTS                          ");
          _sb.AppendLine("    SET   DSR_TRANSACTION_SEQ_ID  = @pTransactionSequenceId ");
          _sb.AppendLine("  WHERE   DSR_REQUEST_ID          = @pRequestId             ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pTransactionSequenceId", SqlDbType.BigInt).Value = _seq_id;
            _cmd.Parameters.Add("@pRequestId", SqlDbType.BigInt).Value = SiteRequest.RequestId;

            if (_cmd.ExecuteNonQuery() == 1)
            {
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateRequestSequenceId

    /// <summary>
    /// Builds the id by joining the sequence value and the site identifier as decimal text. For
    /// example, sequence 57 with site 3 gives 573, and with site 12 gives 5712. Fails when the
    /// identifier is not an Int32 or the joined digits do not parse as Int64, such as on overflow
    /// or a negative site.
    /// </summary>
    public Boolean DB_GetSequenceId(out Int64 TransactionSequenceId)
    {
      Int32 _site_id=0;
      String _site_str = String.Empty;

      TransactionSequenceId = 0;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {

          // Runs on its own DB_TRX, committed below regardless of the caller's transaction, so a
          // drawn value is not returned to the sequence if the caller rolls back.
          if (!Sequences.GetValue(_db_trx.SqlTransaction, SequenceId.SiteRequestTransactionId, out TransactionSequenceId))
          {
            Log.Error("OpenCloseLoop==> Error Getting SequeceId. Sequences.GetValue()");
            return false;
          }

          _site_str = Misc.ReadGeneralParams("Site", "Identifier");

          if(!Int32.TryParse(_site_str, out _site_id))
          {
            Log.Error("OpenCloseLoop==> Error Getting SequeceId. ReadGeneralParams()");
            return false;
          }

          if (!Int64.TryParse(TransactionSequenceId.ToString() + _site_id.ToString(), out TransactionSequenceId))
          {
            Log.Error("OpenCloseLoop==> Error Getting SequeceId. Sequences.GetValue()");
            return false;
          }

          _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);

        return false;
      }

      return true;
    }//DB_GetSequenceId
  }
}
