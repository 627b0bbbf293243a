namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // PendingDrawDto: a pending draw an account can activate.
  public class PendingDrawDto
  {
  } // PendingDrawDto
}
