using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for builder card player replacement: what its factory fills in and its voucher reads.
  public class VoucherBuilderCardPlayerReplacementDto : VoucherInformation
  {
    public bool CardPaid { get; set; }
    public System.Func<System.Int16, System.Boolean> EnabledCashDeskDraws { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeCardReplacement ParamsReplacement { get; set; }
    public bool ShowPromotionalCouponLine { get; set; }
  } // VoucherBuilderCardPlayerReplacementDto
}
