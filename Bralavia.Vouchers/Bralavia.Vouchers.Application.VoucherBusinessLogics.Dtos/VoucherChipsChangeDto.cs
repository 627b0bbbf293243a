using System.Collections.Generic;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for chips change: what its factory fills in and its voucher reads.
  public class VoucherChipsChangeDto : VoucherInformation
  {
    public Dictionary<ChipItem, int> ChipsIn { get; set; }
    public Dictionary<ChipItem, int> ChipsOut { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits Splits { get; set; }
  } // VoucherChipsChangeDto
}
