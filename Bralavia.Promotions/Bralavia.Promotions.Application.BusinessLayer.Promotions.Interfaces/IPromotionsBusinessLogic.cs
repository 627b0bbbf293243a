// IPromotionsBusinessLogic: the work on the promotions (PROMOTIONS).
namespace Bralavia.Promotions.Application.BusinessLayer.Promotions.Interfaces
{
  public interface IPromotionsBusinessLogic
  {
  } // IPromotionsBusinessLogic
}
