// Tax.EnableTitoTaxWaiver: whether the TITO tax waiver is on for an operation (the rule of the taxes business
// logic, as the cashout prize voucher asks it without a tax controller).
using System;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Tax;

namespace WELVOLIA.Common
{
  public partial class Tax
  {
    public static Boolean EnableTitoTaxWaiver(Boolean IsApplyTaxes)
    {
      TaxBusinessLogic _tax_business_logic;

      _tax_business_logic = new TaxBusinessLogic(Log.GetLogger());

      return _tax_business_logic.EnableTitoTaxWaiver(IsApplyTaxes);
    } // EnableTitoTaxWaiver
  } // Tax
}
