using Bralavia.Handpays.Application.BusinessLayer.Handpays;
using Bralavia.Handpays.Application.Controllers.Interfaces;
using Bralavia.Logger;

namespace Bralavia.Handpays.Application.Controllers
{
  // Gives the handpays business logic, sharing the logger it is built with.
  public class HandpaysController : IHandpaysController
  {
    private readonly HandpaysBusinessLogic m_handpays_business_logic;

    public HandpaysController(ILogger Logger)
    {
      m_handpays_business_logic = new HandpaysBusinessLogic(Logger);
    } // HandpaysController

    public HandpaysBusinessLogic HandpaysBusinessLogic
    {
      get { return m_handpays_business_logic; }
    }
  } // HandpaysController
}
