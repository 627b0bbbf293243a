using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash out prize: what its factory fills in and its voucher reads.
  public class VoucherCashOutPrizeDto : VoucherCashOutEntity
  {
    public bool EnableTitoTaxWaiver { get; set; }
    public bool TaxCustodyIsEnabled { get; set; }
    public Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.TaxCustodyType TaxCustodyType { get; set; }
  } // VoucherCashOutPrizeDto
}
