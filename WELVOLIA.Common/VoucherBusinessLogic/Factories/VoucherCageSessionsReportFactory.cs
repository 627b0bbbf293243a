/*
 * Builds a cage sessions report voucher from an already built report and its overview parameters,
 * adding both after the base set-up.
 */
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCageSessionsReportFactory : VoucherInformationFactory<VoucherCageSessionsReportDto>
  {
    public VoucherCageSessionsReportDto Create(PrintMode mode, CageSessionReport cageSessionReport, VoucherCageSessionsReport.ParametersCageSessionsReport parametersOverview, SqlTransaction sqlTransaction)
    {
      base.Create(mode, sqlTransaction);

      // Both values are stored as given, with no null check, so the renderer must cope with
      // whatever the caller supplies.
      VoucherInformation.CageSessionReport = cageSessionReport;
      VoucherInformation.ParametersOverview = parametersOverview;

      return VoucherInformation;
    }
  }
}
