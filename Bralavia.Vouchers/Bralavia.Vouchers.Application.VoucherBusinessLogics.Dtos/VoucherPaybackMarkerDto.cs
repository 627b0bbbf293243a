using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for payback marker: what its factory fills in and its voucher reads.
  public class VoucherPaybackMarkerDto : VoucherInformation
  {
    public Currency AmountPaid { get; set; }
    public CreditLineInformation CreditLineInformation { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherPaybackMarkerDto
}
