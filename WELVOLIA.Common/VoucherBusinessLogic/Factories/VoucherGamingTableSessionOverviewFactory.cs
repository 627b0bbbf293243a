/*
 * Builds a gaming-table session overview voucher. The base Create gets only the print mode and
 * transaction, so no operation id is attached. The table then goes through the mapper, the
 * overview parameters are assigned, and VoucherInformation is returned.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using VoucherBusinessLogicMappers = WELVOLIA.Common.VoucherBusinessLogic.Mappers;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  /// <summary>
  /// Fills a gaming-table session overview voucher; the table is mapped into the voucher's own type
  /// and the overview parameters are stored as given.
  /// </summary>
  public sealed class VoucherGamingTableSessionOverviewFactory : VoucherInformationFactory<VoucherGamingTableSessionOverviewDto>
  {
    /// <summary>
    /// Built once per factory and reused for every Create call.
    /// </summary>
    private readonly VoucherBusinessLogicMappers.GamingTableMapper _gamingTableMapper;

    public VoucherGamingTableSessionOverviewFactory()
    {
      _gamingTableMapper = new VoucherBusinessLogicMappers.GamingTableMapper();
    }

    public VoucherGamingTableSessionOverviewDto Create(PrintMode mode, GamingTable gamingTable, VoucherGamingTableSessionOverview.ParametersGamingTableSessionOverview parametersOverview, SqlTransaction sqlTransaction)
    {
      // Must come before the two assignments below, which write into VoucherInformation.
      base.Create(mode, sqlTransaction);

      VoucherInformation.GamingTable = _gamingTableMapper.Map(gamingTable);
      VoucherInformation.ParametersOverview = parametersOverview;

      // Returns the instance that was just filled, not a copy.
      return VoucherInformation;
    }
  }
}
