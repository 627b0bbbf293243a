using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetNumbersCashInPosterioriRequestDto: the request the draw engine takes (get numbers cash in posteriori request), with the values and callbacks its factory sets.
  public class GetNumbersCashInPosterioriRequestDto
  {
    public GenerateTicketsAccountInfoDto Card { get; set; }
    public DrawTicketDto Draw { get; set; }
    public Func<int, int, bool> MiscIsLevelAllowed { get; set; }
    public Func<DateTime, DateTime> MiscOpening { get; set; }
    public IList<GetGroupByOperationsResponseDto> TrackingList { get; set; }
    public Func<TimeSpan, int, int, bool> ScheduleDayIsTimeInRange { get; set; }
  } // GetNumbersCashInPosterioriRequestDto
}
