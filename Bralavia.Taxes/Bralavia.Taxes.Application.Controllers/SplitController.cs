using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split;
using Bralavia.Taxes.Application.Controllers.Interfaces;

namespace Bralavia.Taxes.Application.Controllers
{
  // Gives the split business logic, sharing the logger it is built with.
  public class SplitController : ISplitController
  {
    private readonly SplitBusinessLogic m_split_business_logic;

    public SplitController(ILogger Logger)
    {
      m_split_business_logic = new SplitBusinessLogic(Logger);
    } // SplitController

    public SplitBusinessLogic SplitBusinessLogic
    {
      get { return m_split_business_logic; }
    }
  } // SplitController
}
