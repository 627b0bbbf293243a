using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card replacement: what its factory fills in and its voucher reads.
  public class VoucherCardReplacementDto : VoucherInformation
  {
    public bool CardPaid { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeCardReplacement Params { get; set; }
  } // VoucherCardReplacementDto
}
