/*
 * Wraps a notification id and an account id into a NotifyEntriesActivationRequestDto, with
 * GenericExecuteCommand.Send as the send delegate. Unlike the other drawing factories, it is an
 * instance class, and it reads no data.
 */
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Promotions.Application.BusinessLayer.Dtos;
using static WELVOLIA.Common.GeneralParam;
using generalParamsDraws = Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Commands;
using Bralavia.Drawings.Application.BusinessLayer.Mappers;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Enums;
using Bralavia.Drawings.Application.BusinessLayer.Constants;

namespace WELVOLIA.Common.DrawingFactory
{
  public class NotifyEntriesActivationResponseFactory
  {
    public NotifyEntriesActivationRequestDto Create(long notificationId, long accountId)
    {
      NotifyEntriesActivationRequestDto request = new NotifyEntriesActivationRequestDto()
      {
        NotificationId = notificationId,
        Send = GenericExecuteCommand.Send,
        AccountId = accountId,
      };

      return request;
    }
  }
}
