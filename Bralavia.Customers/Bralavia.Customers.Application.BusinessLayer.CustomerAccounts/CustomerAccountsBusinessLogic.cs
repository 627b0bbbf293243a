// CustomerAccountsBusinessLogic: the work on the accounts of a customer, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Interfaces;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts
{
  public class CustomerAccountsBusinessLogic : ICustomerAccountsBusinessLogic
  {
    private readonly ILogger m_logger;

    public CustomerAccountsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CustomerAccountsBusinessLogic
  } // CustomerAccountsBusinessLogic
}
