/*
 * Builds one OperationsBusinessLogic from the logger it receives and hands it out through the
 * OperationsBusinessLogic property, together with the venue, split, tax and gaming-hall
 * controllers it is given. Those four are stored as received and have private setters, so only
 * this class could change them after construction, and it never does.
 */
using Bralavia.GamingHall.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations;
using Bralavia.Operations.Application.BusinessLayer.Operations.Interfaces;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Taxes.Application.Controllers.Interfaces;

namespace Bralavia.Operations.Application.Controllers
{
  // Gives the operations business logic; keeps the controllers it is built with (see InsertOperationFactory).
  public class OperationsController : IOperationsController
  {
    private readonly IOperationsBusinessLogic m_operations_business_logic;

    public IVenueController VenueController { get; private set; }
    public ISplitController SplitController { get; private set; }
    public ITaxController TaxController { get; private set; }
    public IGamingHallController GamingHallController { get; private set; }

    public OperationsController(ILogger Logger, IVenueController VenueController, ISplitController SplitController, ITaxController TaxController, IGamingHallController GamingHallController)
    {
      // Created here, so each controller owns a separate business-logic instance, and the logger
      // is its only dependency.
      m_operations_business_logic = new OperationsBusinessLogic(Logger);
      this.VenueController = VenueController;
      this.SplitController = SplitController;
      this.TaxController = TaxController;
      this.GamingHallController = GamingHallController;
    } // OperationsController

    public IOperationsBusinessLogic OperationsBusinessLogic
    {
      get { return m_operations_business_logic; }
    }
  } // OperationsController
}
