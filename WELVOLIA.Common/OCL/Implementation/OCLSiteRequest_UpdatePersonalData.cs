/*
 * Models a request to update an account's personal data, with no fields beyond the shared state in
 * OCLSiteRequests. The constructors create a pending low-priority request, rebuild one from stored
 * values, or copy another request's header values without its XML details. DetailsDeserialize
 * parses detail XML as this type but takes nothing from the result, and CallWSMethod reports OK.
 */
namespace WELVOLIA.Common.OCL.Implementation
{
  using System;
  using System.Xml.Serialization;
  using WELVOLIA.Common.OCL.Definitions;
  using Bralavia.Logger;

  public class OCLSiteRequest_UpdatePersonalData : OCLSiteRequests
  {
    #region " CONSTRUCTORS "

    /// <summary>
    /// Starts the request as pending with LOW priority, zero ids and DateTime.MinValue timestamps.
    /// The retry count comes from the OpenCloseLoop/RequestMaxNumTries general parameter.
    /// </summary>
    public OCLSiteRequest_UpdatePersonalData ()
      : base ( 0,
               0,
               0,
               OCLSiteRequest_Type.ACCOUNT_UPDATE_PERSONAL_DATA,
               OCLSiteRequest_Status.PENDING,
               DateTime.MinValue,
               DateTime.MinValue,
               OCLSiteRequest_Priority.LOW,
               GeneralParam.GetInt32 ( "OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20 ),
             ""
             )
    {}

    /// <summary>
    /// Forwards stored values unchanged, with the sequence id passed to the base before the account
    /// id.
    /// </summary>
    public OCLSiteRequest_UpdatePersonalData ( Int64                      RequestId,
                                               Int64                      RequestAccountId,
                                               Int64                      RequestTransactionSequenceId,
                                               OCLSiteRequest_Type        RequestType,
                                               OCLSiteRequest_Status      RequestStatus,
                                               DateTime                   RequestCreated,
                                               DateTime                   RequestLastUpdated,
                                               OCLSiteRequest_Priority    RequestPriority,
                                               int                        RequestNumRemainingTries,
                                               string                     RequestXmlDetails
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
    /// No cast is made here, unlike in the lock and PIN types, so any OCLSiteRequests subtype works
    /// as Source. The XML details are replaced by String.Empty.
    /// </summary>
    public OCLSiteRequest_UpdatePersonalData ( OCLSiteRequests Source )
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
    { }

    #endregion " CONSTRUCTORS "

    #region " PUBLIC FUNCTIONS "

    public override void DetailsDeserialize ( String XmlContent )
    {
      try
      {
        // This instance is used only for its GetType(), which tells the deserializer what type to
        // build.
        OCLSiteRequest_UpdatePersonalData _update_personal_data = new OCLSiteRequest_UpdatePersonalData();

        // The parsed object goes into a local variable, and no value from it is copied onto this
        // request. The visible effect is therefore either a normal return or, for content that
        // does not parse, a logged and rethrown exception.
        _update_personal_data = ( OCLSiteRequest_UpdatePersonalData ) WELVOLIA.CommonA.Misc.DeserializeObject ( XmlContent,
                                                                                                _update_personal_data.GetType ( ) );
      } // try
      catch ( Exception _ex )
      {
        Log.Exception ( _ex );
        // Rethrowing after logging lets the caller see the parse failure with its original stack
        // trace.
        throw;
      }
    } // DetailsDeserialize

    /// <summary>
    /// Returns OK. The catch would log an exception and return ERROR_GENERIC_EXCEPTION instead of
    /// throwing.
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
