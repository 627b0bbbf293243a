// PlayerTrackingDataDto: the player tracking data of a card.
using System;

namespace Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos
{
  public class PlayerTrackingDataDto
  {
  } // PlayerTrackingDataDto
}
