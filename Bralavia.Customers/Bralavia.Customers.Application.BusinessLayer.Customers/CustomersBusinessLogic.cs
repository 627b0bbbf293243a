// CustomersBusinessLogic: the customers (CUSTOMERS), their record (CUSTOMER_RECORDS) and its details
// (CUSTOMER_RECORD_DETAILS), their scanned documents and their visit of the gaming day
// (CUSTOMER_VISITS), in the caller's transaction. A customer's id is its account id.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.Customers.Application.BusinessLayer.Customers.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;

namespace Bralavia.Customers.Application.BusinessLayer.Customers
{
  /// <summary>
  /// No method commits or rolls back. When SaveCustomer fails partway, the rows it already wrote
  /// stay in Trx for the caller to commit or roll back.
  /// </summary>
  public class CustomersBusinessLogic : ICustomersBusinessLogic
  {
    private readonly ILogger m_logger;

    public CustomersBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CustomersBusinessLogic

    public ResponseDto<Boolean> ExistCustomer(Int64 CustomerId, SqlTransaction Trx)
    {
      ResponseDto<Boolean> _response;

      _response = new ResponseDto<Boolean>();
      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT COUNT(1) FROM CUSTOMERS WHERE CUS_CUSTOMER_ID = @pCustomerId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          // On failure DataOut stays false, so only Success tells a failure apart from "no
          // customer".
          _response.DataOut = Convert.ToInt32(_cmd.ExecuteScalar()) > 0;
        }
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // ExistCustomer

