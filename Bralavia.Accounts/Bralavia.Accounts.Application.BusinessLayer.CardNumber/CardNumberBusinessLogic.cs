// CardNumberBusinessLogic: the work on card numbers and their track data, through WGDB and DB_TRX.
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.CardNumber
{
  public class CardNumberBusinessLogic : ICardNumberBusinessLogic
  {
    private readonly ILogger m_logger;

    public CardNumberBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CardNumberBusinessLogic
  } // CardNumberBusinessLogic
}
