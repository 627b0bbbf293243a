using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for card credit transfer: what its factory fills in and its voucher reads.
  public class VoucherCardCreditTransferDto : VoucherInformation
  {
    public WELVOLIA.Common.Accounts.TransferCreditAmounts Amounts { get; set; }
    public bool ErrorInSplitCurrencies { get; set; }
    public long SourceAccountId { get; set; }
    public long TargetAccountId { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits TypeSplits { get; set; }
  } // VoucherCardCreditTransferDto
}
