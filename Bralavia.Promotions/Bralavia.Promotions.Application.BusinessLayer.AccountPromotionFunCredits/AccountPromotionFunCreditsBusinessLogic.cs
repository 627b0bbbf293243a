// AccountPromotionFunCreditsBusinessLogic: the fun credits an account holds in its promotions, through
// WELVOLIA.Common.AccountPromotionFunCredits.
using System;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits.Interfaces;

namespace Bralavia.Promotions.Application.BusinessLayer.AccountPromotionFunCredits
{
  /// <summary>
  /// Wraps a static total-credit lookup in a ResponseDto, turning an exception into a logged
  /// failure instead of letting it reach the caller.
  /// </summary>
  public class AccountPromotionFunCreditsBusinessLogic : IAccountPromotionFunCreditsBusinessLogic
  {
    private readonly ILogger m_logger;

    public AccountPromotionFunCreditsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // AccountPromotionFunCreditsBusinessLogic

    public ResponseDto<Decimal> GetTotalFunCreditsByAccount(Int64 AccountId, SqlTransaction Trx)
    {
      ResponseDto<Decimal> _response;

      _response = new ResponseDto<Decimal>();
      try
      {
        // The total comes straight from the common library's account lookup; nothing here adds to
        // it or rounds it.
        _response.DataOut = WELVOLIA.Common.AccountPromotionFunCredits.GetTotalFunCreditsByAccount(AccountId);
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // DataOut keeps its default of 0 on failure, so callers must check Success rather than
        // read 0 as an account with no credits.
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetTotalFunCreditsByAccount
  } // AccountPromotionFunCreditsBusinessLogic
}
