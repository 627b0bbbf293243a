/*
 * Defines the ACCOUNT_LOCK site request, which adds a lock-or-unlock choice to the common request
 * fields. A new request starts pending and low-priority, with default timestamps and the choice
 * set to Unknown. DetailsDeserialize restores the choice from XML, the copy constructor takes it
 * from another lock request, and CallWSMethod returns OK.
 */
using System;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;
using System.Data;

namespace WELVOLIA.Common.OCL.Implementation
{
    public class OCLSiteRequest_LockAccount : OCLSiteRequests
    {
        /// <summary>
        /// Unknown is 0, the default of an unset field; Lock is 1 and Unlock is 2.
        /// </summary>
        public enum LockUnlok
        {
            Unknown = 0,
            Lock,
            Unlock
        } // Enum LockUnlok

        #region Attributes

        private LockUnlok m_lock_unlock;

        #endregion

        #region Public Properties

        public LockUnlok RequestLockUnlock
        {
            get { return m_lock_unlock; }
            set { m_lock_unlock = value; }
        } // RequestLockUnlock

        #endregion

        /// <summary>
        /// Priority is LOW here, while the activation and PIN requests use HIGH.
        /// </summary>
        public OCLSiteRequest_LockAccount()
            : base(
                    0,
                    0,
                    0,
                    OCLSiteRequest_Type.ACCOUNT_LOCK,
                    OCLSiteRequest_Status.PENDING,
                    new DateTime(),
                    new DateTime(),
                    OCLSiteRequest_Priority.LOW,
                    GeneralParam.GetInt32("OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20),
                    String.Empty
                )
        {
            RequestLockUnlock = OCLSiteRequest_LockAccount.LockUnlok.Unknown;
        } // OCLSiteRequest_LockAccount

        /// <summary>
        /// Takes the account id before the sequence id, the reverse of the base order; the base
        /// call reorders them.
        /// </summary>
        public OCLSiteRequest_LockAccount(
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
        /// Source must be an OCLSiteRequest_LockAccount, or the cast throws InvalidCastException;
        /// its details XML is replaced by String.Empty and only the lock choice is copied.
        /// </summary>
        public OCLSiteRequest_LockAccount(
            OCLSiteRequests Source
            )
            : base(Source.RequestId, Source.RequestTransactionSequenceId, Source.RequestAccountId, Source.RequestType, Source.RequestStatus, Source.RequestCreated, Source.RequestLastUpdated, Source.RequestPriority, Source.RequestNumRemainingTries, String.Empty)
        {
            RequestLockUnlock = ((OCLSiteRequest_LockAccount)Source).RequestLockUnlock;
        }

        public override void DetailsDeserialize(String XmlContent)
        {
            OCLSiteRequest_LockAccount _details;

            try
            {
                // This instance only provides the type to deserialize into; the deserialized
                // object replaces it, and its lock choice is copied onto this request.
                _details = new OCLSiteRequest_LockAccount();
                _details = (OCLSiteRequest_LockAccount)Misc.DeserializeObject(XmlContent, _details.GetType());
                RequestLockUnlock = _details.RequestLockUnlock;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                // Logs and rethrows, which leaves the current choice unchanged when
                // deserialization fails.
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
