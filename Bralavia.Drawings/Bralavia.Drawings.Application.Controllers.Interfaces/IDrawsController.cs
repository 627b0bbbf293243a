using Bralavia.Drawings.Application.BusinessLogics;

namespace Bralavia.Drawings.Application.Controllers.Interfaces
{
  // IDrawsController: the entry to the draw engine's business logic.
  public interface IDrawsController
  {
    DrawsBusinessLogic DrawsBusinessLogic { get; }
  } // IDrawsController
}
