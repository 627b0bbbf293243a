using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // PreassignedRequestDto: an account preassigned to a draw segment.
  public class PreassignedRequestDto
  {
    public long AccountId { get; set; }
    public CardDataDto Card { get; set; }
  } // PreassignedRequestDto
}