    // Inserts the customer (its account id) when it is not there yet, as the 005 Customers did.
    public ResponseDto<Int64> CreateCustomer(AccountsReceptionDto Customer, Boolean IsMerge, SqlTransaction Trx)
    {
      ResponseDto<Int64> _response;
      StringBuilder _sb;

      _response = new ResponseDto<Int64>();
      _sb = new StringBuilder();
      // The check and the insert run in one batch. Calling this again for an existing customer
      // inserts nothing and still succeeds.
      _sb.AppendLine(" IF NOT EXISTS ( SELECT   1                                ");
      _sb.AppendLine("                   FROM   CUSTOMERS                        ");
      _sb.AppendLine("                  WHERE   CUS_CUSTOMER_ID = @pCustomerId ) ");
      _sb.AppendLine("            INSERT INTO   CUSTOMERS                        ");
      _sb.AppendLine("                        ( CUS_CUSTOMER_ID )                ");
      _sb.AppendLine("                 VALUES                                    ");
      _sb.AppendLine("                        ( @pCustomerId )                   ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = Customer.AccountId;
          _cmd.ExecuteNonQuery();
        }
        _response.Success = true;
        // DataOut is the account id whether or not a row was inserted.
        _response.DataOut = Customer.AccountId;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // CreateCustomer

    public ResponseDto<RecordDto> GetRecordByCustomer(Int64 CustomerId, SqlTransaction Trx)
    {
      ResponseDto<RecordDto> _response;
      StringBuilder _sb;

      _response = new ResponseDto<RecordDto>();
      _sb = new StringBuilder();
      // The same choice as DB_GetRecordId: the newest record that is not deleted.
      _sb.AppendLine("SELECT TOP 1   CUR_RECORD_ID                ");
      _sb.AppendLine("             , CUR_EXPIRATION               ");
      _sb.AppendLine("  FROM         CUSTOMER_RECORDS             ");
      _sb.AppendLine(" WHERE         CUR_CUSTOMER_ID = @pCustomerId ");
      _sb.AppendLine("   AND         CUR_DELETED     = 0          ");
      _sb.AppendLine("ORDER BY       CUR_CREATED DESC             ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // With no record, DataOut stays null while Success is true.
            if (_reader.Read())
            {
              _response.DataOut = new RecordDto
              {
                RecordId = _reader.GetInt64(0),
                Expiration = _reader.IsDBNull(1) ? (DateTime?)null : _reader.GetDateTime(1),
              };
            }
          }
        }
        // No record is not a failure: DataOut stays null (the callers check it, as the older copy returned null).
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetRecordByCustomer

    public ResponseDto<IList<CustomerRecordDetailDto>> GetActiveRecordDetails(Int64 RecordId, SqlTransaction Trx)
    {
      ResponseDto<IList<CustomerRecordDetailDto>> _response;
      List<CustomerRecordDetailDto> _list;
      StringBuilder _sb;

      _response = new ResponseDto<IList<CustomerRecordDetailDto>>();
      _list = new List<CustomerRecordDetailDto>();
      _sb = new StringBuilder();
      // The document number decrypted as the 005 DB_GetActiveRecordDetails read it (holder's id type as the key).
      _sb.AppendLine("SELECT   CURD_TYPE, CURD_DATA                                                         ");
      _sb.AppendLine("       , dbo.DecryptDocumentNumber(CUR_CUSTOMER_ID, AC_HOLDER_ID_TYPE, CURD_DOCUMENT_NUMBER) AS CURD_DOCUMENT_NUMBER ");
      _sb.AppendLine("       , CURD_IMAGE, CURD_CREATED                                                       ");
      _sb.AppendLine("       , CURD_EXPIRATION, CURD_ISSUED_DATE, CURD_ISSUED_COUNTRY_ID, CURD_ISSUED_STATE_ID ");
      _sb.AppendLine("       , CURD_VERIFIED, CURD_DELETED                                                    ");
      _sb.AppendLine("  FROM   CUSTOMER_RECORD_DETAILS                                                      ");
      _sb.AppendLine(" INNER JOIN CUSTOMER_RECORDS ON CUR_RECORD_ID = CURD_RECORD_ID                      ");
      // LEFT JOIN: a customer with no ACCOUNTS row still lists its details, with a NULL holder id
      // type passed to the decryption. DB_InsertRecordDetail encrypts with the customer's
      // DocumentType, so the two keys match only when AC_HOLDER_ID_TYPE is that type.
      _sb.AppendLine("  LEFT JOIN ACCOUNTS ON AC_ACCOUNT_ID = CUR_CUSTOMER_ID                             ");
      _sb.AppendLine(" WHERE   CURD_RECORD_ID = @pRecordId                                                  ");
      _sb.AppendLine("   AND   CURD_DELETED   = 0                                                           ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // IsDBNull checks by ordinal and values are read by name. Both depend on the SELECT
              // list order, so a reordered column list must keep them in step.
              _list.Add(new CustomerRecordDetailDto
              {
                Type = (ENUM_TYPE_DETAIL)Convert.ToInt32(_reader["CURD_TYPE"]),
                Data = _reader.IsDBNull(1) ? null : Convert.ToString(_reader["CURD_DATA"]),
                DocumentNumber = _reader.IsDBNull(2) ? null : Convert.ToString(_reader["CURD_DOCUMENT_NUMBER"]),
                Image = _reader.IsDBNull(3) ? null : (Byte[])_reader["CURD_IMAGE"],
                Created = _reader.IsDBNull(4) ? DateTime.MinValue : Convert.ToDateTime(_reader["CURD_CREATED"]),
                Expiration = _reader.IsDBNull(5) ? (DateTime?)null : Convert.ToDateTime(_reader["CURD_EXPIRATION"]),
                IssuedDate = _reader.IsDBNull(6) ? (DateTime?)null : Convert.ToDateTime(_reader["CURD_ISSUED_DATE"]),
                IssuedCountryId = _reader.IsDBNull(7) ? (Int32?)null : Convert.ToInt32(_reader["CURD_ISSUED_COUNTRY_ID"]),
                IssuedStateId = _reader.IsDBNull(8) ? (Int32?)null : Convert.ToInt32(_reader["CURD_ISSUED_STATE_ID"]),
                VerifiedDate = _reader.IsDBNull(9) ? (DateTime?)null : Convert.ToDateTime(_reader["CURD_VERIFIED"]),
                Deleted = !_reader.IsDBNull(10) && Convert.ToBoolean(_reader["CURD_DELETED"]),
              });
            }
          }
        }
        // No details gives Success with an empty list. On failure DataOut stays null.
        _response.Success = true;
        _response.DataOut = _list;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetActiveRecordDetails

