using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Structs;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cancel bank transaction: what its factory fills in and its voucher reads.
  public class VoucherCancelBankTransactionDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public Currency CardPrice { get; set; }
    public Currency Comission { get; set; }
    public Currency InAmount { get; set; }
    public Currency NetAmount { get; set; }
    public bool Show { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits Splits { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherCancelBankTransactionDto
}
