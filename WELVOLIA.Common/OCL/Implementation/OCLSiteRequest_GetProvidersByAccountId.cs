/*
 * Models a request for the providers of one account, as a thin subclass that only fills the shared
 * state held in OCLSiteRequests. There are three ways to build one: as a fresh pending request,
 * from a full set of stored values, or as a header copy of any IOCLSiteRequests. CallWSMethod
 * reports OK and does nothing else.
 */
namespace WELVOLIA.Common.OCL.Implementation
{
  using System;
  using System.Xml.Serialization;
  using WELVOLIA.Common.OCL.Definitions;
  using Bralavia.Logger;

  public partial class OCLSiteRequest_GetProvidersByAccountId : OCLSiteRequests
  {
    #region " CONSTRUCTORS "

    /// <summary>
    /// Builds a new pending, high-priority request with zero ids and DateTime.MinValue for both
    /// timestamps. Its retry count is read through GeneralParam from
    /// OpenCloseLoop/RequestMaxNumTries, with the extra arguments 10, 1 and 20.
    /// </summary>
    public OCLSiteRequest_GetProvidersByAccountId()
      : base ( 0,
               0,
               0,
               OCLSiteRequest_Type.GET_PROVIDERS_BY_ACCOUNT,
               OCLSiteRequest_Status.PENDING,
               DateTime.MinValue,
               DateTime.MinValue,
               OCLSiteRequest_Priority.HIGH,
               GeneralParam.GetInt32 ( "OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20 ),
               ""
             )
    {
      // Sets the account id to zero again through the property after the base has been given zero,
      // so the new request starts bound to no account.
      this.RequestAccountId = 0;
    }

    /// <summary>
    /// Rebuilds a request from stored values and forwards each one unchanged. The transaction
    /// sequence id is passed to the base ahead of the account id, which is the reverse of this
    /// constructor's own parameter order, so callers should match the arguments by name.
    /// </summary>
    public OCLSiteRequest_GetProvidersByAccountId ( Int64                     RequestId,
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
    /// Copies the header values of any IOCLSiteRequests but passes String.Empty as the XML details,
    /// so the new request carries none of the source's detail content.
    /// </summary>
    public OCLSiteRequest_GetProvidersByAccountId ( IOCLSiteRequests Source ) :
      base  ( Source.RequestId,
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

    /// <summary>
    /// Returns OK. The catch logs any exception and turns it into ERROR_GENERIC_EXCEPTION, so
    /// callers receive a status code instead of an exception.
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
