using Bralavia.KioskRedemption.Application.Controllers.Interfaces;
using Bralavia.Logger;

namespace Bralavia.KioskRedemption.Application.Controllers
{
  // The CountR redemption kiosks' controller; it keeps the logger it is built with.
  public class CountrController : ICountrController
  {
    public ILogger Logger { get; private set; }

    public CountrController(ILogger Logger)
    {
      this.Logger = Logger;
    } // CountrController
  } // CountrController
}
