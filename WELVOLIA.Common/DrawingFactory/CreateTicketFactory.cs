/*
 * Packages one ticket-creation request. It copies the caller's values, maps the card to a
 * CardDataDto, and attaches a voucher callback that routes to
 * CommonDrawingsDelegates.VoucherGenerationAndSave.
 */
using System;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class CreateTicketFactory
  {
    /// <summary>
    /// card must not be null, because CardDataMap dereferences it and its nested objects.
    /// </summary>
    public static CreateTicketRequestDto Create(DrawTicketDto drawTicketDto, DateTime awardedDay, int numNumbers, CardData card, bool perPoints, long operationId, bool autoPendingPrint, long playSessionId)
    {
      return new CreateTicketRequestDto
      {
        VoucherGenerationAndSave = (drawTicket, ticketOperationId, transaction) => (CommonDrawingsDelegates.VoucherGenerationAndSave(drawTicket, ticketOperationId, transaction)),
        AutoPendingPrint = autoPendingPrint,
        AwardedDay = awardedDay,
        Card = DrawingMappers.CardDataMap(card),
        Draw = drawTicketDto,
        NumNumbers = numNumbers,
        OperationId = operationId,
        PerPoints = perPoints,
        PlaySessionId = playSessionId
      };
    }
  }
}
