// PromotionsController: gives the business logic of the promotions (PROMOTIONS).
using Bralavia.Logger;
using Bralavia.Promotions.Application.BusinessLayer.Promotions;
using Bralavia.Promotions.Application.BusinessLayer.Promotions.Interfaces;
using Bralavia.Promotions.Application.Controllers.Interfaces;

namespace Bralavia.Promotions.Application.Controllers
{
  /// <summary>
  /// Builds one PromotionsBusinessLogic with the given logger and returns that same instance, typed
  /// as its interface, on every property read.
  /// </summary>
  public class PromotionsController : IPromotionsController
  {
    private readonly IPromotionsBusinessLogic m_business_logic;

    public PromotionsController(ILogger Logger)
    {
      // A new controller always means a new business logic object; none is shared across
      // controllers.
      m_business_logic = new PromotionsBusinessLogic(Logger);
    } // PromotionsController

    public IPromotionsBusinessLogic PromotionsBusinessLogic
    {
      get { return m_business_logic; }
    } // PromotionsBusinessLogic
  } // PromotionsController
}
