using Bralavia.Vouchers.Application;
using WELVOLIA.Common.AutoPrint.Entities;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash out receipt: what its factory fills in and its voucher reads.
  public class VoucherCashOutReceiptDto : VoucherInformation
  {
    public eCashOutReceiptData CashOutReceipt { get; set; }
    public string TerminalReportProviderColumnName { get; set; }
  } // VoucherCashOutReceiptDto
}
