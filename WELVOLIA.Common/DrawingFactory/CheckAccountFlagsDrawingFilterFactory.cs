/*
 * Builds the request for checking an account's flags against a draw's required flags. It passes
 * the account id, the required list and the require-type switch through unchanged, and supplies
 * PromotionGetActiveFlags as the source of the account's active flags.
 */
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Drawings.Application.Extensors;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class CheckAccountFlagsDrawingFilterFactory
  {
    public static CheckAccountFlagsDrawingFilterRequestDto Create
    (
      long accountId
      , IList<DrawingFlagsDto> required
      , bool flagRequireType
    )
    {
      CheckAccountFlagsDrawingFilterRequestDto _request = new CheckAccountFlagsDrawingFilterRequestDto
      {
        AccountId = accountId
        , Required = required
        , FlagRequireType = flagRequireType

        // DELEGATES
        , PromotionGetActiveFlags = CommonDrawingsDelegates.PromotionGetActiveFlags
      };

      return _request;
    }
  }
}
