// AccountPromotionFunCreditsController: gives the business logic of the fun credits of account promotions.
using Bralavia.Logger;
using Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits;
using Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits.Interfaces;
using Bralavia.Promotions.Application.Controllers.Interfaces;

namespace Bralavia.Promotions.Application.Controllers
{
  /// <summary>
  /// Creates its business logic once, with the logger passed in, and exposes it only as the
  /// interface, so callers can't reach the concrete class through this controller.
  /// </summary>
  public class AccountPromotionFunCreditsController : IAccountPromotionFunCreditsController
  {
    private readonly IAccountPromotionFunCreditsBusinessLogic m_business_logic;

    public AccountPromotionFunCreditsController(ILogger Logger)
    {
      m_business_logic = new AccountPromotionFunCreditsBusinessLogic(Logger);
    } // AccountPromotionFunCreditsController

    public IAccountPromotionFunCreditsBusinessLogic AccountPromotionFunCreditsBusinessLogic
    {
      // Every read returns the same instance, so the controller and its business logic live
      // together and share the logger.
      get { return m_business_logic; }
    } // AccountPromotionFunCreditsBusinessLogic
  } // AccountPromotionFunCreditsController
}
