// VoucherCashDeskOverview (part): the views of the overview by what they group, which the cash summary voucher names.
using System;

namespace WELVOLIA.Common
{
  public partial class VoucherCashDeskOverview
  {
    // The views of the overview by what they group, as the cash summary voucher compares them with CashDeskView
    public static class CASH_DESK_VIEW_TYPE
    {
      // The whole cash desk (its net cash, companies A and B together): the default view
      public const VoucherCashDeskView GROUPED_BY_CASH_DESK = VoucherCashDeskView.ShowDefault;
    } // CASH_DESK_VIEW_TYPE
  } // VoucherCashDeskOverview
}
