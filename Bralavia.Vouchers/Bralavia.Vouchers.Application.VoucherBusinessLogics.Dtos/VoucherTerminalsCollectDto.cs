using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminals collect: what its factory fills in and its voucher reads.
  public class VoucherTerminalsCollectDto : VoucherInformation
  {
    // The collector's venue (VENUES row) when the collect is made by a collector user.
    public VenueInfo VenueInfo { get; set; }
  } // VoucherTerminalsCollectDto
}
