// IPromotionsController: gives the business logic of the promotions (PROMOTIONS).
using Bralavia.Promotions.Application.BusinessLayer.Promotions.Interfaces;

namespace Bralavia.Promotions.Application.Controllers.Interfaces
{
  public interface IPromotionsController
  {
    IPromotionsBusinessLogic PromotionsBusinessLogic { get; }
  } // IPromotionsController
}
