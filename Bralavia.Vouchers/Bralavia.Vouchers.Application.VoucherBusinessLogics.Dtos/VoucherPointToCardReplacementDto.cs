using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for point to card replacement: what its factory fills in and its voucher reads.
  public class VoucherPointToCardReplacementDto : VoucherInformation
  {
    public Points InitialPoints { get; set; }
    public Points SpentPoints { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherPointToCardReplacementDto
}
