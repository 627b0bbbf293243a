namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for float report row: what its factory fills in and its voucher reads.
  public class VoucherFloatReportRow
  {
  } // VoucherFloatReportRow
}
