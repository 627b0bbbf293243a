// ICustomerAccountsBusinessLogic: the accounts of a customer and the documents an account holds.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Interfaces
{
  /// <summary>
  /// Both methods report failure through Success. In the shown implementation, DataOut is an empty
  /// list, never null, when nothing is found.
  /// </summary>
  public interface ICustomerAccountsBusinessLogic
  {
    ResponseDto<IList<CustomerAccountDto>> GetCustomerAccounts(Int64? CustomerId, Int64? AccountId, Int32 OnlyActive, Int64? CountRows, SqlTransaction Trx);
    ResponseDto<IList<ExistingAccountDocumentsDto>> GetExistingAccountDocuments(Int64 AccountId, Boolean IsReception, SqlTransaction Trx);
  } // ICustomerAccountsBusinessLogic
}
