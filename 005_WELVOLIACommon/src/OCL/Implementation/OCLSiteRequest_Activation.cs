/*
 * Represents an ACCOUNT_ACTIVATION site request that adds a provider account id and password to
 * the common request fields held by OCLSiteRequests. The default constructor builds a new pending,
 * high-priority request stamped with the current time. The other constructors rebuild a request
 * from stored values or copy another one. DetailsDeserialize reads the two provider fields from
 * XML into this instance, and CallWSMethod returns OK.
 */
using System;

using System.Data;

using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;

namespace WELVOLIA.Common.OCL.Implementation
{
    public class OCLSiteRequest_Activation : OCLSiteRequests
    {
        #region Attributes

        /// <summary>
        /// These provider fields are the data specific to this request type; they are not passed to
        /// the base constructor and are filled by DetailsDeserialize, the copy constructor or the
        /// setters.
        /// </summary>
        private Int64 m_request_provider_account_id;
        private String m_request_provider_password;

        #endregion

        #region Public Properties

        public Int64 RequestProviderAccountId
        {
            get { return m_request_provider_account_id; }
            set { m_request_provider_account_id = value; }
        } // RequestProviderAccountId

        public String RequestProviderPassword
        {
            get { return m_request_provider_password; }
            set { m_request_provider_password = value; }
        } // RequestProviderPassword

        #endregion

        /// <summary>
        /// Ids start at zero and both timestamps are DateTime.Now at construction; remaining tries
        /// come from the OpenCloseLoop/RequestMaxNumTries general parameter.
        /// </summary>
        public OCLSiteRequest_Activation()
            : base(
                    0,
                    0,
                    0,
                    OCLSiteRequest_Type.ACCOUNT_ACTIVATION,
                    OCLSiteRequest_Status.PENDING,
                    DateTime.Now,
                    DateTime.Now,
                    OCLSiteRequest_Priority.HIGH,
                    GeneralParam.GetInt32("OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20),
                    String.Empty
                )
        {

        } // OCLSiteRequest_Activation

        /// <summary>
        /// Unlike the other request types, this overload takes the sequence id before the account
        /// id, which is the same order the base expects.
        /// </summary>
        public OCLSiteRequest_Activation(
            Int64 RequestId,
            Int64 RequestTransactionSequenceId,
            Int64 RequestAccountId,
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
        /// Source must be an OCLSiteRequest_Activation, or the casts below throw
        /// InvalidCastException; the details XML is replaced by String.Empty and the provider
        /// fields are copied as properties instead.
        /// </summary>
        public OCLSiteRequest_Activation(
            IOCLSiteRequests Source
            )
            : base(Source.RequestId, Source.RequestTransactionSequenceId, Source.RequestAccountId, Source.RequestType, Source.RequestStatus, Source.RequestCreated, Source.RequestLastUpdated, Source.RequestPriority, Source.RequestNumRemainingTries, String.Empty)
        {
            RequestAccountId = ((OCLSiteRequest_Activation)Source).RequestAccountId;
            RequestProviderAccountId = ((OCLSiteRequest_Activation)Source).RequestProviderAccountId;
            RequestProviderPassword = ((OCLSiteRequest_Activation)Source).RequestProviderPassword;
        }

        public override void DetailsDeserialize(String XmlContent)
        {
            OCLSiteRequest_Activation _details;

            try
            {
                // The throwaway instance only supplies the runtime type for the deserializer; the
                // deserialized object replaces it, and only its two provider fields are copied
                // onto this request.
                _details = new OCLSiteRequest_Activation();
                _details = (OCLSiteRequest_Activation)Misc.DeserializeObject(XmlContent, _details.GetType());

                this.RequestProviderPassword = _details.RequestProviderPassword;
                this.RequestProviderAccountId = _details.RequestProviderAccountId;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                // Rethrows after logging, so the caller sees the original exception and neither
                // provider field has been changed.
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
            }

            return OCLSiteRequest_WSMethodResponse.ERROR_GENERIC_EXCEPTION;
        }
    }
}
