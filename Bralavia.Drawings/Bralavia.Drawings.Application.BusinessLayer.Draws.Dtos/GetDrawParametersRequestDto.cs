using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetDrawParametersRequestDto: the request the draw engine takes (get draw parameters request), with the values and callbacks its factory sets.
  public class GetDrawParametersRequestDto
  {
    public Func<DateTime, DateTime> MiscOpening { get; set; }
    public Func<string, int, string, string, bool> GroupsServiceIsTerminalIncluded { get; set; }
    public Func<bool, bool> GroupServiceRefreshTerminals { get; set; }
    public IList<ParamsByProviderDto> ParamsByProvider { get; set; }
    public int AccountGender { get; set; }
    public int AccountLevelTier { get; set; }
    public DrawTicketDto Draw { get; set; }
    public int ExploitElementTypeDraws { get; set; }
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
  } // GetDrawParametersRequestDto
}
