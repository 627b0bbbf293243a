// IAccountPromotionFunCreditsController: gives the business logic of the fun credits of account promotions.
using Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits.Interfaces;

namespace Bralavia.Promotions.Application.Controllers.Interfaces
{
  public interface IAccountPromotionFunCreditsController
  {
    IAccountPromotionFunCreditsBusinessLogic AccountPromotionFunCreditsBusinessLogic { get; }
  } // IAccountPromotionFunCreditsController
}
