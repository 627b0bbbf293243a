using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Structs;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for safe keeping fill in fill out: what its factory fills in and its voucher reads.
  public class VoucherSafeKeepingFillInFillOutDto : VoucherInformation
  {
    public CommonDefinitions.VoucherSafeKeepingFillInFillOutInputParams InputParams { get; set; }
  } // VoucherSafeKeepingFillInFillOutDto
}
