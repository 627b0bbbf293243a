using System;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for tito ticket printout: what its factory fills in and its voucher reads.
  public class VoucherTitoTicketPrintoutDto : VoucherInformation
  {
    public Currency Amount { get; set; }
    public DateTime CreatedDateTime { get; set; }
    public DateTime ExpirationDateTime { get; set; }
    public string MrvFontPath { get; set; }
    public Number PromotionId { get; set; }
    public long TicketId { get; set; }
    public string ValidationNumber { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherTitoTicketPrintoutDto
}
