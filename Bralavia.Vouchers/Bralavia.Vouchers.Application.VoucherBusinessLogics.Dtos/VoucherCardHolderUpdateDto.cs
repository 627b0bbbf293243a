using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card holder update: what its factory fills in and its voucher reads.
  public class VoucherCardHolderUpdateDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.CardData Account { get; set; }
    public Bralavia.Vouchers.Application.IdentificationTypes IdentificationTypes { get; set; }
  } // VoucherCardHolderUpdateDto
}
