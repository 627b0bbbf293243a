using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Tax;
using Bralavia.Taxes.Application.Controllers.Interfaces;

namespace Bralavia.Taxes.Application.Controllers
{
  // Gives the tax business logic, sharing the logger it is built with.
  public class TaxController : ITaxController
  {
    private readonly TaxBusinessLogic m_tax_business_logic;

    public TaxController(ILogger Logger)
    {
      m_tax_business_logic = new TaxBusinessLogic(Logger);
    } // TaxController

    public TaxBusinessLogic TaxBusinessLogic
    {
      get { return m_tax_business_logic; }
    }
  } // TaxController
}
