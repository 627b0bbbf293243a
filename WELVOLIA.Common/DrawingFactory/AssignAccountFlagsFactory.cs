/*
 * Builds the request for adding account flags from a draw ticket, carrying the account id and
 * ticket unchanged and supplying CommonDrawingsDelegates.AccountsAddAccountFlag as the operation
 * used to add a flag.
 */
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.Extensors;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class AssignAccountFlagsFactory
  {
    public static AssignAccountFlagsRequestDto Create
    (
      long accountId
      , DrawTicketDto drawTicket
    )
    {
      AssignAccountFlagsRequestDto _request = new AssignAccountFlagsRequestDto
      {
        AccountId = accountId
        , DrawTicket = drawTicket
        // DELEGATES
        , AccountsAddAccountFlag = CommonDrawingsDelegates.AccountsAddAccountFlag
      };

      return _request;
    }
  }
}
