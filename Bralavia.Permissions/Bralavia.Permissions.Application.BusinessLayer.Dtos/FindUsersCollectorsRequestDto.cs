// FindUsersCollectorsRequestDto: which collector users are looked for.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Permissions.Application.BusinessLayer.Dtos
{
  public class FindUsersCollectorsRequestDto
  {
    public Int32 FormId { get; set; }
    public ENUM_GUI GuiId { get; set; }
  } // FindUsersCollectorsRequestDto
}
