namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Voucher model: voucher payment by ticket input params, as the voucher code fills and reads it.
  public class VoucherPaymentByTicketInputParams
  {
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherPaymentByTicketInputParams
}
