using System;
using WELVOLIA.Common;
using WELVOLIA.CommonA;

namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Voucher model: voucher card handpay cancellation input params, as the voucher code fills and reads it.
  public class VoucherCardHandpayCancellationInputParams
  {
    public decimal FinalAmount { get; set; }
    public decimal HandpayAmount { get; set; }
    public decimal InitialAmount { get; set; }
    public int Level { get; set; }
    public string TerminalName { get; set; }
    public string TerminalProvider { get; set; }
    public HANDPAY_TYPE Type { get; set; }
    public String[] VoucherAccountInfo { get; set; }
  } // VoucherCardHandpayCancellationInputParams
}
