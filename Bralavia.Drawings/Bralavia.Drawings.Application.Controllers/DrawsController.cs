using Bralavia.Drawings.Application.BusinessLogics;
using Bralavia.Drawings.Application.Controllers.Interfaces;
using Bralavia.Logger;

namespace Bralavia.Drawings.Application.Controllers
{
  // DrawsController: builds the draw engine's business logic over the logger it is given.
  public class DrawsController : IDrawsController
  {
    public DrawsController(ILogger Logger)
    {
      DrawsBusinessLogic = new DrawsBusinessLogic(Logger);
    } // DrawsController

    public DrawsBusinessLogic DrawsBusinessLogic { get; private set; }
  } // DrawsController
}
