/*
 * Abstract base for site requests kept in the DATACENTER_SITE_REQUESTS queue. It holds the row's
 * column values, each marked XmlIgnore, so DetailsSerialize writes only a subclass's own public
 * members as the details XML. Subclasses supply DetailsDeserialize to read that XML back and
 * CallWSMethod to perform the request. The full constructor parses non-empty details; the copy
 * constructor copies the details string without parsing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;
using Bralavia.Logger;

namespace WELVOLIA.Common.OCL.Implementation
{
  public abstract class OCLSiteRequests : IOCLSiteRequests, IOCLRequests
  {
    #region Properties

    private Int64 m_request_id;
    private Int64 m_request_account_id;
    private Int64 m_request_transaction_sequence_id;
    private OCLSiteRequest_Type m_request_type;
    private OCLSiteRequest_Status m_request_status;
    private DateTime m_request_last_updated;
    private DateTime m_request_created;
    private OCLSiteRequest_Priority m_request_priority;
    private Int32 m_request_num_remaining_tries;
    /// <summary>
    /// Set only by the copy constructor and the setter. The full constructor parses its details
    /// argument but leaves this field null.
    /// </summary>
    private String m_request_xml_details;

    /// <summary>
    /// Called from the base constructor before a subclass constructor body runs, so overrides must
    /// not rely on fields that body sets.
    /// </summary>
    public abstract void DetailsDeserialize(String XmlContent);

    /// <summary>
    /// The queue fields live in their own columns, and XmlIgnore keeps them out of the DSR_DETAILS
    /// XML.
    /// </summary>
    [XmlIgnore]
    public Int64 RequestId
    {
      get { return this.m_request_id; }
      set { this.m_request_id = value; }
    }

    [XmlIgnore]
    public Int64 RequestTransactionSequenceId
    {
      get { return m_request_transaction_sequence_id; }
      set { m_request_transaction_sequence_id = value; }
    }

    [XmlIgnore]
    public Int64 RequestAccountId
    {
      get { return this.m_request_account_id; }
      set { this.m_request_account_id = value; }
    }

    [XmlIgnore]
    public OCLSiteRequest_Type RequestType
    {
      get { return this.m_request_type; }
      set { this.m_request_type = value; }
    }

    [XmlIgnore]
    public OCLSiteRequest_Status RequestStatus
    {
      get { return this.m_request_status; }
      set { this.m_request_status = value; }
    }

    [XmlIgnore]
    public DateTime RequestCreated
    {
      get { return this.m_request_created; }
      set { this.m_request_created = value; }
    }

    [XmlIgnore]
    public DateTime RequestLastUpdated
    {
      get { return this.m_request_last_updated; }
      set { this.m_request_last_updated = value; }
    }

    [XmlIgnore]
    public OCLSiteRequest_Priority RequestPriority
    {
      get { return this.m_request_priority; }
      set { this.m_request_priority = value; }
    }

    [XmlIgnore]
    public Int32 RequestNumRemainingTries
    {
      get { return this.m_request_num_remaining_tries; }
      set { this.m_request_num_remaining_tries = value; }
    }

    [XmlIgnore]
    public String RequestXmlDetails
    {
      get { return this.m_request_xml_details; }
      set { this.m_request_xml_details = value; }
    }

    #endregion

    public OCLSiteRequests()
    { }

    public OCLSiteRequests (Int64 RequestId, Int64 RequestTransactionSequenceId, Int64 AccountId, OCLSiteRequest_Type RequestType, OCLSiteRequest_Status RequestStatus,
                            DateTime RequestCreated, DateTime RequestLastUpdated, OCLSiteRequest_Priority RequestPriority, Int32 RequestNumRemainingTries, String RequestXmlDetails)
    {
      this.m_request_id                     = RequestId;
      this.m_request_transaction_sequence_id= RequestTransactionSequenceId;
      this.m_request_account_id             = AccountId;
      this.m_request_type                   = RequestType;
      this.m_request_status                 = RequestStatus;
      this.m_request_created                = RequestCreated;
      this.m_request_last_updated           = RequestLastUpdated;
      this.m_request_priority               = RequestPriority;
      this.m_request_num_remaining_tries    = RequestNumRemainingTries;

      // Null or empty details skip parsing. The activation default constructor and rows with a
      // NULL details column both pass an empty string.
      if (!String.IsNullOrEmpty(RequestXmlDetails))
      {
        this.DetailsDeserialize(RequestXmlDetails);
      }
 
    }

    /// <summary>
    /// Copies the details string verbatim; DetailsDeserialize is not called.
    /// </summary>
    public OCLSiteRequests(IOCLSiteRequests Source)
    {
      m_request_id                          = Source.RequestId;
      m_request_transaction_sequence_id     = Source.RequestTransactionSequenceId;
      m_request_account_id                  = Source.RequestAccountId;
      m_request_type                        = Source.RequestType;
      m_request_status                      = Source.RequestStatus;
      m_request_created                     = Source.RequestCreated;
      m_request_last_updated                = Source.RequestLastUpdated;
      m_request_priority                    = Source.RequestPriority;
      m_request_num_remaining_tries         = Source.RequestNumRemainingTries;
      m_request_xml_details                 = Source.RequestXmlDetails;
    }

    public Boolean ValidateRequestBeforeSend()
    {
      // No checks are made; the result is always true.
      return true;
    }

    public String DetailsSerialize()
    {
      // The serializer is built from the runtime type, so a subclass's own public properties are
      // written, such as the activation's provider fields.
      XmlSerializer _xmlSerializer = new XmlSerializer(this.GetType());

      try
      {
        using (StringWriter textWriter = new StringWriter())
        {
          _xmlSerializer.Serialize(textWriter, this);
          return textWriter.ToString();
        }
      }
      catch(Exception _ex)
      {
        Log.Exception(_ex);
        // Rethrown after logging; DB_InsertRequest catches it and returns false.
        throw;
      }
    }

    public abstract OCLSiteRequest_WSMethodResponse CallWSMethod();
  }

}
