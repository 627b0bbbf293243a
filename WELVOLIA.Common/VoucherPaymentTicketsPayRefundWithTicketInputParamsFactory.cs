/*
 * Wraps a voucher account info string array in the VoucherPaymentByTicketInputParams object used
 * by the voucher business logic; VoucherAccountInfo is the only property it sets.
 */
using Bralavia.Vouchers.Application.Common;

namespace WELVOLIA.Common
{
  public sealed class VoucherPaymentTicketsPayRefundWithTicketInputParamsFactory
  {
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.VoucherPaymentByTicketInputParams Create(string[] voucherAccountInfo)
    {
      return new Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.VoucherPaymentByTicketInputParams
      {
        VoucherAccountInfo = voucherAccountInfo
      };
    }
  }
}
