using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for payment tickets egmrefill: what its factory fills in and its voucher reads.
  public class VoucherPaymentTicketsEGMRefillDto : VoucherInformation
  {
    public bool IsChipsType { get; set; }
    public string IsoCode { get; set; }
    public decimal ItemAmount { get; set; }
    public string ItemName { get; set; }
    public bool PrintOnlyVoucher { get; set; }
    public string TerminalName { get; set; }
    public long TicketId { get; set; }
    public string VoucherTitle { get; set; }
  } // VoucherPaymentTicketsEGMRefillDto
}
