// CardDataController: gives the business logic of the card data of an account.
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.CardData;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  public class CardDataController : ICardDataController
  {
    private readonly ICardDataBusinessLogic m_business_logic;

    public CardDataController(ILogger Logger)
    {
      m_business_logic = new CardDataBusinessLogic(Logger);
    } // CardDataController

    public ICardDataBusinessLogic CardDataBusinessLogic
    {
      get { return m_business_logic; }
    } // CardDataBusinessLogic
  } // CardDataController
}
