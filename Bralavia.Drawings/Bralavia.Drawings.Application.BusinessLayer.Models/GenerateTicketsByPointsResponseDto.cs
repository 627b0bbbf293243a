/*
 * Holds what GenerateTicketsByPoints hands back: the result code, the numbers per draw, the spent
 * points and the tickets.
 */
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Models
{
  // GenerateTicketsByPointsResponseDto: the result of exchanging points for draw tickets.
  public class GenerateTicketsByPointsResponseDto
  {
    public Bralavia.Constants.Legacy.DrawTicketLogic.GetTicketCodes GetTicketCodes { get; set; }
    /// <summary>
    /// GenerateTicketsByPoints creates this list and TicketList even when they stay empty.
    /// </summary>
    public IList<DrawNumbersDto> AwardedNumbersPerDraw { get; set; }
    public WELVOLIA.Common.Points SpentPoints { get; set; }
    public IList<DrawTicketDto> TicketList { get; set; }
  } // GenerateTicketsByPointsResponseDto
}
