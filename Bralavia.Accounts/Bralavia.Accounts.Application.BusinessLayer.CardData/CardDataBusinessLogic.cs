// CardDataBusinessLogic: the work on the card data of an account, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.CardData
{
  public class CardDataBusinessLogic : ICardDataBusinessLogic
  {
    private readonly ILogger m_logger;

    public CardDataBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CardDataBusinessLogic
  } // CardDataBusinessLogic
}
