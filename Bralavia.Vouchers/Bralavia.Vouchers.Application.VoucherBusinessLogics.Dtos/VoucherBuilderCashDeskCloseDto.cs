using System.Collections.Generic;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances.Enums;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for builder cash desk close: what its factory fills in and its voucher reads.
  public class VoucherBuilderCashDeskCloseDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.TypeVoucherSessionStats.TypeVoucherSessionStats CashierSessionStats { get; set; }
    public CashierTransferInformation CashierTransferInformation { get; set; }
    public Dictionary<CurrencyIsoType, string> DicCurrencyDescriptions { get; set; }
    public bool ErrorInSplitCurrencies { get; set; }
    public bool HasToHideShortOrOverOnBankCardWithPinpadAndConciliation { get; set; }
    public bool IsBankCardCloseCashEnabled { get; set; }
    public bool IsCashierChipsSaleMode { get; set; }
    public bool IsColletor { get; set; }
    public ENUM_RECEPTION_MODE ReceptionMode { get; set; }
    public string SplitDataTextPromo { get; set; }
    public Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.Withdrawal Withdrawal { get; set; }
    public object WorkMode { get; set; }

    // Online when the voucher is made in the local payment system's data thread (as the handpay voucher's), else Offline.
    public Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherWorkModes GetVoucherWorkMode()
    {
      if (Bralavia.CommonExtended.LocalPaymentSystem.Installed && Bralavia.CommonExtended.LocalPaymentSystem.IsExploitDataThread)
      {
        return Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherWorkModes.Online;
      }

      return Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherWorkModes.Offline;
    } // GetVoucherWorkMode
  } // VoucherBuilderCashDeskCloseDto
}
