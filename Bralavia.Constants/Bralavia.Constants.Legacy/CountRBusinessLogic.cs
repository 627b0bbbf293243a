// Constants of the kiosk (CountR) business logic, imported with "using static" by
// WELVOLIA.Common.CountR.CountRBusinessLogic.
namespace Bralavia.Constants.Legacy
{
  public static class CountRBusinessLogic
  {
  } // CountRBusinessLogic
}
