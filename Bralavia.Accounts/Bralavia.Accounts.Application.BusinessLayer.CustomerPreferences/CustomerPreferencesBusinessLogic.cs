// CustomerPreferencesBusinessLogic: the work on the customer preferences of an account, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences
{
  public class CustomerPreferencesBusinessLogic : ICustomerPreferencesBusinessLogic
  {
    private readonly ILogger m_logger;

    public CustomerPreferencesBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CustomerPreferencesBusinessLogic
  } // CustomerPreferencesBusinessLogic
}
