/*
 * Builds an operations controller by constructing its whole dependency graph by hand, handing the
 * same logger to every controller it creates. The kiosk and cashier controllers are made first
 * because the venue controller takes them, and the profile-form controller comes before the
 * gaming-hall controller for the same reason. The venue, split, tax and gaming-hall controllers
 * then go into the operations controller. Each call creates a new set of controller instances, so
 * no controller is shared between two returned results.
 */
using Bralavia.CashierTerminal.Application.Controllers;
using Bralavia.GamingHall.Application.Controllers;
using Bralavia.KioskRedemption.Application.Controllers;
using Bralavia.Logger;
using Bralavia.Operations.Application.Controllers;
using Bralavia.Permissions.Application.Controllers;
using Bralavia.Taxes.Application.Controllers;

namespace WELVOLIA.Common.OperationsBusiness
{
    internal class InsertOperationFactory
    {
        /// <summary>
        /// Gets an instance of OperationsController
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <returns>Instance of OperationsController</returns>
        public static Bralavia.Operations.Application.Controllers.Interfaces.IOperationsController GetOperationsController(ILogger logger)
        {
            Bralavia.KioskRedemption.Application.Controllers.Interfaces.ICountrController countrController = new CountrController(logger);
            Bralavia.CashierTerminal.Application.Controllers.Interfaces.ICashierController cashierController = new CashierController(logger);
            Bralavia.GamingHall.Application.Controllers.Interfaces.IVenueController venueController = new VenueController(logger, countrController, cashierController);
            Bralavia.Taxes.Application.Controllers.Interfaces.ISplitController splitController = new SplitController(logger);
            Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController taxController = new TaxController(logger);
            Bralavia.Permissions.Application.Controllers.Interfaces.IProfileFormController profileFormController = new ProfileFormController(logger);
            Bralavia.GamingHall.Application.Controllers.Interfaces.IGamingHallController gamingHallController = new GamingHallController(logger, profileFormController);

            return new OperationsController(logger, venueController, splitController, taxController, gamingHallController);
        }

    }
}
