using System.Collections.Generic;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace Bralavia.Vouchers.Application
{
  // Common data of every cashier voucher, filled by VoucherInformationFactory: operation, mode,
  // cashier, user, mobile bank, allowed currencies and the sequence getter.
  public class VoucherInformation : VoucherInformationBase
  {
    public long OperationId { get; set; }
    public PrintMode Mode { get; set; }
    public WELVOLIA.Common.OperationCode OperationCode { get; set; }
    public CashierVoucherType CashierVoucherType { get; set; }
    public bool IsUserGamingTable { get; set; }
    public bool IsDefaultPaymentTicketMode { get; set; }
    public UserInfo UserInfo { get; set; }
    public CashierInformation CashierInformation { get; set; }
    public MobileBankInformation MobileBankInformation { get; set; }
    public List<WELVOLIA.Common.CurrencyExchange> Currencies { get; set; }
    public WELVOLIA.Common.CurrencyExchange NationalCurrency { get; set; }
    public GetSequenceValue GetSecuenceId { get; set; }
  } // VoucherInformation
}
