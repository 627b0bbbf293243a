using Bralavia.CashierTerminal.Application.BusinessLayer.Cashier;
using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.Logger;

namespace Bralavia.CashierTerminal.Application.Controllers
{
  // Gives the cashier terminal business logic, sharing the logger it is built with.
  public class CashierController : ICashierController
  {
    private readonly CashierBusinessLogic m_cashier_business_logic;

    public CashierController(ILogger Logger)
    {
      m_cashier_business_logic = new CashierBusinessLogic(Logger);
    } // CashierController

    public CashierBusinessLogic CashierBusinessLogic
    {
      get { return m_cashier_business_logic; }
    }
  } // CashierController
}
