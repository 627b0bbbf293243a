using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gaming table session overview: what its factory fills in and its voucher reads.
  public class VoucherGamingTableSessionOverviewDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.GamingTable GamingTable { get; set; }
    public WELVOLIA.Common.VoucherGamingTableSessionOverview.ParametersGamingTableSessionOverview ParametersOverview { get; set; }
  } // VoucherGamingTableSessionOverviewDto
}
