// CustomerAccountsBusinessLogic: the accounts of a customer (CUSTOMER_ACCOUNTS) and the documents an
// account holds (CUSTOMER_RECORD_DETAILS), through WELVOLIA.Common.CustomerAccounts.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts
{
  public class CustomerAccountsBusinessLogic : ICustomerAccountsBusinessLogic
  {
    private readonly ILogger m_logger;

    public CustomerAccountsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CustomerAccountsBusinessLogic

    public ResponseDto<IList<CustomerAccountDto>> GetCustomerAccounts(Int64? CustomerId, Int64? AccountId, Int32 OnlyActive, Int64? CountRows, SqlTransaction Trx)
    {
      ResponseDto<IList<CustomerAccountDto>> _response;
      List<CustomerAccount> _accounts;
      List<CustomerAccountDto> _list;

      _response = new ResponseDto<IList<CustomerAccountDto>>();
      _list = new List<CustomerAccountDto>();
      // Success is the helper's own result. DataOut is always a list, so only Success tells a
      // failure apart from no accounts.
      _response.Success = WELVOLIA.Common.CustomerAccounts.GetCustomerAccounts(CustomerId, AccountId, OnlyActive, CountRows, out _accounts);
      if (_accounts != null)
      {
        foreach (CustomerAccount _account in _accounts)
        {
          // Only the account id is carried into the DTO.
          _list.Add(new CustomerAccountDto { AccountId = _account.AccountId });
        }
      }
      _response.DataOut = _list;

      return _response;
    } // GetCustomerAccounts

    public ResponseDto<IList<ExistingAccountDocumentsDto>> GetExistingAccountDocuments(Int64 AccountId, Boolean IsReception, SqlTransaction Trx)
    {
      ResponseDto<IList<ExistingAccountDocumentsDto>> _response;
      Dictionary<Int32, String> _documents;
      List<ExistingAccountDocumentsDto> _list;

      _response = new ResponseDto<IList<ExistingAccountDocumentsDto>>();
      _list = new List<ExistingAccountDocumentsDto>();
      _response.Success = WELVOLIA.Common.CustomerAccounts.GetExistingAccountDocuments(AccountId, IsReception, out _documents);
      // A null dictionary gives an empty list. Each key becomes CurdType and each value becomes
      // CurdData.
      foreach (KeyValuePair<Int32, String> _document in _documents ?? new Dictionary<Int32, String>())
      {
        _list.Add(new ExistingAccountDocumentsDto { CurdType = _document.Key, CurdData = _document.Value });
      }
      _response.DataOut = _list;

      return _response;
    } // GetExistingAccountDocuments
  } // CustomerAccountsBusinessLogic
}
