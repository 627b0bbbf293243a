// CardNumberController: gives the business logic of card numbers and their track data.
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Interfaces;
using Bralavia.Accounts.Application.Controllers.Interfaces;

namespace Bralavia.Accounts.Application.Controllers
{
  public class CardNumberController : ICardNumberController
  {
    private readonly ICardNumberBusinessLogic m_business_logic;

    public CardNumberController(ILogger Logger)
    {
      m_business_logic = new CardNumberBusinessLogic(Logger);
    } // CardNumberController

    public ICardNumberBusinessLogic CardNumberBusinessLogic
    {
      get { return m_business_logic; }
    } // CardNumberBusinessLogic
  } // CardNumberController
}
