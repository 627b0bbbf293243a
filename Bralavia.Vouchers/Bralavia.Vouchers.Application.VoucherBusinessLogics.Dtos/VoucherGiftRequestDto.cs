using System;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gift request: what its factory fills in and its voucher reads.
  public class VoucherGiftRequestDto : VoucherGiftActionPointsDto
  {
    public DateTime ExpirationDateTime { get; set; }
  } // VoucherGiftRequestDto
}
