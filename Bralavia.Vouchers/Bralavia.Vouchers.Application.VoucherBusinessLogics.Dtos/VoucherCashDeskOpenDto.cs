using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash desk open: what its factory fills in and its voucher reads.
  public class VoucherCashDeskOpenDto : VoucherInformation
  {
    public CASHIER_MOVEMENT MovementType { get; set; }
  } // VoucherCashDeskOpenDto
}
