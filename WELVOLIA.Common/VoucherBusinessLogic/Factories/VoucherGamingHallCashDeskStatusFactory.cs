/*
 * Builds the gaming-hall cash-desk status voucher. Create runs the base Create, maps the cashier
 * session statistics into the DTO form and checks whether split parameters can be read. It then
 * adds cashier transfer information from a second factory and records the collector flag. The
 * mapper and the transfer factory are created once per instance.
 */
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using VoucherBusinessLogicMappers = WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Taxes.Application.Controllers.Interfaces;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherGamingHallCashDeskStatusFactory : VoucherInformationFactory<VoucherGamingHallCashDeskStatusDto>
  {
    private readonly VoucherBusinessLogicMappers.TypeVoucherSessionStatsMapper _typeVoucherSessionStatsMapper;
    private readonly CashierTransferInformationFactory _cashierTransferInformationFactory;

    public VoucherGamingHallCashDeskStatusFactory()
    {
      _typeVoucherSessionStatsMapper = new VoucherBusinessLogicMappers.TypeVoucherSessionStatsMapper();
      _cashierTransferInformationFactory = new CashierTransferInformationFactory();
    }

    public VoucherGamingHallCashDeskStatusDto Create(PrintMode mode, Cashier.TYPE_CASHIER_SESSION_STATS sessionStats, bool isCollector, SqlTransaction sqlTransaction)
    {
      base.Create(mode, sqlTransaction);

      VoucherInformation.CashierSessionStats = _typeVoucherSessionStatsMapper.Map(sessionStats);

      // A new SplitController is made on each call, and the split parameters are read without the
      // caller's transaction; only the Success flag is kept and the returned splits are discarded.
      ISplitController splitController = new SplitController(Log.GetLogger());
      ResponseDto<TypeSplitsDto> splitParameters = splitController.SplitBusinessLogic.ReadSplitParameters();
      VoucherInformation.ErrorInSplitCurrencies = !splitParameters.Success;

      // Called with no arguments, so the transfer information does not depend on the session stats
      // or the transaction passed in.
      VoucherInformation.CashierTransferInformation = _cashierTransferInformationFactory.Create();

      VoucherInformation.IsCollector = isCollector;

      return VoucherInformation;
    }
  }
}
