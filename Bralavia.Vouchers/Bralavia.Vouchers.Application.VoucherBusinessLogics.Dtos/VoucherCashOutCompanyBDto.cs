using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cash out company b: what its factory fills in and its voucher reads.
  public class VoucherCashOutCompanyBDto : VoucherCashOutEntity
  {
  } // VoucherCashOutCompanyBDto
}
