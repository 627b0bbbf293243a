// AccountMovementsBusinessLogic: the configuration of the account movements that changes of the holder
// data write, read by WELVOLIA.Common.AccountMovements.AccountMovementBusiness (with
// the two hidden scanned-document rows after each document when asked).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Accounts.Application.BusinessLayer.AccountMovements.Interfaces;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using AccountMovementBusiness = WELVOLIA.Common.AccountMovements.AccountMovementBusiness;
using AccountMovementDao = WELVOLIA.Common.AccountMovements.AccountMovementDao;

namespace Bralavia.Accounts.Application.BusinessLayer.AccountMovements
{
  /// <summary>
  /// Turns each row of the WELVOLIA movement configuration into this layer's
  /// AccountMovementConfigurationDto, copying the five fields one by one, and wraps the list in a
  /// ResponseDto.
  /// </summary>
  public class AccountMovementsBusinessLogic : IAccountMovementsBusinessLogic
  {
    /// <summary>
    /// Set by the constructor; GetAccountMovementConfiguration does not use it.
    /// </summary>
    private readonly ILogger m_logger;

    public AccountMovementsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // AccountMovementsBusinessLogic

    /// <summary>
    /// A new AccountMovementBusiness with a new AccountMovementDao is built on every call, so
    /// nothing is kept between calls. Trx is not used by this method.
    /// </summary>
    public ResponseDto<IList<AccountMovementConfigurationDto>> GetAccountMovementConfiguration(Boolean IncludeScannedDocuments, SqlTransaction Trx)
    {
      ResponseDto<IList<AccountMovementConfigurationDto>> _response;
      List<AccountMovementConfigurationDto> _list;
      AccountMovementBusiness _business;

      _response = new ResponseDto<IList<AccountMovementConfigurationDto>>();
      _list = new List<AccountMovementConfigurationDto>();
      _business = new AccountMovementBusiness(new AccountMovementDao());

      // IncludeScannedDocuments goes straight to the WELVOLIA call, and the rows keep its order.
      // An empty result gives an empty list with Success true.
      foreach (WELVOLIA.Common.AccountMovements.AccountMovementConfigurationDto _item in _business.GetAccountMovementConfiguration(IncludeScannedDocuments))
      {
        _list.Add(new AccountMovementConfigurationDto
        {
          DocumentId = _item.DocumentId,
          GroupDescription = _item.GroupDescription,
          MovementTypeCreate = _item.MovementTypeCreate,
          MovementTypeUpdate = _item.MovementTypeUpdate,
          ParamaterName = _item.ParamaterName,
        });
      }
      // There is no catch here, so an exception from the WELVOLIA call leaves this method before
      // Success is set.
      _response.Success = true;
      _response.DataOut = _list;

      return _response;
    } // GetAccountMovementConfiguration
  } // AccountMovementsBusinessLogic
}
