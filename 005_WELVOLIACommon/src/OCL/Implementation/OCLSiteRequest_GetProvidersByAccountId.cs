/*
 * Defines the GET_PROVIDERS_BY_ACCOUNT site request, which adds no fields of its own to the common
 * request data in OCLSiteRequests. The default constructor gives a pending, high-priority request
 * with zero ids and default timestamps. The other constructors rebuild it from stored values or
 * copy any IOCLSiteRequests, and CallWSMethod returns OK.
 */
using System;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;
using System.Data;

namespace WELVOLIA.Common.OCL.Implementation
{
    public class OCLSiteRequest_GetProvidersByAccountId : OCLSiteRequests
    {
        /// <summary>
        /// Both timestamps are new DateTime(), that is DateTime.MinValue, whereas the activation
        /// request uses the current time.
        /// </summary>
        public OCLSiteRequest_GetProvidersByAccountId()
            : base(
                    0,
                    0,
                    0,
                    OCLSiteRequest_Type.GET_PROVIDERS_BY_ACCOUNT,
                    OCLSiteRequest_Status.PENDING,
                    new DateTime(),
                    new DateTime(),
                    OCLSiteRequest_Priority.HIGH,
                    GeneralParam.GetInt32("OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20),
                    String.Empty
                )
        {
            RequestAccountId = 0;
        } // OCLSiteRequest_GetProvidersByAccountId

        /// <summary>
        /// Account id comes second and sequence id third here; the base call puts them back into
        /// the base's order, so positional callers must follow this overload's order.
        /// </summary>
        public OCLSiteRequest_GetProvidersByAccountId(
            Int64 RequestId,
            Int64 RequestAccountId,
            Int64 RequestTransactionSequenceId,
            OCLSiteRequest_Type RequestType,
            OCLSiteRequest_Status RequestStatus,
            DateTime RequestCreated,
            DateTime RequestLastUpdated,
            OCLSiteRequest_Priority RequestPriority,
            int RequestNumRemainingTries,
            String RequestXmlDetails
            )
            : base(RequestId, RequestTransactionSequenceId, RequestAccountId, RequestType, RequestStatus, RequestCreated, RequestLastUpdated, RequestPriority, RequestNumRemainingTries, RequestXmlDetails)
        {
        }

        /// <summary>
        /// No cast is needed, so any IOCLSiteRequests can be the source; its details XML is not
        /// copied.
        /// </summary>
        public OCLSiteRequest_GetProvidersByAccountId(
            IOCLSiteRequests Source
            )
            : base(Source.RequestId, Source.RequestTransactionSequenceId, Source.RequestAccountId, Source.RequestType, Source.RequestStatus, Source.RequestCreated, Source.RequestLastUpdated, Source.RequestPriority, Source.RequestNumRemainingTries, String.Empty)
        {
        }

        public override OCLSiteRequest_WSMethodResponse CallWSMethod()
        {
            try
            {
                return OCLSiteRequest_WSMethodResponse.OK;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                return OCLSiteRequest_WSMethodResponse.ERROR_GENERIC_EXCEPTION;
            }
        }
    }
}
