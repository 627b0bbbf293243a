using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetDrawParametersByCashInRequestDto: the request the draw engine takes (get draw parameters by cash in request), with the values and callbacks its factory sets.
  public class GetDrawParametersByCashInRequestDto
  {
    public Func<DateTime, DateTime> MiscOpening { get; set; }
    public int AccountGender { get; set; }
    public int AccountLevelTier { get; set; }
    public Func<string, int, string, string, bool> GroupsServiceIsTerminalIncluded { get; set; }
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
    public IList<ParamsByProviderDto> ParamsByProvider { get; set; }
    public IList<AllCashInDto> AllCashIn { get; set; }
    public DrawTicketDto Draw { get; set; }
    public int ExploitElementTypeDraws { get; set; }
  } // GetDrawParametersByCashInRequestDto
}
