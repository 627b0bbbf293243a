/*
 * Storage for site requests: GetNextPending takes a LastPendingRequest id and returns a list of
 * pending requests, while insert, update and delete run inside the caller's SqlTransaction and
 * return success as a bool.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.OCL.Implementation;

namespace WELVOLIA.Common.OCL.Interface
{
  public interface IOCLSiteRequestsRepository
  {
    System.Collections.Generic.List<IOCLSiteRequests> GetNextPending(Int64 LastPendingRequest);
    bool DB_InsertRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx);
    bool DB_UpdateRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx);
    bool DB_DeleteRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx);
    bool DB_DeleteRequestById(Int64 RequestId, SqlTransaction SqlTrx);
  }
}
