// IAccountPromotionFunCreditsBusinessLogic: the work on the fun credits of account promotions.
namespace Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits.Interfaces
{
  public interface IAccountPromotionFunCreditsBusinessLogic
  {
  } // IAccountPromotionFunCreditsBusinessLogic
}
