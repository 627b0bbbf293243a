namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // DecodeCreatedAccountFilterResponseDto: a stored created-account filter split into its parts.
  public class DecodeCreatedAccountFilterResponseDto
  {
    public int CreatedAccountFilter { get; set; }
    public int WorkingDays { get; set; }
    public int AnniversaryYearFrom { get; set; }
    public int AnniversaryYearTo { get; set; }
  } // DecodeCreatedAccountFilterResponseDto
}
