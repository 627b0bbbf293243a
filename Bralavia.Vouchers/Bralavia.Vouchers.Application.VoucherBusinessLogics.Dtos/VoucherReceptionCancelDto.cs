namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for reception cancel: what its factory fills in and its voucher reads.
  public class VoucherReceptionCancelDto : VoucherReceptionBase
  {
    public string BarCodeExternalCode { get; set; }
    public string ChangeRateFormat { get; set; }
    public System.DateTime ExpirationDateValidationGamingDays { get; set; }
  } // VoucherReceptionCancelDto
}
