// ICardNumberController: gives the business logic of card numbers and their track data.
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface ICardNumberController
  {
    ICardNumberBusinessLogic CardNumberBusinessLogic { get; }
  } // ICardNumberController
}
