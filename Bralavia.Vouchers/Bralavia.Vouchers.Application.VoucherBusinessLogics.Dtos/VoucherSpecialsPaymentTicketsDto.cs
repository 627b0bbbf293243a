namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for specials payment tickets: what its factory fills in and its voucher reads.
  public class VoucherSpecialsPaymentTicketsDto : VoucherSpecialsDto
  {
    public bool PrintOnlyVoucher { get; set; }
    public long TicketId { get; set; }
  } // VoucherSpecialsPaymentTicketsDto
}
