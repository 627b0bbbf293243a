using Bralavia.Logger;

namespace Bralavia.KioskRedemption.Application.Controllers.Interfaces
{
  // The CountR redemption kiosks' controller, as the venue controller is given it.
  public interface ICountrController
  {
    ILogger Logger { get; }
  } // ICountrController
}
