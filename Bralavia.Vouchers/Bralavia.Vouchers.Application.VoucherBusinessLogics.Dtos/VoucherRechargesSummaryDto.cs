using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for recharges summary: what its factory fills in and its voucher reads.
  public class VoucherRechargesSummaryDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public string[] NotesList { get; set; }
    public Currency TotalRecharges { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherRechargesSummaryDto
}
