// CardTrackDataDto: a card's track data in its external and internal forms.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.CardNumber.Dtos
{
  public class CardTrackDataDto
  {
    public String ExternalTrackData { get; set; }
    public Boolean IsCorrectTrackData { get; set; }
  } // CardTrackDataDto
}
