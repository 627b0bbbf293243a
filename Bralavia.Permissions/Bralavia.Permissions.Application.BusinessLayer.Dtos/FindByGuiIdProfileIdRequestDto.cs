// FindByGuiIdProfileIdRequestDto: the GUI and profile whose forms are looked for.
using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Permissions.Application.BusinessLayer.Dtos
{
  public class FindByGuiIdProfileIdRequestDto
  {
    public Int32 FormId { get; set; }
    public ENUM_GUI GuiId { get; set; }
    public Int32 ProfileId { get; set; }
    public Int32? UserId { get; set; }
  } // FindByGuiIdProfileIdRequestDto
}
