using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cage new operation: what its factory fills in and its voucher reads.
  public class VoucherCageNewOperationDto : VoucherInformation
  {
    public string[] VcInfo { get; set; }
  } // VoucherCageNewOperationDto
}
