using System;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.Taxes.Application.BusinessLayer.Tax
{
  // Tax rules read from the general params of the cashier.
  public class TaxBusinessLogic
  {
    private readonly ILogger m_logger;

    public TaxBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // TaxBusinessLogic

    // The TITO tax waiver ("Cashier.TITOTaxWaiver" / "Mode" set to TITOTaxWaiverMode.USA) lets the
    // taxes be taken on any prize; it applies only when the operation applies taxes.
    public Boolean EnableTitoTaxWaiver(Boolean IsApplyTaxes)
    {
      if (!IsApplyTaxes)
      {
        return false;
      }

      return GeneralParam.GetInt32("Cashier.TITOTaxWaiver", "Mode") == (Int32)TITOTaxWaiverMode.USA;
    } // EnableTitoTaxWaiver

    // The same for an operation that applies taxes (the cash out vouchers print whether the waiver is on).
    public Boolean EnableTitoTaxWaiver()
    {
      return EnableTitoTaxWaiver(true);
    } // EnableTitoTaxWaiver
  } // TaxBusinessLogic
}
