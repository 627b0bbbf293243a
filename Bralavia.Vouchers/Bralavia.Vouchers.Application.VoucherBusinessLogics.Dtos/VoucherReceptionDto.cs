namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for reception: what its factory fills in and its voucher reads.
  public class VoucherReceptionDto : VoucherReceptionBase
  {
    public string Coupon { get; set; }
    public System.Func<long, string> GetExternalCode { get; set; }
    public JunketInformation JunketInformation { get; set; }
  } // VoucherReceptionDto
}
