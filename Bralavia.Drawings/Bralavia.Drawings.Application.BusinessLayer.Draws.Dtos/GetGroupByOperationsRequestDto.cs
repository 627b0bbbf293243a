using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetGroupByOperationsRequestDto: the request the draw engine takes (get group by operations request), with the values and callbacks its factory sets.
  public class GetGroupByOperationsRequestDto
  {
    public long CardId { get; set; }
    public DrawTicketDto Draw { get; set; }
    public int ExploitElementTypeDraws { get; set; }
    public Func<string, int, string, string, bool> GroupsServiceIsTerminalIncluded { get; set; }
    public DateTime LowerLimitDateTime { get; set; }
    public int UndoStatusNone { get; set; }
  } // GetGroupByOperationsRequestDto
}
