using System.Data;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for builder promo lost: what its factory fills in and its voucher reads.
  public class VoucherBuilderPromoLostDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public bool IsReward { get; set; }
    public string PromotionalTitoTicket { get; set; }
    public DataTable Promotions { get; set; }
    public bool SingleTicket { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits TypeSplits { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherBuilderPromoLostDto
}
