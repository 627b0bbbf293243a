// PlayerTrackingDataDto: the player tracking data of a card.

namespace Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos
{
  public class PlayerTrackingDataDto
  {
  } // PlayerTrackingDataDto
}
