using Bralavia.GamingHall.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Permissions.Application.Controllers.Interfaces;

namespace Bralavia.GamingHall.Application.Controllers
{
  // The gaming hall's controller; keeps the logger and the profile form controller it is built with.
  public class GamingHallController : IGamingHallController
  {
    public ILogger Logger { get; private set; }
    public IProfileFormController ProfileFormController { get; private set; }

    public GamingHallController(ILogger Logger, IProfileFormController ProfileFormController)
    {
      this.Logger = Logger;
      this.ProfileFormController = ProfileFormController;
    } // GamingHallController
  } // GamingHallController
}
