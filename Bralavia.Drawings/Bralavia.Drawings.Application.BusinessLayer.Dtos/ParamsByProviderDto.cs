namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // ParamsByProviderDto: the played amounts of an account by terminal provider, that a draw counts.
  public class ParamsByProviderDto
  {
  } // ParamsByProviderDto
}
