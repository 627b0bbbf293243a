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
        _response.Success = _response.DataOut != null;
        if (!_response.Success)
        {
          _response.Message = String.Format("Customer {0} has no record.", CustomerId);
        }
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
      _sb.AppendLine("SELECT   CURD_TYPE, CURD_DATA, CURD_DOCUMENT_NUMBER, CURD_IMAGE, CURD_CREATED          ");
      _sb.AppendLine("       , CURD_EXPIRATION, CURD_ISSUED_DATE, CURD_ISSUED_COUNTRY_ID, CURD_ISSUED_STATE_ID ");
      _sb.AppendLine("       , CURD_VERIFIED, CURD_DELETED                                                    ");
      _sb.AppendLine("  FROM   CUSTOMER_RECORD_DETAILS                                                      ");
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

    // The customer's documents that carry a scanned image (CURD_IMAGE) in its active record.
    public ResponseDto<IList<CustomerScannedDocumentDto>> GetScannedDocuments(Int64 CustomerId, SqlTransaction Trx)
    {
      ResponseDto<IList<CustomerScannedDocumentDto>> _response;
      List<CustomerScannedDocumentDto> _list;
      StringBuilder _sb;

      _response = new ResponseDto<IList<CustomerScannedDocumentDto>>();
      _list = new List<CustomerScannedDocumentDto>();
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CURD_TYPE, CURD_DOCUMENT_NUMBER, CURD_IMAGE, CURD_CREATED, CURD_EXPIRATION      ");
      _sb.AppendLine("       , CURD_ISSUED_DATE, CURD_ISSUED_COUNTRY_ID, CURD_ISSUED_STATE_ID, CURD_VERIFIED    ");
      _sb.AppendLine("  FROM   CUSTOMER_RECORDS                                                              ");
      _sb.AppendLine(" INNER JOIN CUSTOMER_RECORD_DETAILS ON CURD_RECORD_ID = CUR_RECORD_ID                  ");
      _sb.AppendLine(" WHERE   CUR_CUSTOMER_ID = @pCustomerId                                                ");
      _sb.AppendLine("   AND   CUR_DELETED     = 0                                                           ");
      _sb.AppendLine("   AND   CURD_DELETED    = 0                                                           ");
      _sb.AppendLine("   AND   CURD_IMAGE IS NOT NULL                                                        ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _list.Add(new CustomerScannedDocumentDto
              {
                CustomerId = CustomerId,
                DocumentTypeId = Convert.ToInt32(_reader["CURD_TYPE"]),
                DocumentTypeDescription = WELVOLIA.Common.IdentificationTypes.DocIdTypeString(Convert.ToInt32(_reader["CURD_TYPE"])),
                DocumentNumber = _reader.IsDBNull(1) ? null : Convert.ToString(_reader["CURD_DOCUMENT_NUMBER"]),
                Image = (Byte[])_reader["CURD_IMAGE"],
                ScannedDate = _reader.IsDBNull(3) ? DateTime.MinValue : Convert.ToDateTime(_reader["CURD_CREATED"]),
                Expiration = _reader.IsDBNull(4) ? (DateTime?)null : Convert.ToDateTime(_reader["CURD_EXPIRATION"]),
                IssuedDate = _reader.IsDBNull(5) ? (DateTime?)null : Convert.ToDateTime(_reader["CURD_ISSUED_DATE"]),
                IssuedCountryId = _reader.IsDBNull(6) ? (Int32?)null : Convert.ToInt32(_reader["CURD_ISSUED_COUNTRY_ID"]),
                IssuedStateId = _reader.IsDBNull(7) ? (Int32?)null : Convert.ToInt32(_reader["CURD_ISSUED_STATE_ID"]),
                VerifiedDate = _reader.IsDBNull(8) ? (DateTime?)null : Convert.ToDateTime(_reader["CURD_VERIFIED"]),
              });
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

    // The customer with the documents of its active record: document type (CURD_TYPE) and number.
    public ResponseDto<AccountsReceptionDto> GetCustomerData(Int64 CustomerId, SqlTransaction Trx)
    {
      ResponseDto<AccountsReceptionDto> _response;
      AccountsReceptionDto _customer;
      StringBuilder _sb;

      _response = new ResponseDto<AccountsReceptionDto>();
      _customer = new AccountsReceptionDto { AccountId = CustomerId, DocumentTypes = new Dictionary<Int32, String>() };
      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CURD_TYPE, CURD_DOCUMENT_NUMBER                                ");
      _sb.AppendLine("  FROM   CUSTOMER_RECORDS                                               ");
      _sb.AppendLine(" INNER JOIN CUSTOMER_RECORD_DETAILS ON CURD_RECORD_ID = CUR_RECORD_ID   ");
      _sb.AppendLine(" WHERE   CUR_CUSTOMER_ID = @pCustomerId                                 ");
      _sb.AppendLine("   AND   CUR_DELETED     = 0                                            ");
      _sb.AppendLine("   AND   CURD_DELETED    = 0                                            ");
      _sb.AppendLine("   AND   CURD_DOCUMENT_NUMBER IS NOT NULL                               ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;
          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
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
      using (SqlCommand _cmd = new SqlCommand("SELECT TOP 1 CUT_VISIT_ID FROM CUSTOMER_VISITS WHERE CUT_CUSTOMER_ID = @pCustomerId AND CUT_GAMING_DAY = @pGamingDay", Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = Customer.AccountId;
        _cmd.Parameters.Add("@pGamingDay", SqlDbType.Int).Value = Int32.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd"));
        _visit_id = _cmd.ExecuteScalar();
      }
      _visit.VisitId = _visit_id == null || _visit_id == DBNull.Value ? 0 : Convert.ToInt64(_visit_id);

      return _visit;
    } // GetVisitByDate
  } // CustomersBusinessLogic
}