    // The customer's scanned documents (details ENUM_TYPE_DETAIL_SCANNED_DOCUMENT of its active record), as the
    // 005 Customers.GetScannedDocuments read them: the document (its type id among them) from the detail's XML,
    // expiration, image and issue data from the columns, the number decrypted, ScannedDate = VerifiedDate.
    public ResponseDto<IList<CustomerScannedDocumentDto>> GetScannedDocuments(Int64 CustomerId, SqlTransaction Trx)
    {
      ResponseDto<IList<CustomerScannedDocumentDto>> _response;
      List<CustomerScannedDocumentDto> _list;
      CustomerScannedDocumentDto _doc;
      StringBuilder _sb;

      _response = new ResponseDto<IList<CustomerScannedDocumentDto>>();
      _list = new List<CustomerScannedDocumentDto>();
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CURD_DATA, CURD_IMAGE, CURD_EXPIRATION, CURD_ISSUED_DATE, CURD_ISSUED_COUNTRY_ID ");
      _sb.AppendLine("       , CURD_ISSUED_STATE_ID, CURD_VERIFIED                                              ");
      _sb.AppendLine("       , dbo.DecryptDocumentNumber(CUR_CUSTOMER_ID, AC_HOLDER_ID_TYPE, CURD_DOCUMENT_NUMBER) ");
      _sb.AppendLine("  FROM   CUSTOMER_RECORDS                                                              ");
      _sb.AppendLine(" INNER JOIN CUSTOMER_RECORD_DETAILS ON CURD_RECORD_ID = CUR_RECORD_ID                  ");
      _sb.AppendLine(" LEFT  JOIN ACCOUNTS ON AC_ACCOUNT_ID = CUR_CUSTOMER_ID                                ");
      _sb.AppendLine(" WHERE   CUR_CUSTOMER_ID = @pCustomerId                                                ");
      _sb.AppendLine("   AND   CUR_DELETED     = 0                                                           ");
      _sb.AppendLine("   AND   CURD_DELETED    = 0                                                           ");
      _sb.AppendLine("   AND   CURD_TYPE       = @pScannedType                                               ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          _cmd.Parameters.Add("@pScannedType", SqlDbType.Int).Value = (Int32)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_SCANNED_DOCUMENT;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // A detail with no XML is skipped, because the document object is built from it.
              if (_reader.IsDBNull(0))
              {
                continue;
              }
              // The XML gives the document fields; the lines below overwrite the rest from the
              // columns.
              _doc = WELVOLIA.Common.Utilities.XmlSerializationHelper.Deserialize<CustomerScannedDocumentDto>(_reader.GetString(0));
              _doc.CustomerId = CustomerId;
              _doc.Image = _reader.IsDBNull(1) ? null : (Byte[])_reader[1];
              _doc.Expiration = _reader.IsDBNull(2) ? (DateTime?)null : _reader.GetDateTime(2);
              _doc.IssuedDate = _reader.IsDBNull(3) ? (DateTime?)null : _reader.GetDateTime(3);
              // Here a NULL issued country or state becomes 0, whereas GetActiveRecordDetails
              // leaves it null.
              _doc.IssuedCountryId = _reader.IsDBNull(4) ? 0 : Convert.ToInt32(_reader[4]);
              _doc.IssuedStateId = _reader.IsDBNull(5) ? 0 : Convert.ToInt32(_reader[5]);
              _doc.VerifiedDate = _reader.IsDBNull(6) ? (DateTime?)null : _reader.GetDateTime(6);
              _doc.ScannedDate = _doc.VerifiedDate;
              _doc.DocumentNumber = _reader.IsDBNull(7) ? null : Convert.ToString(_reader[7]);
              _list.Add(_doc);
            }
          }
        }
        _response.Success = true;
        _response.DataOut = _list;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetScannedDocuments

