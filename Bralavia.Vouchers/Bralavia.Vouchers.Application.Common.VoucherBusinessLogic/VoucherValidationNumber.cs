namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // A ticket validation number as the voucher library names it: the same data and formatting as
  // WELVOLIA.Common.VoucherValidationNumber.
  public class VoucherValidationNumber : WELVOLIA.Common.VoucherValidationNumber
  {
  } // VoucherValidationNumber
}
