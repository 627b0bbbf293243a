// CustomersBusinessLogic: the work on the customers (account holders), through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Customers.Application.BusinessLayer.Customers.Interfaces;

namespace Bralavia.Customers.Application.BusinessLayer.Customers
{
  public class CustomersBusinessLogic : ICustomersBusinessLogic
  {
    private readonly ILogger m_logger;

    public CustomersBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CustomersBusinessLogic
  } // CustomersBusinessLogic
}
