namespace Bralavia.Taxes.Application.Controllers.Interfaces
{
  // Entry point to the split settings of the cashier.
  public interface ISplitController
  {
    Bralavia.Taxes.Application.BusinessLayer.Split.SplitBusinessLogic SplitBusinessLogic { get; }
  } // ISplitController
}
