// ICustomersBusinessLogic: the customers (account holders), their records, scanned documents and visits.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace Bralavia.Customers.Application.BusinessLayer.Customers.Interfaces
{
  /// <summary>
  /// Every method runs in the caller's Trx. Methods returning ResponseDto report failure as Success
  /// false with Message.
  /// </summary>
  public interface ICustomersBusinessLogic
  {
    ResponseDto<Boolean> ExistCustomer(Int64 CustomerId, SqlTransaction Trx);
    ResponseDto<Int64> CreateCustomer(AccountsReceptionDto Customer, Boolean IsMerge, SqlTransaction Trx);
    ResponseDto<Boolean> SaveCustomer(AccountsReceptionDto Customer, Boolean UpdateScannedDocuments, Boolean IsMerge, SqlTransaction Trx);
    ResponseDto<RecordDto> GetRecordByCustomer(Int64 CustomerId, SqlTransaction Trx);
    ResponseDto<IList<CustomerRecordDetailDto>> GetActiveRecordDetails(Int64 RecordId, SqlTransaction Trx);
    ResponseDto<IList<CustomerScannedDocumentDto>> GetScannedDocuments(Int64 CustomerId, SqlTransaction Trx);
    ResponseDto<AccountsReceptionDto> GetCustomerData(Int64 CustomerId, SqlTransaction Trx);
    /// <summary>
    /// Errors are not caught here; a database error reaches the caller.
    /// </summary>
    CustomerVisitDto GetVisitByDate(AccountsReceptionDto Customer, SqlTransaction Trx);
    /// <summary>
    /// Returns false on failure instead of throwing.
    /// </summary>
    Boolean UpdateEntrance(Int64 VisitId, SqlTransaction Trx);
  } // ICustomersBusinessLogic
}
