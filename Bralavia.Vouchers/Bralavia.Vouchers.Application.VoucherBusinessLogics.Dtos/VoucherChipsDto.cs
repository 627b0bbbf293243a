using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for chips: what its factory fills in and its voucher reads.
  public class VoucherChipsDto : VoucherInformation
  {
    public ChipsInformation ChipsInformation { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits Splits { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherChipsDto
}
