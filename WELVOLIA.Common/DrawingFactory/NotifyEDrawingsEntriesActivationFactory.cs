/*
 * Builds the request that activates e-drawing entries for one account at one terminal. It loads
 * all of the account's card data inside its own short transaction and maps it into the request. It
 * attaches delegates from CommonDrawingsDelegates for schedule checks, promotion filters, current
 * session ids and voucher generation. If the card data cannot be loaded, it logs an error and
 * returns null, so callers must handle a null request.
 */
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Enums;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Promotions.Application.BusinessLayer.Dtos;
using static WELVOLIA.Common.GeneralParam;
using generalParamsDraws = Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Commands;
using Bralavia.Drawings.Application.BusinessLayer.Mappers;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Models;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Enums;
using Bralavia.Drawings.Application.BusinessLayer.Constants;
using Bralavia.Vouchers.Application.BusinessLayer.VoucherCard.VoucherCardDraw.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.Common.BoxTables;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class NotifyEDrawingsEntriesActivationFactory
  {
    public static NotifyEDrawingsEntriesActivationRequestDto Create(long accountId, long terminalId)
    {
      CardData cardData = new CardData();
      using (DB_TRX dbTrx = new DB_TRX())
      {
        // The transaction only scopes this read. Returning inside the using block still disposes
        // it.
        if (!CardData.DB_CardGetAllData(accountId, cardData, false, dbTrx.SqlTransaction))
        {
          Log.Error("NotifyEDrawingsEntriesActivationFactory() ==> DB_CardGetAllData().");
          return null;
        }
      }

      NotifyEDrawingsEntriesActivationRequestDto request = new NotifyEDrawingsEntriesActivationRequestDto()
      {
        AccountId = accountId,
        TerminalId = terminalId,
        Send = GenericExecuteCommand.Send,
        ScheduleDayIsTimeInRange = CommonDrawingsDelegates.ScheduleDayIsTimeInRange,
        ScheduleDayWeekDayIsInSchedule = CommonDrawingsDelegates.ScheduleDayWeekDayIsInSchedule,
        Card = DrawingMappers.CardDataMap(cardData),
        PromotionDecodeBirthdayFilter = CommonDrawingsDelegates.PromotionDecodeBirthdayFilter,
        PromotionDecodeCreatedAccountFilter = CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter,
        GetCurrentOrLastPlaySessionId = CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId,
        GetCurrentOrLastGamingSessionId = CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId,
        GetCurrentOrLastGameSessionId = CommonDrawingsDelegates.GetCurrentOrLastGameSessionId,
        VoucherGenerationAndSave = CommonDrawingsDelegates.VoucherGenerationAndSave
      };

      return request;
    }
  }
}
