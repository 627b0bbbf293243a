namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // CardDataDto: the account card data the draw engine reads.
  public class CardDataDto
  {
    public long AccountId { get; set; }
    public int CardLevel { get; set; }
    public long CurrentPlaySessionId { get; set; }
    public int HolderGender { get; set; }
    public bool HolderIsVip { get; set; }
    public string HolderName { get; set; }
    public string TrackData { get; set; }
  } // CardDataDto
}
