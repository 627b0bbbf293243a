namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // DrawScheduleDto: a schedule entry of a draw (week days and time range).
  public class DrawScheduleDto
  {
  } // DrawScheduleDto
}
