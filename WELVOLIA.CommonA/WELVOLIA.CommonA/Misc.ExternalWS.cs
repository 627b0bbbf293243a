using System;
using WELVOLIA.Common;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;

namespace WELVOLIA.CommonA
{
  // Misc: the helpers that take types of other parts of the library (the cash desk overview
  // voucher, the external payment and sale validation).
  public static partial class Misc
  {
    // The last request and answer of the external payment and sale validation web service.
    public static class ExternalWS
    {
      public static ExternalValidationInputParameters InputParams;
      public static ExternalValidationOutputParameters OutputParams;
    } // ExternalWS

    // The pin pad conciliates the bank cards of the cashier's own view (FromCashier); any other overview
    // (the GUI's) shows their short and over. Without parameters (null) the pin pad settings alone.
    public static Boolean HasToHideShortOrOverOnBankCardWithPinpadAndConciliation(VoucherCashDeskOverview.ParametersCashDeskOverview ParametersOverview)
    {
      return HasToHideShortOrOverOnBankCardWithPinpadAndConciliation()
             && (ParametersOverview == null || ParametersOverview.FromCashier);
    } // HasToHideShortOrOverOnBankCardWithPinpadAndConciliation
  } // Misc
}
