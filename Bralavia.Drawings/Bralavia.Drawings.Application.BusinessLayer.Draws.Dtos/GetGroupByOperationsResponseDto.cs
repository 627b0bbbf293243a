namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetGroupByOperationsResponseDto: the operations of an account grouped for a draw.
  public class GetGroupByOperationsResponseDto
  {
  } // GetGroupByOperationsResponseDto
}
