// ICardDataController: gives the business logic of the card data of an account.
using Bralavia.Accounts.Application.BusinessLayer.CardData.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface ICardDataController
  {
    ICardDataBusinessLogic CardDataBusinessLogic { get; }
  } // ICardDataController
}
