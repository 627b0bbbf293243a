/*
 * Defines the base for requests sent from the site, plus a factory that builds them from database
 * rows. OCLSiteRequests holds the stored fields of a request: ids, type, status, dates, priority,
 * remaining tries and XML details. Subclasses supply the parsing of the details and the web
 * service call. The full constructor restores the fields and hands non-empty XML to
 * DetailsDeserialize, and DetailsSerialize goes the other way using the runtime type.
 * OCLSiteRequestsFactory reads a row by fixed column positions, picks the subclass from the type
 * column and passes the values to its constructor.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;
using System.Xml.Serialization;


namespace WELVOLIA.Common.OCL.Implementation
{
  public abstract class OCLSiteRequests : IOCLSiteRequests
  {
    #region Members

    Int64 m_request_id;
    Int64 m_request_account_id;
    Int64 m_request_transaction_sequence_id;
    OCLSiteRequest_Type m_request_type;
    OCLSiteRequest_Status m_request_status;
    DateTime m_request_last_updated;
    DateTime m_request_created;
    OCLSiteRequest_Priority m_request_priority;
    Int32 m_request_num_remaining_tries;
    string m_request_xml_details;

    #endregion

    #region Properties

    /// <summary>
    /// All base properties are XmlIgnore, so the XML from DetailsSerialize holds only what a
    /// subclass adds, not these stored fields.
    /// </summary>
    [XmlIgnore]
    public Int64 RequestId { get { return m_request_id; } set { m_request_id = value; } }
    [XmlIgnore]
    public Int64 RequestTransactionSequenceId { get { return m_request_transaction_sequence_id; } set { m_request_transaction_sequence_id = value; } }
    [XmlIgnore]
    public Int64 RequestAccountId { get { return m_request_account_id; } set { m_request_account_id = value; } }
    [XmlIgnore]
    public OCLSiteRequest_Type RequestType { get { return m_request_type; } set { m_request_type = value; } }
    [XmlIgnore]
    public OCLSiteRequest_Status RequestStatus { get { return m_request_status; } set { m_request_status = value; } }
    [XmlIgnore]
    public DateTime RequestCreated { get { return m_request_created; } set { m_request_created = value; } }
    [XmlIgnore]
    public DateTime RequestLastUpdated { get { return m_request_last_updated; } set { m_request_last_updated = value; } }
    [XmlIgnore]
    public OCLSiteRequest_Priority RequestPriority { get { return m_request_priority; } set { m_request_priority = value; } }
    [XmlIgnore]
    public Int32 RequestNumRemainingTries { get { return m_request_num_remaining_tries; } set { m_request_num_remaining_tries = value; } }
    [XmlIgnore]
    public string RequestXmlDetails { get { return m_request_xml_details; } set { m_request_xml_details = value; } }
    #endregion

    #region Abstract Methods

    /// <summary>
    /// Subclasses parse the details XML into their own members. The full constructor calls this
    /// before the subclass constructor body has run.
    /// </summary>
    public abstract void DetailsDeserialize(String XmlContent);
    public abstract OCLSiteRequest_WSMethodResponse CallWSMethod();

    #endregion

    #region Constructors

    /// <summary>
    /// XmlSerializer needs a parameterless constructor to create the type.
    /// </summary>
    public OCLSiteRequests(){}

    public OCLSiteRequests
      (Int64 RequestId, 
       Int64 RequestTransactionSequenceId, 
       Int64 AccountId, 
       OCLSiteRequest_Type RequestType, 
       OCLSiteRequest_Status RequestStatus, 
       DateTime RequestCreated, 
       DateTime RequestLastUpdated, 
       OCLSiteRequest_Priority RequestPriority, 
       Int32 RequestNumRemainingTries, 
       String RequestXmlDetails)
    {
      this.m_request_id = RequestId;
      this.m_request_transaction_sequence_id = RequestTransactionSequenceId;
      this.m_request_account_id = AccountId;
      this.m_request_type = RequestType;
      this.m_request_status = RequestStatus;
      this.m_request_created = RequestCreated;
      this.m_request_last_updated = RequestLastUpdated;
      this.m_request_priority = RequestPriority;
      this.m_request_num_remaining_tries = RequestNumRemainingTries;

      // The details string itself is not stored; it is only handed to DetailsDeserialize. Null or
      // empty XML skips that call.
      if (!string.IsNullOrEmpty(RequestXmlDetails))
        DetailsDeserialize(RequestXmlDetails);
    }

    /// <summary>
    /// Copies every stored field from another request, including the raw XML. Unlike the full
    /// constructor, it does not call DetailsDeserialize.
    /// </summary>
    public OCLSiteRequests(IOCLSiteRequests Source)
    {
      this.m_request_id = Source.RequestId;
      this.m_request_transaction_sequence_id = Source.RequestTransactionSequenceId;
      this.m_request_account_id = Source.RequestAccountId;
      this.m_request_type = Source.RequestType;
      this.m_request_status = Source.RequestStatus;
      this.m_request_created = Source.RequestCreated;
      this.m_request_last_updated = Source.RequestLastUpdated;
      this.m_request_priority = Source.RequestPriority;
      this.m_request_num_remaining_tries = Source.RequestNumRemainingTries;
      this.m_request_xml_details = Source.RequestXmlDetails;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Always reports the request as valid.
    /// </summary>
    public bool ValidateRequestBeforeSend()
    {
      return true;
    }

    public string DetailsSerialize()
    {
      XmlSerializer _serializer;
      // The serializer is built for the runtime subclass, so each request type is written with its
      // own members.
      _serializer = new XmlSerializer(GetType());

      try
      {
        using (System.IO.StringWriter _string_writer = new System.IO.StringWriter())
        {
          _serializer.Serialize(_string_writer, this);

          return _string_writer.ToString();
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and rethrown, so the caller still sees the failure.
        Log.Exception(_ex);

        throw;
      }

    }

    #endregion
  }

  public static class OCLSiteRequestsFactory
  {
    #region Const

    /// <summary>
    /// Zero-based column positions the row must follow, because the factory reads by position
    /// rather than by name.
    /// </summary>
    const int SQL_COLUMN_REQUEST_ID = 0;
    const int SQL_COLUMN_TRANSACTION_SEQUENCE = 1;
    const int SQL_COLUMN_ACCOUNT_ID = 2;
    const int SQL_COLUMN_CREATED = 3;
    const int SQL_COLUMN_LAST_UPDATED = 4;
    const int SQL_COLUMN_OCR_TYPE = 5;
    const int SQL_COLUMN_OCR_STATUS = 6;
    const int SQL_COLUMN_OCR_DETAILS = 7;
    const int SQL_COLUMN_OCR_PRIORITY = 8;
    const int SQL_COLUMN_OCR_REMAINING_TRIES = 9;

    #endregion

    #region Public Methods

    /// <summary>
    /// Builds the request matching the type column of the row. Rows of type
    /// ACCOUNT_UPDATE_PERSONAL_DATA or ACCOUNT_LOCK give null, and any unknown type throws.
    /// </summary>
    public static IOCLSiteRequests CreateRequestFromDataRow(System.Data.DataRow RequestDr, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      IOCLSiteRequests _site_request;
      _site_request = null;

      try
      {
        // The type column is converted to Int16 and compared with the enum values cast to int.
        switch (Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_TYPE]))
        {
          case (int)OCLSiteRequest_Type.ACCOUNT_ACTIVATION:

            _site_request = new OCLSiteRequest_Activation(Convert.ToInt64(RequestDr[SQL_COLUMN_REQUEST_ID]),
                                                          Convert.ToInt64(RequestDr[SQL_COLUMN_TRANSACTION_SEQUENCE]),
                                                          Convert.ToInt64(RequestDr[SQL_COLUMN_ACCOUNT_ID]),
                                                          (OCLSiteRequest_Type)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_TYPE]),
                                                          (OCLSiteRequest_Status)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_STATUS]),
                                                          Convert.ToDateTime(RequestDr[SQL_COLUMN_CREATED]),
                                                          Convert.ToDateTime(RequestDr[SQL_COLUMN_LAST_UPDATED]),
                                                          (OCLSiteRequest_Priority)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_PRIORITY]),
                                                          Convert.ToInt32(RequestDr[SQL_COLUMN_OCR_REMAINING_TRIES]),
                                                          RequestDr[SQL_COLUMN_OCR_DETAILS].ToString());

            break;

          case (int)OCLSiteRequest_Type.ACCOUNT_UPDATE_PIN:

            _site_request = new OCLSiteRequest_UpdatePin(Convert.ToInt64(RequestDr[SQL_COLUMN_REQUEST_ID]),
                                                         Convert.ToInt64(RequestDr[SQL_COLUMN_ACCOUNT_ID]),
                                                         Convert.ToInt64(RequestDr[SQL_COLUMN_TRANSACTION_SEQUENCE]),
                                                         (OCLSiteRequest_Type)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_TYPE]),
                                                         (OCLSiteRequest_Status)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_STATUS]),
                                                         Convert.ToDateTime(RequestDr[SQL_COLUMN_CREATED]),
                                                         Convert.ToDateTime(RequestDr[SQL_COLUMN_LAST_UPDATED]),
                                                         (OCLSiteRequest_Priority)Convert.ToInt16(RequestDr[SQL_COLUMN_OCR_PRIORITY]),
                                                         Convert.ToInt32(RequestDr[SQL_COLUMN_OCR_REMAINING_TRIES]),
                                                         RequestDr[SQL_COLUMN_OCR_DETAILS].ToString());

            break;

          // These two types are accepted but build nothing, so null is returned to the caller.
          case (int)OCLSiteRequest_Type.ACCOUNT_UPDATE_PERSONAL_DATA:
          case (int)OCLSiteRequest_Type.ACCOUNT_LOCK:

            break;

          default:

            // Any other type value throws, and the general catch below logs and rethrows it.
            throw new Exception(string.Format("CreateRequestFromDataRow. Type not implemented. Type: {0}. DataRow: {1}", RequestDr[SQL_COLUMN_OCR_TYPE], RequestDr.ToString()));
        }

        return _site_request;
      }
      catch (System.InvalidOperationException _invalid_operation_exception)
      {
        // The caller rolls its transaction back when this throws: the delete is committed here.
        if ((new WELVOLIA.Common.OCL.Implementation.OCLSiteRequestsRepository() as WELVOLIA.Common.OCL.Interface.IOCLSiteRequestsRepository).DB_DeleteRequestById(Convert.ToInt64(RequestDr[SQL_COLUMN_REQUEST_ID]), SqlTrx))
        {
          SqlTrx.Commit();
        }

        Log.Exception(_invalid_operation_exception);

        throw;
      }
      catch (Exception _ex)
      {
          Log.Exception(_ex);

          throw;
      }

    }

    /// <summary>
    /// Joins the dictionary keys with commas and ignores the values. For keys 12 and 7 the result
    /// is "12,7" in enumeration order, and an empty dictionary gives an empty string.
    /// </summary>
    public static string ConvertKeysToString(Dictionary<Int64, Int64> _dict_accounts)
    {
      String _account_list;

      _account_list = String.Empty;

      foreach (KeyValuePair<Int64, Int64> _kvp in _dict_accounts)
      {
        // A comma goes before every key except the first, so the result has no leading or trailing
        // comma.
        if (!String.IsNullOrEmpty(_account_list))
        {
          _account_list += ",";
        }
        _account_list += _kvp.Key.ToString();
      }

      return _account_list;
    }
    #endregion
  }
}
