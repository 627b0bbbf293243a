using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // GetLastGameSessionIdByAccountResponseDto: the game session an account played last and where it came from.
  public class GetLastGameSessionIdByAccountResponseDto
  {
    public DRAW_OFFER_SOURCE Origin { get; set; }
    public long PlaySessionId { get; set; }
  } // GetLastGameSessionIdByAccountResponseDto
}
