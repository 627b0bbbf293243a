using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for payment with points: what its factory fills in and its voucher reads.
  public class VoucherPaymentWithPointsDto : VoucherInformation
  {
    public bool AddFooter { get; set; }
    public Points InitialPoints { get; set; }
    public string ProductDescription { get; set; }
    public int ProductUnits { get; set; }
    public Points SpentPoints { get; set; }
    public string TrackData { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherPaymentWithPointsDto
}
