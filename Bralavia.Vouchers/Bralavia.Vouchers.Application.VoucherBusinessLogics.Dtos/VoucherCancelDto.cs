using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cancel: what its factory fills in and its voucher reads.
  public class VoucherCancelDto : VoucherInformation
  {
    public long CancellableOperationId { get; set; }
    public decimal CancellableOperationPromoRedeemable { get; set; }
    public CASHIER_MOVEMENT MovementType { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits SplitInformation { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherCancelDto
}
