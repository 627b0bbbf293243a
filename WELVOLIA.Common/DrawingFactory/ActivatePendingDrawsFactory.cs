/*
 * Builds the request for activating an account's pending draws. It first loads the account's full
 * card data from the database, then maps it and packs it with the given draw list and the shared
 * drawing delegates. When the card lookup fails it logs and returns null, so callers must check
 * for null before using the result.
 */
using System.Collections.Generic;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Database;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Drawings.Application.Extensors;
using Bralavia.Logger;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class ActivatePendingDrawsFactory
  {
    public static ActivatePendingDrawsRequestDto Create
    (
      long accountId
      , IList<PendingDrawDto> pendingDrawsToActivateList
    )
    {
      CardData _card = new CardData();
      // The transaction serves only the card read and is disposed before the request is built;
      // this method never calls Commit on it.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (!CardData.DB_CardGetAllData(accountId, _card, false, _db_trx.SqlTransaction))
        {
          Log.Error("ActivatePendingDrawsFactory() ==> DB_CardGetAllData().");

          return null;
        }
      }

      // Card is mapped from the CardData already filled above, so no database access happens from
      // here on.
      ActivatePendingDrawsRequestDto _request = new ActivatePendingDrawsRequestDto
      {
        AccountId = accountId
        , PendingDrawsToActivate = pendingDrawsToActivateList
        , Card = DrawingMappers.CardDataMap(_card)

        // DELEGATES
        , PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter
        , PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter
        , GetCurrentOrLastPlaySessionId = CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId
        , GetCurrentOrLastGamingSessionId = CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId
        , GetCurrentOrLastGameSessionId = CommonDrawingsDelegates.GetCurrentOrLastGameSessionId
        , VoucherGenerationAndSave = CommonDrawingsDelegates.VoucherGenerationAndSave
      };

      return _request;
    }
  }
}
