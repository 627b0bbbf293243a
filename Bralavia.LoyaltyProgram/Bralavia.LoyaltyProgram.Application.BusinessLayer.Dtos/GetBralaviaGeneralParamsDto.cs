// GetBralaviaGeneralParamsDto: the general parameters of the loyalty program.
using System;

namespace Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos
{
  public class GetBralaviaGeneralParamsDto
  {
    public Int32 DefinedLevels { get; set; }
    public Int32 LevelsDaysCountingPoints { get; set; }
    public Int32 MaxLevels { get; set; }
  } // GetBralaviaGeneralParamsDto
}
