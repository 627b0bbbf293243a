/*
 * Packs an account id and a draw ticket with the junkets flag-spending delegate into a
 * SpendAccountFlagsRequestDto. There is no database access or validation here, and the ticket is
 * stored by reference, not copied.
 */
using Bralavia.Database;
using Bralavia.Drawings.Application.BusinessLayer.Constants;
using generalParamsDraws = Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Consumables.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Enums;
using Bralavia.Drawings.Application.BusinessLayer.Metadata;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Logger;
using Bralavia.Promotions.Application.CrossBoundaries.Common.Enums;
using Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams;
using Bralavia.Drawings.Application.BusinessLayer.Models;
using Bralavia.Drawings.Application.BusinessLayer.Constants.Promotions.Tickets;
using Bralavia.Drawings.Application.BusinessLayer.Utils;
using Bralavia.Accounts.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class SpendAccountFlagsFactory
  {
    public static SpendAccountFlagsRequestDto Create(long accountId, DrawTicketDto drawTicketDto)
    {
      // A null drawTicketDto is passed through as it is.
      SpendAccountFlagsRequestDto request = new SpendAccountFlagsRequestDto()
      {
        JunketsBusinessLogicSpendFlags = CommonDrawingsDelegates.JunketsBusinessLogicSpendFlags,
        AccountId = accountId,
        DrawTicket = drawTicketDto
      };

      return request;
    }
  }
}
