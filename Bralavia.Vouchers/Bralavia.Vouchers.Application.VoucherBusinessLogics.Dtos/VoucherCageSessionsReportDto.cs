using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cage sessions report: what its factory fills in and its voucher reads.
  public class VoucherCageSessionsReportDto : VoucherInformation
  {
    public WELVOLIA.Common.CageSessionReport CageSessionReport { get; set; }
    public WELVOLIA.Common.VoucherCageSessionsReport.ParametersCageSessionsReport ParametersOverview { get; set; }
  } // VoucherCageSessionsReportDto
}
