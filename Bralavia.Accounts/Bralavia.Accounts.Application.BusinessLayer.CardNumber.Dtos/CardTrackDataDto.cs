// CardTrackDataDto: a card's track data in its external and internal forms.
using System;

namespace Bralavia.Accounts.Application.BusinessLayer.CardNumber.Dtos
{
  public class CardTrackDataDto
  {
    public String ExternalTrackData { get; set; }
    public Boolean IsCorrectTrackData { get; set; }
  } // CardTrackDataDto
}
