// AccountPromotionFunCreditsBusinessLogic: the work on the fun credits of account promotions, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits.Interfaces;

namespace Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits
{
  public class AccountPromotionFunCreditsBusinessLogic : IAccountPromotionFunCreditsBusinessLogic
  {
    private readonly ILogger m_logger;

    public AccountPromotionFunCreditsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // AccountPromotionFunCreditsBusinessLogic
  } // AccountPromotionFunCreditsBusinessLogic
}
