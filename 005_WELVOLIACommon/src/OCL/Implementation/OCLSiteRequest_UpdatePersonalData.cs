/*
 * Defines the ACCOUNT_UPDATE_PERSONAL_DATA site request, which holds no data beyond the common
 * request fields. A new request is pending and low-priority, with zero ids and default timestamps.
 * The other constructors rebuild it from stored values or copy another request. DetailsDeserialize
 * only checks that the XML can be read, and CallWSMethod returns OK.
 */
using System;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;
using System.Data;
namespace WELVOLIA.Common.OCL.Implementation
{
    public class OCLSiteRequest_UpdatePersonalData : OCLSiteRequests
    {

        /// <summary>
        /// Remaining tries come from the OpenCloseLoop/RequestMaxNumTries general parameter, and
        /// both timestamps are DateTime.MinValue.
        /// </summary>
        public OCLSiteRequest_UpdatePersonalData()
            : base(
                    0,
                    0,
                    0,
                    OCLSiteRequest_Type.ACCOUNT_UPDATE_PERSONAL_DATA,
                    OCLSiteRequest_Status.PENDING,
                    new DateTime(),
                    new DateTime(),
                    OCLSiteRequest_Priority.LOW,
                    GeneralParam.GetInt32("OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20),
                    String.Empty
                )
        {

        } // OCLSiteRequest_UpdatePersonalData

        /// <summary>
        /// The account id precedes the sequence id in this signature; the base call puts them in
        /// the base's order.
        /// </summary>
        public OCLSiteRequest_UpdatePersonalData(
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
        /// Takes any OCLSiteRequests without casting; the details XML is reset to empty.
        /// </summary>
        public OCLSiteRequest_UpdatePersonalData(
            OCLSiteRequests Source
            )
            : base(Source.RequestId, Source.RequestTransactionSequenceId, Source.RequestAccountId, Source.RequestType, Source.RequestStatus, Source.RequestCreated, Source.RequestLastUpdated, Source.RequestPriority, Source.RequestNumRemainingTries, String.Empty)
        {

        }

        public override void DetailsDeserialize(String XmlContent)
        {
            OCLSiteRequest_UpdatePersonalData _details;

            try
            {
                // The deserialized object is not used afterwards and no field is copied, so the
                // only effect is that unreadable content is logged and rethrown.
                _details = new OCLSiteRequest_UpdatePersonalData();
                _details = (OCLSiteRequest_UpdatePersonalData)Misc.DeserializeObject(XmlContent, _details.GetType());
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                throw;
            }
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
