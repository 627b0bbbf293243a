// IdentificationTypesController: gives the business logic of the identification (document) types an account holder can show.
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes;
using Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  public class IdentificationTypesController : IIdentificationTypesController
  {
    private readonly IIdentificationTypesBusinessLogic m_business_logic;

    public IdentificationTypesController(ILogger Logger)
    {
      m_business_logic = new IdentificationTypesBusinessLogic(Logger);
    } // IdentificationTypesController

    public IIdentificationTypesBusinessLogic IdentificationTypesBusinessLogic
    {
      get { return m_business_logic; }
    } // IdentificationTypesBusinessLogic
  } // IdentificationTypesController
}
