using System;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for chips sale dealer copy: what its factory fills in and its voucher reads.
  public class VoucherChipsSaleDealerCopyDto : VoucherChipsDto
  {
    public string BarCodeExternal { get; set; }
    public DateTime ExpirationDate { get; set; }
  } // VoucherChipsSaleDealerCopyDto
}
