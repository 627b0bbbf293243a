/*
 * Builds the request for checking a draw ticket's filters against short account info. It pairs the
 * two entities with the level, gender, VIP, birthday, account creation, nationality and active
 * flag checks taken from WELVOLIA.CommonA.Misc and CommonDrawingsDelegates.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Drawings.Application.Extensors;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class CheckDrawFiltersFactory
  {
    public static CheckDrawFiltersRequestDto Create
    (
      DrawTicketDto drawTicket
      , GenerateTicketsAccountInfoDto shortAccountInfo
    )
    {
      CheckDrawFiltersRequestDto _request = new CheckDrawFiltersRequestDto
      {
        // DELEGATES 
        MiscIsLevelAllowed = WELVOLIA.CommonA.Misc.IsLevelAllowed
        , MiscIsGenderAllowed = WELVOLIA.CommonA.Misc.IsGenderAllowed
        , MiscIsVip = WELVOLIA.CommonA.Misc.IsVIP
        , PromotionIsDateBirthdayCompliant = CommonDrawingsDelegates.PromotionIsDateBirthdayCompliant
        , PromotionIsCreatedAccountCompliant = CommonDrawingsDelegates.PromotionIsCreatedAccountCompliant
        , PromotionCheckNationality = CommonDrawingsDelegates.PromotionCheckNationality
        , PromotionGetActiveFlags = CommonDrawingsDelegates.PromotionGetActiveFlags

        // VALUES
        , PromotionBirthdayFilterNotSet = 0
        , PromotionCreatedAccountFilterNotSet = 0

        // ENTITIES
        , DrawTicket = drawTicket
        , ShortAccountInfo = shortAccountInfo
      };

      return _request;
    }
  }
}
