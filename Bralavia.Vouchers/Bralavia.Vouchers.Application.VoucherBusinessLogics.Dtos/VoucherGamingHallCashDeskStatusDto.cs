using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gaming hall cash desk status: what its factory fills in and its voucher reads.
  public class VoucherGamingHallCashDeskStatusDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.TypeVoucherSessionStats.TypeVoucherSessionStats CashierSessionStats { get; set; }
    public CashierTransferInformation CashierTransferInformation { get; set; }
    public bool ErrorInSplitCurrencies { get; set; }
    public bool IsCollector { get; set; }
  } // VoucherGamingHallCashDeskStatusDto
}
