/*
 * Builds the request for activating POS pending tickets from values the caller already holds,
 * including the card, so unlike the pending draws factory it reads no card data itself. It adds
 * the shared drawing delegates and two computed values: a lower limit date from
 * CommonDrawingsDelegates and a cashier general parameter.
 */
using System;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Drawings.Application.Extensors;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class ActivatePosPendingTicketsFactory
  {
    public static ActivatePosPendingTicketsRequestDto Create
    (
      long operationId
      , long accountId
      , long drawId
      , Boolean onlyCheck
      , CardData card
    )
    {
      ActivatePosPendingTicketsRequestDto _request = new ActivatePosPendingTicketsRequestDto
      {
        // DELEGATES

        PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter
        , PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter
        , VoucherGenerationAndSave = CommonDrawingsDelegates.VoucherGenerationAndSave
        , GetCurrentOrLastPlaySessionId = CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId
        , GetCurrentOrLastGamingSessionId = CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId
        , GetCurrentOrLastGameSessionId = CommonDrawingsDelegates.GetCurrentOrLastGameSessionId

        // VALUES
        , AccountId = accountId
        , Card = DrawingMappers.CardDataMap(card)
        , DrawId = drawId
        , LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false)
        , OnlyCheck = onlyCheck
        , OperationId = operationId
        , DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday", false)
      };

      return _request;
    }
  }
}
