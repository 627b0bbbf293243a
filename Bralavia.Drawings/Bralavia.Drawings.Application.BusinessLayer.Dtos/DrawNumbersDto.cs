namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // DrawNumbersDto: the numbers of one draw an account has been awarded and still has pending.
  public class DrawNumbersDto
  {
    public long PendingNumbers { get; set; }
  } // DrawNumbersDto
}
