using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card handpay cancellation: what its factory fills in and its voucher reads.
  public class VoucherCardHandpayCancellationDto : VoucherInformation
  {
    public string HandPayTypeResourceString { get; set; }
    public VoucherCardHandpayCancellationInputParams InputParams { get; set; }
    public string TerminalReportProviderColumnName { get; set; }
  } // VoucherCardHandpayCancellationDto
}
