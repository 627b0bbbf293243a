using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash in: what its factory fills in and its voucher reads.
  public class VoucherCashInDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public InputDetails Details { get; set; }
    public bool IsEnabledCashDeskDraws { get; set; }
    public JunketInformation JuntketInformation { get; set; }
    public CASHIER_MOVEMENT MovementType { get; set; }
    public bool ShowPromotionalCouponLine { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits Splits { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherCashInDto
}
