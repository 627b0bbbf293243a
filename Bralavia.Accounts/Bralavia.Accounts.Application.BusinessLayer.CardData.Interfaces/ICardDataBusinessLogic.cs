// ICardDataBusinessLogic: the work on the card data of an account.
namespace Bralavia.Accounts.Application.BusinessLayer.CardData.Interfaces
{
  public interface ICardDataBusinessLogic
  {
  } // ICardDataBusinessLogic
}
