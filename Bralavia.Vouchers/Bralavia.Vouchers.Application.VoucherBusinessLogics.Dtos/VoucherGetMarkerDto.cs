using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for get marker: what its factory fills in and its voucher reads.
  public class VoucherGetMarkerDto : VoucherInformation
  {
    public bool AddFooter { get; set; }
    public Currency CreditGiven { get; set; }
    public CreditLineInformation CreditLineDetails { get; set; }
    public bool ShowTerminalName { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherGetMarkerDto
}
