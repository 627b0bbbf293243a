using Bralavia.CashierTerminal.Application.BusinessLayer.Cashier;

namespace Bralavia.CashierTerminal.Application.Controllers.Interfaces
{
  // Entry point to the cashier terminals.
  public interface ICashierController
  {
    CashierBusinessLogic CashierBusinessLogic { get; }
  } // ICashierController
}
