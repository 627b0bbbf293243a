/*
 * Models a request to change an account's PIN, adding the new PIN as a string to the state held in
 * OCLSiteRequests. The PIN can reach a request in two ways: the copy constructor reads it from
 * another OCLSiteRequest_UpdatePin, and DetailsDeserialize parses detail XML and copies it in.
 * Requests of this type are created with HIGH priority, and CallWSMethod reports OK.
 */
namespace WELVOLIA.Common.OCL.Implementation
{
  using System;
  using System.Xml.Serialization;
  using WELVOLIA.Common.OCL.Definitions;
  using Bralavia.Logger;

  public class OCLSiteRequest_UpdatePin : OCLSiteRequests
  {
    #region " MEMBERS "

    /// <summary>
    /// This field is null until it is set. Neither the default constructor nor the stored-values
    /// constructor assigns it, so it is filled only by the property setter, the copy constructor or
    /// DetailsDeserialize.
    /// </summary>
    string m_new_pin;

    #endregion " MEMBERS "

    #region " PROPERTIES "

    public String RequestNewPin
    {
      get { return this.m_new_pin; }
      set { this.m_new_pin = value; }
    }

    #endregion " PROPERTIES "

    #region " CONSTRUCTORS "

    /// <summary>
    /// Creates a pending, high-priority PIN request with zero ids, DateTime.MinValue timestamps and
    /// the configured retry count, and leaves the new PIN null.
    /// </summary>
    public OCLSiteRequest_UpdatePin ()
      : base ( 0,
               0,
               0,
               OCLSiteRequest_Type.ACCOUNT_UPDATE_PIN,
               OCLSiteRequest_Status.PENDING,
               DateTime.MinValue,
               DateTime.MinValue,
               OCLSiteRequest_Priority.HIGH,
               GeneralParam.GetInt32 ( "OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20 ),
               ""
             )
    {}

    /// <summary>
    /// Forwards stored values unchanged, with the sequence id passed to the base before the account
    /// id.
    /// </summary>
    public OCLSiteRequest_UpdatePin ( Int64                       RequestId,
                                      Int64                       RequestAccountId,
                                      Int64                       RequestTransactionSequenceId,
                                      OCLSiteRequest_Type         RequestType,
                                      OCLSiteRequest_Status       RequestStatus,
                                      DateTime                    RequestCreated,
                                      DateTime                    RequestLastUpdated,
                                      OCLSiteRequest_Priority     RequestPriority,
                                      int                         RequestNumRemainingTries,
                                      string                      RequestXmlDetails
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
    /// Source must be an OCLSiteRequest_UpdatePin, or the cast in the body throws
    /// InvalidCastException. The base receives String.Empty as the XML details, so the PIN is the
    /// only detail carried over.
    /// </summary>
    public OCLSiteRequest_UpdatePin ( OCLSiteRequests Source )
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
      // Writes the backing field directly. The copy shares the source's string reference, which is
      // harmless because C# strings cannot be changed.
      this.m_new_pin = ( ( OCLSiteRequest_UpdatePin ) Source ).RequestNewPin;
    }

    #endregion " CONSTRUCTORS "

    #region " PUBLIC FUNCTIONS "

    public override void DetailsDeserialize ( String XmlContent )
    {
      try
      {
        // This instance only provides the runtime type that the XML is parsed as.
        OCLSiteRequest_UpdatePin _update_pin = new OCLSiteRequest_UpdatePin();

        _update_pin = ( OCLSiteRequest_UpdatePin ) WELVOLIA.CommonA.Misc.DeserializeObject ( XmlContent,
                                                                            _update_pin.GetType ( ) );

        // Only the PIN is copied from the parsed object, and the base values on this request are
        // left untouched. If the XML holds no PIN, this overwrites the current one with whatever
        // the parse produced.
        this.RequestNewPin = _update_pin.RequestNewPin;
      } // try
      catch ( Exception _ex )
      {
        Log.Exception ( _ex );
        // The exception is logged and then rethrown, so the caller still sees the failure.
        throw;
      }
    } // DetailsDeserialize

    /// <summary>
    /// Returns OK. The catch maps any exception to ERROR_GENERIC_EXCEPTION after logging it.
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
