/*
 * Models a request to lock or unlock an account, adding one lock/unlock choice to the shared
 * request state held in OCLSiteRequests. The choice can come from two places: the copy constructor
 * takes it from another OCLSiteRequest_LockAccount, and DetailsDeserialize parses it from detail
 * XML onto an existing request. The ids, status, timestamps, priority and remaining tries all live
 * in the base. CallWSMethod reports OK and does nothing else.
 */
namespace WELVOLIA.Common.OCL.Implementation
{
  using System;
  using System.Xml.Serialization;
  using WELVOLIA.Common.OCL.Definitions;
  using Bralavia.Logger;

  public class OCLSiteRequest_LockAccount : OCLSiteRequests
  {
    /// <summary>
    /// Unknown is 0, which is the default for an enum field that was never assigned, so a request
    /// whose direction was never set reads as Unknown.
    /// </summary>
    public enum LockUnlok
    {
      Unknown = 0,
      Lock = 1,
      Unlock = 2,
    }

    #region " MEMBERS "

    LockUnlok m_lock_unlock;

    #endregion " MEMBERS "

    #region " PROPERTIES "

    public LockUnlok RequestLockUnlock
    {
      get { return this.m_lock_unlock; }
      set { this.m_lock_unlock = value; }
    }

    #endregion " PROPERTIES "

    #region " CONSTRUCTORS "

    /// <summary>
    /// Creates a pending, low-priority lock request with zero ids and minimal timestamps. The
    /// direction stays Unknown until a caller or DetailsDeserialize sets it.
    /// </summary>
    public OCLSiteRequest_LockAccount ()
      : base ( 0,
               0,
               0,
               OCLSiteRequest_Type.ACCOUNT_LOCK,
               OCLSiteRequest_Status.PENDING,
               DateTime.MinValue,
               DateTime.MinValue,
               OCLSiteRequest_Priority.LOW,
               GeneralParam.GetInt32 ( "OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20 ),
               ""
             )
    {
      this.RequestLockUnlock = LockUnlok.Unknown;
    }

    /// <summary>
    /// Forwards stored values unchanged. As in the other request types, the sequence id reaches the
    /// base before the account id.
    /// </summary>
    public OCLSiteRequest_LockAccount ( Int64                     RequestId,
                                        Int64                     RequestAccountId,
                                        Int64                     RequestTransactionSequenceId,
                                        OCLSiteRequest_Type       RequestType,
                                        OCLSiteRequest_Status     RequestStatus,
                                        DateTime                  RequestCreated,
                                        DateTime                  RequestLastUpdated,
                                        OCLSiteRequest_Priority   RequestPriority,
                                        int                       RequestNumRemainingTries,
                                        string                    RequestXmlDetails
                                      )
      : base  ( RequestId,
                RequestTransactionSequenceId,
                RequestAccountId,
                RequestType,
                RequestStatus,
                RequestCreated,
                RequestLastUpdated,
                RequestPriority,
                RequestNumRemainingTries,
                RequestXmlDetails
              )
    { }

    /// <summary>
    /// Source must actually be an OCLSiteRequest_LockAccount, because the cast in the body throws
    /// InvalidCastException for any other OCLSiteRequests subtype. The base receives String.Empty
    /// as the XML details, so the lock direction is the only detail carried over from the source.
    /// </summary>
    public OCLSiteRequest_LockAccount ( OCLSiteRequests Source )
      : base  ( Source.RequestId,
                Source.RequestTransactionSequenceId,
                Source.RequestAccountId,
                Source.RequestType,
                Source.RequestStatus,
                Source.RequestCreated,
                Source.RequestLastUpdated,
                Source.RequestPriority,
                Source.RequestNumRemainingTries,
                String.Empty
              )
    {
      this.RequestLockUnlock = ( ( OCLSiteRequest_LockAccount ) Source ).RequestLockUnlock;
    }

    #endregion " CONSTRUCTORS "

    #region " PUBLIC FUNCTIONS "

    /// <summary>
    /// Parses XmlContent as a whole OCLSiteRequest_LockAccount and then copies only the lock
    /// direction onto this request.
    /// </summary>
    public override void DetailsDeserialize ( String XmlContent )
    {
      try
      {
        // This throwaway instance only supplies the runtime type that the XML is parsed as; the
        // variable is replaced by the parsed result on the next statement.
        OCLSiteRequest_LockAccount _lock_account = new OCLSiteRequest_LockAccount();

        _lock_account = ( OCLSiteRequest_LockAccount ) WELVOLIA.CommonA.Misc.DeserializeObject ( XmlContent,
                                                                                  _lock_account.GetType ( ) );

        // Only the direction is taken from the parsed object. The ids, status and other base
        // values already on this request stay as they were.
        this.RequestLockUnlock = _lock_account.RequestLockUnlock;
      } // try
      catch ( Exception _ex )
      {
        Log.Exception ( _ex );
        // throw; rethrows the same exception with its stack trace after logging it, so content
        // that cannot be parsed still fails the caller.
        throw;
      }
    } // DetailsDeserialize

    /// <summary>
    /// Returns OK. The catch logs any exception and maps it to ERROR_GENERIC_EXCEPTION rather than
    /// letting it propagate.
    /// </summary>
    public override OCLSiteRequest_WSMethodResponse CallWSMethod ( )
    {
      try
      {
        return OCLSiteRequest_WSMethodResponse.OK;
      }
      catch ( Exception _ex )
      {
        Log.Exception ( _ex );
        return OCLSiteRequest_WSMethodResponse.ERROR_GENERIC_EXCEPTION;
      }
    } // CallWSMethod

    #endregion " PUBLIC FUNCTIONS "
  }
}
