/*
 * Builds the request for validating drawing filters. It bundles filter-check delegates for
 * promotions, player attributes and terminal groups with the drawing and account passed in. It
 * also includes values fixed at creation time: the lower limit date, the Draws.IgnoreOnlyToday
 * parameter and the current cashier terminal and user. Because those values are read once here, a
 * request that is kept and reused does not see later changes to them.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Promotions.Application.BusinessLayer.Dtos;
using static WELVOLIA.Common.GeneralParam;
using generalParamsDraws = Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Constants;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class ValidateFiltersFactory
  {
    public static ValidateFiltersRequestDto Create(DrawTicketDto drawingInfo, GenerateTicketsAccountInfoDto accountInfo, bool utilsIsTitoMode)
    {
      // The value is fixed here, not read from configuration.
      var exploitElementTypeDraws = 17;

      ValidateFiltersRequestDto request = new ValidateFiltersRequestDto()
      {
        PromotionCheckNationality = CommonDrawingsDelegates.PromotionCheckNationality,
        PromotionIsCreatedAccountCompliant = CommonDrawingsDelegates.PromotionIsCreatedAccountCompliant,
        PromotionIsDateBirthdayCompliant = CommonDrawingsDelegates.PromotionIsDateBirthdayCompliant,
        MiscIsVip = WELVOLIA.CommonA.Misc.IsVIP,
        MiscIsGenderAllowed = WELVOLIA.CommonA.Misc.IsGenderAllowed,
        MiscIsLevelAllowed = WELVOLIA.CommonA.Misc.IsLevelAllowed,
        AccountsGetCashInFromDate = CommonDrawingsDelegates.AccountsGetCashInFromDate,
        GroupServiceRefreshTerminals = CommonDrawingsDelegates.GroupServiceRefreshTerminals,
        GroupsServiceIsTerminalIncluded = CommonDrawingsDelegates.GroupsServiceIsTerminalIncluded,
        PromotionGetActiveFlags = CommonDrawingsDelegates.PromotionGetActiveFlags,
        AccountInfo = accountInfo,
        DrawingInfo = drawingInfo,
        LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
        MiscOpening = CommonDrawingsDelegates.MiscOpening,
        PromotionBirthdayFilterNotSet = 0,
        PromotionCreatedAccountFilterNotSet = 0,
        UtilsIsTitoMode = utilsIsTitoMode,
        DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false),

        CommonCashierInformationTerminalId = CommonCashierInformation.TerminalId,
        CommonCashierInformationTerminalName = CommonCashierInformation.TerminalName,
        CommonCashierInformationUserName = CommonCashierInformation.UserName,
        ExploitElementTypeDraws = exploitElementTypeDraws
      };

      return request;
    }
  }
}
