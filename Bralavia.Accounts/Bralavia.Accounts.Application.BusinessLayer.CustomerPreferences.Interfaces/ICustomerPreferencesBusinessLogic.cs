// ICustomerPreferencesBusinessLogic: the customer preferences of the catalog.
using System;
using System.Data.SqlClient;
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Interfaces
{
  /// <summary>
  /// Both lookups read one row in the caller's transaction.
  /// </summary>
  public interface ICustomerPreferencesBusinessLogic
  {
    /// <summary>
    /// Looks up by the catalog id. If it is not found, the response carries a message and no data.
    /// </summary>
    ResponseDto<CustomerPreferencesDto> GetById(Int64 CustomerPreferencesId, SqlTransaction Trx);
    /// <summary>
    /// Same read keyed on the catalog option; if several rows share it, the first row the reader
    /// returns is used.
    /// </summary>
    ResponseDto<CustomerPreferencesDto> GetByCatalogOptionId(Int64 CatalogOptionId, SqlTransaction Trx);
  } // ICustomerPreferencesBusinessLogic
}
