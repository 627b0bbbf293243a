namespace Bralavia.Handpays.Application.Controllers.Interfaces
{
  // Entry point to the handpays business layer.
  public interface IHandpaysController
  {
    Bralavia.Handpays.Application.BusinessLayer.Handpays.HandpaysBusinessLogic HandpaysBusinessLogic { get; }
  } // IHandpaysController
}
