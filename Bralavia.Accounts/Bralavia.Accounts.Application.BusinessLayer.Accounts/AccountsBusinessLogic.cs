// AccountsBusinessLogic: the work on the accounts (ACCOUNTS), through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.Accounts.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.Accounts
{
  public class AccountsBusinessLogic : IAccountsBusinessLogic
  {
    private readonly ILogger m_logger;

    public AccountsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // AccountsBusinessLogic
  } // AccountsBusinessLogic
}
