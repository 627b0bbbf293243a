// IAccountMovementsBusinessLogic: the configuration of the account movements that changes of the
// holder data write.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace Bralavia.Accounts.Application.BusinessLayer.AccountMovements.Interfaces
{
  public interface IAccountMovementsBusinessLogic
  {
    ResponseDto<IList<AccountMovementConfigurationDto>> GetAccountMovementConfiguration(Boolean IncludeScannedDocuments, SqlTransaction Trx);
  } // IAccountMovementsBusinessLogic
}
