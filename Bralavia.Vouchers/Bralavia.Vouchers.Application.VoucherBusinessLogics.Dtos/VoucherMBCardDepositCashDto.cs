using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for mbcard deposit cash: what its factory fills in and its voucher reads.
  public class VoucherMBCardDepositCashDto : VoucherInformation
  {
    public MobileBankCardDataInformation MobileBankCardDataInformation { get; set; }
  } // VoucherMBCardDepositCashDto
}