    // The customer with the other documents of its active record: document type and number.
    public ResponseDto<AccountsReceptionDto> GetCustomerData(Int64 CustomerId, SqlTransaction Trx)
    {
      ResponseDto<AccountsReceptionDto> _response;
      AccountsReceptionDto _customer;
      StringBuilder _sb;

      _response = new ResponseDto<AccountsReceptionDto>();
      // Only AccountId and DocumentTypes are filled; every other member keeps its default.
      // DocumentTypes is never null, even with no rows.
      _customer = new AccountsReceptionDto { AccountId = CustomerId, DocumentTypes = new Dictionary<Int32, String>() };
      _sb = new StringBuilder();
      // The other document types are details 6000 + the document type holding the number in CURD_DATA,
      // encrypted with the detail type as DB_InsertRecordDetail writes it (BuildRecordDetails; both copies of
      // BuildAccountsReception read them back the same way).
      _sb.AppendLine("SELECT   CURD_TYPE - 6000, dbo.DecryptDocumentNumber(CUR_CUSTOMER_ID, CURD_TYPE, CURD_DATA) ");
      _sb.AppendLine("  FROM   CUSTOMER_RECORDS                                               ");
      _sb.AppendLine(" INNER JOIN CUSTOMER_RECORD_DETAILS ON CURD_RECORD_ID = CUR_RECORD_ID   ");
      _sb.AppendLine(" WHERE   CUR_CUSTOMER_ID = @pCustomerId                                 ");
      _sb.AppendLine("   AND   CUR_DELETED     = 0                                            ");
      _sb.AppendLine("   AND   CURD_DELETED    = 0                                            ");
      // Detail types 6000 to 6999 give keys 0 to 999. For example, detail 6003 becomes key 3, and
      // it is decrypted with 6003.
      _sb.AppendLine("   AND   CURD_TYPE BETWEEN 6000 AND 6999                                ");
      _sb.AppendLine("   AND   CURD_DATA IS NOT NULL                                          ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              // Assigning through the indexer means two details with one type keep the last one
              // read instead of throwing.
              _customer.DocumentTypes[Convert.ToInt32(_reader[0])] = Convert.ToString(_reader[1]);
            }
          }
        }
        _response.Success = true;
        _response.DataOut = _customer;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetCustomerData

    // The customer's visit of today's gaming day (CUSTOMER_VISITS), or a visit with id 0 when none.
    public CustomerVisitDto GetVisitByDate(AccountsReceptionDto Customer, SqlTransaction Trx)
    {
      CustomerVisitDto _visit;
      Object _visit_id;

      _visit = new CustomerVisitDto();
      // There is no try block, so a database error reaches the caller.
      using (SqlCommand _cmd = new SqlCommand("SELECT TOP 1 CUT_VISIT_ID FROM CUSTOMER_VISITS WHERE CUT_CUSTOMER_ID = @pCustomerId AND CUT_GAMING_DAY = @pGamingDay", Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = Customer.AccountId;
        // The gaming day is the opening date as an eight-digit yyyyMMdd integer.
        _cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = Int32.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd"));
        _visit_id = _cmd.ExecuteScalar();
      }
      // ExecuteScalar gives null when there is no row. Both that and a NULL id give a visit id of
      // 0.
      _visit.VisitId = _visit_id == null || _visit_id == DBNull.Value ? 0 : Convert.ToInt64(_visit_id);

      return _visit;
    } // GetVisitByDate

    // A new entrance of the visit (CUSTOMER_VISITS): the visit takes again the holder's level, VIP flag
    // and gender of the account; true when the visit exists and was updated.
    public Boolean UpdateEntrance(Int64 VisitId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   CUSTOMER_VISITS                                  ");
        // NULL holder fields of the account are stored as 0.
        _sb.AppendLine("    SET   CUT_LEVEL      = ISNULL(AC_HOLDER_LEVEL, 0)       ");
        _sb.AppendLine("        , CUT_IS_VIP     = ISNULL(AC_HOLDER_IS_VIP, 0)      ");
        _sb.AppendLine("        , CUT_GENDER     = ISNULL(AC_HOLDER_GENDER, 0)      ");
        _sb.AppendLine("   FROM   CUSTOMER_VISITS                                  ");
        // INNER JOIN: a visit whose customer has no ACCOUNTS row is not updated, so the method
        // returns false.
        _sb.AppendLine("  INNER   JOIN ACCOUNTS ON AC_ACCOUNT_ID = CUT_CUSTOMER_ID ");
        _sb.AppendLine("  WHERE   CUT_VISIT_ID   = @pVisitId                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pVisitId", SqlDbType.BigInt).Value = VisitId;

          // Any count other than one, including no visit with this id, is logged and returns
          // false.
          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("UpdateEntrance: visit {0} not updated.", VisitId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateEntrance

    // Saves the customer as the 005 Customers.SaveCustomer did: the customer row, its record (created
    // the first time, else copied to the history and given the new expiration) and the record's
    // details written again from the data. UpdateScannedDocuments false keeps the scanned documents
    // the record has. IsMerge is handed on to CreateCustomer.
    public ResponseDto<Boolean> SaveCustomer(AccountsReceptionDto Customer, Boolean UpdateScannedDocuments, Boolean IsMerge, SqlTransaction Trx)
    {
      ResponseDto<Boolean> _response;
      Int64 _record_id;
      DateTime _expiration;
      Int32 _document_type;

      _response = new ResponseDto<Boolean>();

      try
      {
        // CreateCustomer catches its own errors, so its failure comes back as Success false, and
        // nothing else is written.
        if (!CreateCustomer(Customer, IsMerge, Trx).Success)
        {
          _response.Message = "SaveCustomer: the customer could not be created.";

          return _response;
        }

        // An explicit RecordExpiration wins over the one computed from the scanned documents.
        _expiration = Customer.RecordExpiration.HasValue ? Customer.RecordExpiration.Value : GetRecordExpiration(Customer.ScannedDocuments);
        _record_id = DB_GetRecordId(Customer.AccountId, Trx);

        // 0 means the customer has no record that is not deleted.
        if (_record_id == 0)
        {
          _record_id = DB_InsertRecord(Customer.AccountId, _expiration, Trx);
        }
        else
        {
          // History comes first, because it copies the details that DB_DeleteRecordDetails removes
          // next. In the other order the history would hold none of them.
          DB_SaveRecordHistory(_record_id, Trx);
          DB_UpdateRecordExpiration(_record_id, _expiration, Trx);
          // With UpdateScannedDocuments false, the scanned details stay and BuildRecordDetails
          // leaves them out, so they are not stored twice.
          DB_DeleteRecordDetails(_record_id, UpdateScannedDocuments, Trx);
        }

        // The document details are encrypted with the document type, as the 005 details were.
        _document_type = Customer.DocumentType;
        foreach (CustomerRecordDetailDto _detail in BuildRecordDetails(Customer, UpdateScannedDocuments))
        {
          // One INSERT per detail. A failure partway leaves the earlier inserts in Trx and returns
          // Success false.
          DB_InsertRecordDetail(_record_id, _detail, _document_type, Trx);
        }

        _response.DataOut = true;
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // SaveCustomer

    // The earliest of now + Reception.Record.ExpirationDays (90 by default) and the scanned
    // documents' expirations.
    private static DateTime GetRecordExpiration(List<CustomerScannedDocumentDto> ScannedDocuments)
    {
      DateTime _expiration;

      // For example, 90 days and a scanned document expiring in 30 days give 30 days from now. A
      // document already expired gives a past expiration.
      _expiration = Bralavia.Database.WGDB.Now.AddDays(WELVOLIA.Common.GeneralParam.GetInt32("Reception", "Record.ExpirationDays", 90));

      if (ScannedDocuments != null)
      {
        foreach (CustomerScannedDocumentDto _doc in ScannedDocuments)
        {
          if (_doc.Expiration.HasValue && _doc.Expiration.Value < _expiration)
          {
            _expiration = _doc.Expiration.Value;
          }
        }
      }

      return _expiration;
    } // GetRecordExpiration

    // The details of the customer's data, in the types the reception reads back (BuildAccountsReception).
    private static List<CustomerRecordDetailDto> BuildRecordDetails(AccountsReceptionDto Customer, Boolean WithScannedDocuments)
    {
      List<CustomerRecordDetailDto> _details;

      _details = new List<CustomerRecordDetailDto>();
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME1, Customer.FirstName);
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME2, Customer.FirstSurname);
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME3, Customer.SecondName);
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME4, Customer.SecondSurname);
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NATIONALITY, Customer.Nacionality.ToString());
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_GENDER, Customer.Gender.ToString());
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT_TYPE, Customer.DocumentType.ToString());
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT, Customer.Document);
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_COUNTRY, Customer.Country.ToString());
      AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_COMMENTS, Customer.Comments);

      // DateTime.MinValue means no birth date, so no detail is stored.
      if (Customer.BirthDate != DateTime.MinValue)
      {
        AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_BIRTHDATE, Customer.BirthDate.ToString("yyyyMMdd"));
      }

      if (Customer.Contact != null)
      {
        AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_EMAIL_1, Customer.Contact.Email);
        AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_PHONE_1, Customer.Contact.FirstTelephone);
        AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_PHONE_2, Customer.Contact.SecondTelephone);
        AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_TWITTER, Customer.Contact.Twitter);
        AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_FACEBOOK, Customer.Contact.Facebook);
      }

      // Stored as yyyyMMddHHmm.
      if (Customer.AceptedAgreement)
      {
        // A default date means accepted now.
        AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_AGREEMENT, (Customer.AceptedAgreementDate == DateTime.MinValue ? Bralavia.Database.WGDB.Now : Customer.AceptedAgreementDate).ToString("yyyyMMddHHmm"));
      }

      if (Customer.Addresses != null)
      {
        foreach (CustomerAddressDto _address in Customer.Addresses)
        {
          // One detail per address, all with the same type.
          AddDetail(_details, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_ADDRESS, WELVOLIA.Common.Utilities.XmlSerializationHelper.Serialize<CustomerAddressDto>(_address));
        }
      }

      if (WithScannedDocuments && Customer.ScannedDocuments != null)
      {
        foreach (CustomerScannedDocumentDto _doc in Customer.ScannedDocuments)
        {
          // The image and the columns' data are XmlIgnore, so the XML holds the document alone.
          _details.Add(new CustomerRecordDetailDto
          {
            Type = ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_SCANNED_DOCUMENT,
            Data = WELVOLIA.Common.Utilities.XmlSerializationHelper.Serialize<CustomerScannedDocumentDto>(_doc),
            DocumentNumber = _doc.DocumentNumber,
            Image = _doc.Image,
            Expiration = _doc.Expiration,
            IssuedDate = _doc.IssuedDate,
            IssuedCountryId = _doc.IssuedCountryId,
            IssuedStateId = _doc.IssuedStateId,
            VerifiedDate = _doc.VerifiedDate,
          });
        }
      }

      // Other document types: detail type 6000 + the document type.
      if (Customer.DocumentTypes != null)
      {
        foreach (KeyValuePair<Int32, String> _doc_type in Customer.DocumentTypes)
        {
          // For example, key 3 becomes detail 6003. A key outside 0 to 999 gives a type that
          // GetCustomerData does not read back.
          AddDetail(_details, (ENUM_TYPE_DETAIL)(_doc_type.Key + 6000), _doc_type.Value);
        }
      }

      return _details;
    } // BuildRecordDetails

    private static void AddDetail(List<CustomerRecordDetailDto> Details, ENUM_TYPE_DETAIL Type, String Data)
    {
      // Null or empty values add no detail. A value of spaces only still adds one, with empty data
      // after trimming.
      if (!String.IsNullOrEmpty(Data))
      {
        Details.Add(new CustomerRecordDetailDto { Type = Type, Data = Data.Trim() });
      }
    } // AddDetail

    private static Int64 DB_GetRecordId(Int64 CustomerId, SqlTransaction Trx)
    {
      Object _obj;

      // The same query as GetRecordByCustomer, so both pick the same record.
      using (SqlCommand _cmd = new SqlCommand("SELECT TOP 1 CUR_RECORD_ID FROM CUSTOMER_RECORDS WHERE CUR_CUSTOMER_ID = @pCustomerId AND CUR_DELETED = 0 ORDER BY CUR_CREATED DESC", Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
        _obj = _cmd.ExecuteScalar();
      }

      // 0 stands for no record; SaveCustomer then inserts one.
      return (_obj == null || _obj == DBNull.Value) ? 0 : Convert.ToInt64(_obj);
    } // DB_GetRecordId

    private static Int64 DB_InsertRecord(Int64 CustomerId, DateTime Expiration, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlParameter _param;

      _sb = new StringBuilder();
      _sb.AppendLine("  INSERT INTO  CUSTOMER_RECORDS ");
      _sb.AppendLine("          ( CUR_CUSTOMER_ID, CUR_DELETED, CUR_CREATED, CUR_EXPIRATION ) ");
      _sb.AppendLine("  VALUES  ( @pCustomerId, 0, @pCreated, @pExpiration ) ");
      // SCOPE_IDENTITY gives the id of this insert in this batch, not one made by a trigger.
      _sb.AppendLine("  SET @pOutputId = SCOPE_IDENTITY() ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
        _cmd.Parameters.Add("@pCreated", SqlDbType.DateTime).Value = Bralavia.Database.WGDB.Now;
        _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = Expiration;
        _param = _cmd.Parameters.Add("@pOutputId", SqlDbType.BigInt);
        _param.Direction = ParameterDirection.Output;
        _cmd.ExecuteNonQuery();

        return Convert.ToInt64(_param.Value);
      }
    } // DB_InsertRecord

    // The record and its details as they were, in CUSTOMER_RECORDS_HISTORY and
    // CUSTOMER_RECORD_DETAILS_HISTORY (the details point to the history row).
    private static void DB_SaveRecordHistory(Int64 RecordId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // @Id is the new history row's identity. The detail history rows point to it, not to the
      // live record id.
      _sb.AppendLine("  DECLARE @Id bigint; ");
      _sb.AppendLine("  INSERT INTO  CUSTOMER_RECORDS_HISTORY ");
      _sb.AppendLine("          ( CURH_RECORD_ID, CURH_CUSTOMER_ID, CURH_DELETED, CURH_CREATED, CURH_EXPIRATION, CURH_LOGDATE ) ");
      _sb.AppendLine("  SELECT    CUR_RECORD_ID, CUR_CUSTOMER_ID, CUR_DELETED, CUR_CREATED, CUR_EXPIRATION, @pLogDate ");
      _sb.AppendLine("    FROM    CUSTOMER_RECORDS ");
      _sb.AppendLine("   WHERE    CUR_RECORD_ID = @pRecordId; ");
      _sb.AppendLine("  SET @Id = SCOPE_IDENTITY(); ");
      _sb.AppendLine("  INSERT INTO  CUSTOMER_RECORD_DETAILS_HISTORY ");
      _sb.AppendLine("          ( CURDH_RECORD_ID, CURDH_DELETED, CURDH_TYPE, CURDH_DATA, CURDH_CREATED, CURDH_IMAGE, CURDH_EXPIRATION, CURDH_LOGDATE ) ");
      // Only the listed columns are copied; the document number, issue data and verified date do
      // not go to the history.
      _sb.AppendLine("  SELECT    @Id, CURD_DELETED, CURD_TYPE, CURD_DATA, CURD_CREATED, CURD_IMAGE, CURD_EXPIRATION, @pLogDate ");
      _sb.AppendLine("    FROM    CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("   WHERE    CURD_RECORD_ID = @pRecordId ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
        _cmd.Parameters.Add("@pLogDate", SqlDbType.DateTime).Value = Bralavia.Database.WGDB.Now;
        _cmd.ExecuteNonQuery();
      }
    } // DB_SaveRecordHistory

    private static void DB_UpdateRecordExpiration(Int64 RecordId, DateTime Expiration, SqlTransaction Trx)
    {
      using (SqlCommand _cmd = new SqlCommand("UPDATE CUSTOMER_RECORDS SET CUR_EXPIRATION = @pExpiration WHERE CUR_RECORD_ID = @pRecordId", Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = Expiration;
        _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
        _cmd.ExecuteNonQuery();
      }
    } // DB_UpdateRecordExpiration

    private static void DB_DeleteRecordDetails(Int64 RecordId, Boolean WithScannedDocuments, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("DELETE FROM CUSTOMER_RECORD_DETAILS WHERE CURD_RECORD_ID = @pRecordId ");
      // Leaving out the scanned type keeps those details when the caller does not resend them.
      if (!WithScannedDocuments)
      {
        _sb.AppendLine("   AND CURD_TYPE <> @pScannedType ");
      }

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
        _cmd.Parameters.Add("@pScannedType", SqlDbType.Int).Value = (Int32)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_SCANNED_DOCUMENT;
        _cmd.ExecuteNonQuery();
      }
    } // DB_DeleteRecordDetails

    // One detail; its data (the document, keyed by the document type) and its document number go
    // through dbo.EncryptDocumentNumber with the record's customer, the scanned document's XML as it is.
    private static void DB_InsertRecordDetail(Int64 RecordId, CustomerRecordDetailDto Detail, Int32 DocumentType, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Boolean _is_scanned;
      Boolean _is_document;

      _is_scanned = Detail.Type == ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_SCANNED_DOCUMENT;
      _is_document = Detail.Type == ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT;

      _sb = new StringBuilder();
      _sb.AppendLine("DECLARE @AccountId AS BIGINT; ");
      // The record's customer is the first part of the encryption key for both encrypted columns.
      _sb.AppendLine("SELECT @AccountId = CUR_CUSTOMER_ID FROM CUSTOMER_RECORDS WHERE CUR_RECORD_ID = @pRecordId; ");
      _sb.AppendLine("INSERT INTO  CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("          ( CURD_RECORD_ID, CURD_DELETED, CURD_CREATED, CURD_EXPIRATION, CURD_TYPE, CURD_IMAGE, CURD_DATA ");
      _sb.AppendLine("          , CURD_ISSUED_COUNTRY_ID, CURD_ISSUED_STATE_ID, CURD_ISSUED_DATE, CURD_VERIFIED, CURD_DOCUMENT_NUMBER ) ");
      _sb.AppendLine("  VALUES  ( @pRecordId, 0, @pCreated, @pExpiration, @pType, @pImage ");
      // The scanned document's XML is stored as it is; every other detail's data is encrypted.
      _sb.AppendLine(_is_scanned ? "          , @pData " : "          , dbo.EncryptDocumentNumber(@AccountId, @pTypeDoc, @pData) ");
      _sb.AppendLine("          , @pIssuedCountryId, @pIssuedStateId, @pIssuedDate, @pVerified ");
      _sb.AppendLine("          , dbo.EncryptDocumentNumber(@AccountId, @pTypeDocNr, @pDocumentNumber) ) ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
        _cmd.Parameters.Add("@pCreated", SqlDbType.DateTime).Value = Bralavia.Database.WGDB.Now;
        // A DateTime.MinValue expiration is stored as NULL.
        _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = (Detail.Expiration.HasValue && Detail.Expiration.Value != DateTime.MinValue) ? (Object)Detail.Expiration.Value : DBNull.Value;
        _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Detail.Type;
        _cmd.Parameters.Add("@pImage", SqlDbType.Image).Value = Detail.Image != null ? (Object)Detail.Image : DBNull.Value;
        _cmd.Parameters.Add("@pData", SqlDbType.VarChar).Value = Detail.Data;
        // Data key: ENUM_TYPE_DETAIL_DOCUMENT uses the customer's document type, and every other
        // detail uses its own type. For example, detail 6003 uses 6003, which GetCustomerData
        // passes back when decrypting.
        _cmd.Parameters.Add("@pTypeDoc", SqlDbType.Int).Value = _is_document ? DocumentType : (Int32)Detail.Type;
        // Number key: the document and scanned details use the customer's document type, and the
        // rest use their own type.
        _cmd.Parameters.Add("@pTypeDocNr", SqlDbType.Int).Value = (_is_document || _is_scanned) ? DocumentType : (Int32)Detail.Type;
        _cmd.Parameters.Add("@pIssuedCountryId", SqlDbType.Int).Value = Detail.IssuedCountryId.HasValue ? (Object)Detail.IssuedCountryId.Value : DBNull.Value;
        _cmd.Parameters.Add("@pIssuedStateId", SqlDbType.Int).Value = Detail.IssuedStateId.HasValue ? (Object)Detail.IssuedStateId.Value : DBNull.Value;
        _cmd.Parameters.Add("@pIssuedDate", SqlDbType.DateTime).Value = Detail.IssuedDate.HasValue ? (Object)Detail.IssuedDate.Value : DBNull.Value;
        _cmd.Parameters.Add("@pVerified", SqlDbType.DateTime).Value = Detail.VerifiedDate.HasValue ? (Object)Detail.VerifiedDate.Value : DBNull.Value;
        // A null document number goes in as NULL to dbo.EncryptDocumentNumber.
        _cmd.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = Detail.DocumentNumber != null ? (Object)Detail.DocumentNumber : DBNull.Value;
        _cmd.ExecuteNonQuery();
      }
    } // DB_InsertRecordDetail
  } // CustomersBusinessLogic
}
