using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for mbcard change: what its factory fills in and its voucher reads.
  public class VoucherMBCardChangeDto : VoucherInformation
  {
    public MobileBankCardDataInformation MobileBankCardDataInformation { get; set; }
  } // VoucherMBCardChangeDto
}
