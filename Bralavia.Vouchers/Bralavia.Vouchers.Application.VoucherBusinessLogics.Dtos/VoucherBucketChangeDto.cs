using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for bucket change: what its factory fills in and its voucher reads.
  public class VoucherBucketChangeDto : VoucherInformation
  {
    public BucketVoucher BucketVoucher { get; set; }
  } // VoucherBucketChangeDto
}
