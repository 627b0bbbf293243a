using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for transfer: what its factory fills in and its voucher reads.
  public class VoucherTransferDto : VoucherInformation
  {
    public CashierInformation SourceCashierSession { get; set; }
    public CashierInformation TargetCashierSession { get; set; }
  } // VoucherTransferDto
}
