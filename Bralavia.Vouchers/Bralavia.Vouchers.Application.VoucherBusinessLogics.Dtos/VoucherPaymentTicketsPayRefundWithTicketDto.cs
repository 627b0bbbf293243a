using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for payment tickets pay refund with ticket: what its factory fills in and its voucher reads.
  public class VoucherPaymentTicketsPayRefundWithTicketDto : VoucherInformation
  {
    public decimal GrossAmount { get; set; }
    public VoucherPaymentByTicketInputParams InputParams { get; set; }
    public string IsoCode { get; set; }
    public decimal ItemAmount { get; set; }
    public string ItemName { get; set; }
    public bool PrintOnlyVoucher { get; set; }
    public decimal TaxAmount { get; set; }
    public long TicketId { get; set; }
    public string VoucherTitle { get; set; }
  } // VoucherPaymentTicketsPayRefundWithTicketDto
}
