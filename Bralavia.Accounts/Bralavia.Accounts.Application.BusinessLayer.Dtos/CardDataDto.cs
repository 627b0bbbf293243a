// CardDataDto: the card data of an account a caller passes on.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.Dtos
{
  public class CardDataDto
  {
    public Points CurrentPoints { get; set; }
  } // CardDataDto
}
