/*
 * Defines the ACCOUNT_UPDATE_PIN site request, which adds a new PIN string to the common request
 * fields. A new request is pending and high-priority, with zero ids and default timestamps.
 * DetailsDeserialize restores the PIN from XML, the copy constructor takes it from another PIN
 * request, and CallWSMethod returns OK.
 */
using System;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;
using System.Data;

namespace WELVOLIA.Common.OCL.Implementation
{
    public class OCLSiteRequest_UpdatePin : OCLSiteRequests
    {
        #region Attributes

        /// <summary>
        /// The default constructor does not set this field, so it stays null until it is assigned
        /// or deserialized.
        /// </summary>
        private String m_new_pin;

        #endregion

        #region Public Properties

        public String RequestNewPin
        {
            get { return m_new_pin; }
            set { m_new_pin = value; }
        } // RequestNewPin

        #endregion

        public OCLSiteRequest_UpdatePin()
            : base(
                    0,
                    0,
                    0,
                    OCLSiteRequest_Type.ACCOUNT_UPDATE_PIN,
                    OCLSiteRequest_Status.PENDING,
                    new DateTime(),
                    new DateTime(),
                    OCLSiteRequest_Priority.HIGH,
                    GeneralParam.GetInt32("OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20),
                    String.Empty
                )
        {

        } // OCLSiteRequest_UpdatePin

        /// <summary>
        /// Takes the account id second and the sequence id third; the base call swaps them into the
        /// base's order.
        /// </summary>
        public OCLSiteRequest_UpdatePin(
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
        /// Source must be an OCLSiteRequest_UpdatePin, or the cast throws InvalidCastException; the
        /// PIN is copied straight into the field and the details XML is reset to empty.
        /// </summary>
        public OCLSiteRequest_UpdatePin(
            OCLSiteRequests Source
            )
            : base(Source.RequestId, Source.RequestTransactionSequenceId, Source.RequestAccountId, Source.RequestType, Source.RequestStatus, Source.RequestCreated, Source.RequestLastUpdated, Source.RequestPriority, Source.RequestNumRemainingTries, String.Empty)
        {
            m_new_pin = ((OCLSiteRequest_UpdatePin)Source).RequestNewPin;
        }

        public override void DetailsDeserialize(String XmlContent)
        {
            OCLSiteRequest_UpdatePin _details;

            try
            {
                // This instance serves only to name the type to deserialize; the PIN is taken from
                // the deserialized object and set on this request.
                _details = new OCLSiteRequest_UpdatePin();
                _details = (OCLSiteRequest_UpdatePin)Misc.DeserializeObject(XmlContent, _details.GetType());

                this.RequestNewPin = _details.RequestNewPin;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                // Logs and rethrows, so the PIN stays as it was when reading fails.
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
