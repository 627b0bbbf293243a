/*
 * Builds the request for generating the tickets of one draw. It maps the card to a CardDataDto,
 * copies the caller's values and ticket list, and attaches session-lookup and voucher callbacks
 * from CommonDrawingsDelegates so the drawings layer can resolve sessions and save vouchers.
 */
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class GenerateDrawTicketsFactory
  {
    /// <summary>
    /// drawTicketsList is passed by reference, so tickets the drawings layer adds to it are visible
    /// to the caller; cardData must not be null.
    /// </summary>
    public static GenerateDrawTicketsRequestDto Create(DrawNumbersDto drawNumbers, CardData cardData, GenerateTicketsAccountInfoDto shortAccountInfo, long operationId, bool isAutoPrintDraw, IList<DrawTicketDto> drawTicketsList)
    {
      return new GenerateDrawTicketsRequestDto
      {
        //DELEGATES
        GetCurrentOrLastPlaySessionId = (currentPlaySession, accountId) => (CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId(currentPlaySession, accountId)),
        GetCurrentOrLastGamingSessionId = (accountId) => (CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId(accountId)),
        GetCurrentOrLastGameSessionId = (accountId, sessionId, origin) => (CommonDrawingsDelegates.GetCurrentOrLastGameSessionId(accountId, sessionId, origin)),
        VoucherGenerationAndSave = (drawTicket, ticketOperationId, transaction) => (CommonDrawingsDelegates.VoucherGenerationAndSave(drawTicket, ticketOperationId, transaction)),
        //DtoS
        CardData = DrawingMappers.CardDataMap(cardData),
        DrawNumbers = drawNumbers,
        DrawTicketsList = drawTicketsList,
        IsAutoPrintDraw = isAutoPrintDraw,
        OperationId = operationId,
        ShortAccountInfo = shortAccountInfo,
      };
    }
  }
}
