/*
 * Maps the next draw with pending ticket notifications for an account into a
 * DrawPendingTicketsNotificationDto that derived notify factories can return. The lookup goes
 * through Draws by account id alone, and a null draw yields a null DTO, so callers must check for
 * null before reading it.
 */
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.Services.Notify;

namespace WELVOLIA.Common.DrawingFactory
{
    public abstract class NotifyBaseFactory
    {
        protected static DrawPendingTicketsNotificationDto GetNextDrawPendingTicketsNotificationCommonDraws(long accountId, IDbTransaction SqlTrx)
        {
            DrawPendingTicketsNotificationDto result = null;
            DrawPendingTicketsNotification draw = Draws.GetNextDrawPendingTicketsNotification(accountId);

            if (draw != null)
            {
                result = new DrawPendingTicketsNotificationDto
                {
                    AccountId = draw.AccountId,
                    DrawId = draw.DrawId,
                    DrawName = draw.DrawName,
                    Id = draw.Id,
                    NewEntries = draw.NewEntries,
                    TotalEntries = draw.TotalEntries
                };
            }

            return result;
        }
    }
}
