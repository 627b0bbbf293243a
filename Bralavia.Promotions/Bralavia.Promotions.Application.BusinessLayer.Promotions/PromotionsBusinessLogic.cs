// PromotionsBusinessLogic: the work on the promotions (PROMOTIONS), through WGDB and DB_TRX.
using Bralavia.Logger;
using Bralavia.Promotions.Application.BusinessLayer.Promotions.Interfaces;

namespace Bralavia.Promotions.Application.BusinessLayer.Promotions
{
  public class PromotionsBusinessLogic : IPromotionsBusinessLogic
  {
    private readonly ILogger m_logger;

    public PromotionsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // PromotionsBusinessLogic
  } // PromotionsBusinessLogic
}
