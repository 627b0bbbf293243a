// ICardNumberBusinessLogic: the work on card numbers and their track data.
namespace Bralavia.Accounts.Application.BusinessLayer.CardNumber.Interfaces
{
  public interface ICardNumberBusinessLogic
  {
  } // ICardNumberBusinessLogic
}
