using Bralavia.Permissions.Application.Controllers.Interfaces;

namespace Bralavia.GamingHall.Application.Controllers.Interfaces
{
  // The gaming hall's controller, with the profile form controller it works with.
  public interface IGamingHallController
  {
    IProfileFormController ProfileFormController { get; }
  } // IGamingHallController
}
