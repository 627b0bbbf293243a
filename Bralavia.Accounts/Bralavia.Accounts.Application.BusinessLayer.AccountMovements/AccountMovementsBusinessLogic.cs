// AccountMovementsBusinessLogic: the work on the account movements (ACCOUNT_MOVEMENTS), through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.AccountMovements.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.AccountMovements
{
  public class AccountMovementsBusinessLogic : IAccountMovementsBusinessLogic
  {
    private readonly ILogger m_logger;

    public AccountMovementsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // AccountMovementsBusinessLogic
  } // AccountMovementsBusinessLogic
}
