/*
 * Storage for site requests: GetNextPending takes a long marking the last pending request seen and
 * returns a list, while insert, update and the two deletes run inside the caller's SqlTransaction
 * and each report success as a bool.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.OCL.Implementation;

namespace WELVOLIA.Common.OCL.Interface
{
    public interface IOCLSiteRequestsRepository
    {
        List<IOCLSiteRequests> GetNextPending(long LastPendingRequest);
        bool DB_InsertRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx);
        bool DB_UpdateRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx);
        bool DB_DeleteRequest(IOCLSiteRequests SiteRequest, SqlTransaction SqlTrx);
        bool DB_DeleteRequestById(long RequestId, SqlTransaction SqlTrx);
    }
}
