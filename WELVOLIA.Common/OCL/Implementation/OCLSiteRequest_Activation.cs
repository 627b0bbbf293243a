/*
 * Account activation site request whose own data is a provider account id and password. Those two
 * public properties are the only members not marked XmlIgnore, so they make up the details XML
 * written by the base DetailsSerialize. The row constructor hands the stored XML to the base,
 * which calls DetailsDeserialize to fill them back in. CallWSMethod performs no work beyond
 * returning OK.
 */
using System;
using System.Xml.Serialization;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;

namespace WELVOLIA.Common.OCL.Implementation
{
  public class OCLSiteRequest_Activation : OCLSiteRequests
  {
    #region Properties

    private Int64 m_request_provider_account_id;
    private String m_request_provider_password;

    /// <summary>
    /// Serialized into the details XML; the base's queue fields are excluded from it.
    /// </summary>
    public Int64 RequestProviderAccountId
    {
      get { return this.m_request_provider_account_id; }
      set { this.m_request_provider_account_id = value; }
    }

    public String RequestProviderPassword
    {
      get { return this.m_request_provider_password; }
      set { this.m_request_provider_password = value; }
    }

    #endregion

    /// <summary>
    /// A new pending, high-priority request with zero ids, the current time for both timestamps,
    /// and empty details so no parsing runs. Remaining tries come from the RequestMaxNumTries
    /// general param read with the arguments 10, 1 and 20. XmlSerializer needs this public
    /// parameterless constructor.
    /// </summary>
    public OCLSiteRequest_Activation()
      : base(0, 0, 0, OCLSiteRequest_Type.ACCOUNT_ACTIVATION, OCLSiteRequest_Status.PENDING,
              DateTime.Now, DateTime.Now, OCLSiteRequest_Priority.HIGH, GeneralParam.GetInt32("OpenCloseLoop", "RequestMaxNumTries", 10, 1, 20), string.Empty)
    {
    }

    /// <summary>
    /// Non-empty RequestXmlDetails makes the base constructor call DetailsDeserialize before this
    /// constructor's body runs.
    /// </summary>
    public OCLSiteRequest_Activation(Int64 RequestId, Int64 RequestTransactionSequenceId, Int64 RequestAccountId, OCLSiteRequest_Type RequestType, OCLSiteRequest_Status RequestStatus,
                                     DateTime RequestCreated, DateTime RequestLastUpdated, OCLSiteRequest_Priority RequestPriority, Int32 RequestNumRemainingTries, String RequestXmlDetails)
      : base(RequestId, RequestTransactionSequenceId, RequestAccountId, RequestType, RequestStatus, RequestCreated, RequestLastUpdated, RequestPriority, RequestNumRemainingTries, RequestXmlDetails)
    {
    }

    /// <summary>
    /// The cast throws InvalidCastException unless Source is an activation; the XML details are not
    /// copied, the provider account id and password are.
    /// </summary>
    public OCLSiteRequest_Activation(IOCLSiteRequests Source)
      : base(Source.RequestId, Source.RequestTransactionSequenceId, Source.RequestAccountId, Source.RequestType, Source.RequestStatus, Source.RequestCreated, Source.RequestLastUpdated, Source.RequestPriority, Source.RequestNumRemainingTries, String.Empty)
    {
      this.RequestAccountId      = ((OCLSiteRequest_Activation)Source).RequestAccountId;
      this.RequestProviderAccountId  = ((OCLSiteRequest_Activation)Source).RequestProviderAccountId;
      this.RequestProviderPassword   = ((OCLSiteRequest_Activation)Source).RequestProviderPassword;
    }

    public override void DetailsDeserialize(String XmlContent)
    {
      try
      {
        // The new instance only supplies the type; the deserialized object replaces it.
        OCLSiteRequest_Activation _dummy = new OCLSiteRequest_Activation();
        _dummy = (OCLSiteRequest_Activation)WELVOLIA.CommonA.Misc.DeserializeObject(XmlContent, _dummy.GetType());

        this.RequestProviderPassword   = _dummy.RequestProviderPassword;
        this.RequestProviderAccountId  = _dummy.RequestProviderAccountId;
      }
      catch(Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
        // Rethrown unchanged, so an InvalidOperationException here can reach the factory's catch
        // that deletes the row.
        throw;
      }
    }

    /// <summary>
    /// Always returns OK.
    /// </summary>
    public override OCLSiteRequest_WSMethodResponse CallWSMethod()
    {
      try
      {        
        return OCLSiteRequest_WSMethodResponse.OK;
      }
      catch(Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return OCLSiteRequest_WSMethodResponse.ERROR_GENERIC_EXCEPTION;
    }
  }
}
