namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // DecodeBirthdayFilterResponseDto: a stored birthday filter split into its age and birthday parts.
  public class DecodeBirthdayFilterResponseDto
  {
    public int AgeFilter { get; set; }
    public int BirthdayFilter { get; set; }
    public int AgeFrom { get; set; }
    public int AgeTo { get; set; }
  } // DecodeBirthdayFilterResponseDto
}
