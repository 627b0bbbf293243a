namespace Bralavia.Taxes.Application.Controllers.Interfaces
{
  // Entry point to the tax rules of the cashier.
  public interface ITaxController
  {
    Bralavia.Taxes.Application.BusinessLayer.Tax.TaxBusinessLogic TaxBusinessLogic { get; }
  } // ITaxController
}
