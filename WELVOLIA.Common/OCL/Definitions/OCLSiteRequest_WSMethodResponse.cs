/*
 * Web service call outcomes: zero is OK, and each error kind, including a duplicated transaction
 * and a timeout, has its own nonzero code; note that OK is 0 here but 3 in OCLSiteRequest_Status.
 */
using System.Data.SqlClient;
using System.Xml.Serialization;
using WELVOLIA.Common.OCL.Implementation;
using WELVOLIA.Common.Schema;

namespace WELVOLIA.Common.OCL.Definitions
{
    public enum OCLSiteRequest_WSMethodResponse
    {
        OK                                  = 0,
        ERROR_GENERIC_EXCEPTION             = 1,
        ERROR_BUSINESS_EXCEPTION            = 2,
        ERROR_DUPLICATED_TRANSACTION        = 3,
        ERROR_TIMEOUT                       = 4,
    }
}
