// IAccountPromotionFunCreditsBusinessLogic: the fun credits an account holds in its promotions.
using System;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits.Interfaces
{
  public interface IAccountPromotionFunCreditsBusinessLogic
  {
    ResponseDto<Decimal> GetTotalFunCreditsByAccount(Int64 AccountId, SqlTransaction Trx);
  } // IAccountPromotionFunCreditsBusinessLogic
}
