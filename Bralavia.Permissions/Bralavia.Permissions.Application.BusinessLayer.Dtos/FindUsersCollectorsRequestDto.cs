// FindUsersCollectorsRequestDto: which collector users are looked for.
using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Permissions.Application.BusinessLayer.Dtos
{
  public class FindUsersCollectorsRequestDto
  {
    public Int32 FormId { get; set; }
    public ENUM_GUI GuiId { get; set; }
  } // FindUsersCollectorsRequestDto
}
