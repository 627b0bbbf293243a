using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.GamingHall.Application.Controllers.Interfaces;
using Bralavia.KioskRedemption.Application.Controllers.Interfaces;
using Bralavia.Logger;

namespace Bralavia.GamingHall.Application.Controllers
{
  // The venue's controller; keeps the logger and the kiosk and cashier controllers it is built with.
  public class VenueController : IVenueController
  {
    public ILogger Logger { get; private set; }
    public ICountrController CountrController { get; private set; }
    public ICashierController CashierController { get; private set; }

    public VenueController(ILogger Logger, ICountrController CountrController, ICashierController CashierController)
    {
      this.Logger = Logger;
      this.CountrController = CountrController;
      this.CashierController = CashierController;
    } // VenueController
  } // VenueController
}
