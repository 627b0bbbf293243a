using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.KioskRedemption.Application.Controllers.Interfaces;

namespace Bralavia.GamingHall.Application.Controllers.Interfaces
{
  // The venue's controller, with the kiosk and cashier controllers it works with.
  public interface IVenueController
  {
    ICountrController CountrController { get; }
    ICashierController CashierController { get; }
  } // IVenueController
}
