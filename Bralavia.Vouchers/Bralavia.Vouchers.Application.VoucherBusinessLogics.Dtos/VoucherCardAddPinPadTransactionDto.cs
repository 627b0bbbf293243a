using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card add pin pad transaction: what its factory fills in and its voucher reads.
  public class VoucherCardAddPinPadTransactionDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherPinPadCopyType CopyType { get; set; }
    public CurrencyExchangeResult ExchangeResult { get; set; }
    public string Footer { get; set; }
    public string Header { get; set; }
    public bool ShowOnlyComission { get; set; }
    public Bralavia.Vouchers.Application.PinPadInformation VoucherData { get; set; }
  } // VoucherCardAddPinPadTransactionDto
}
