/*
 * Fills a cash desk close voucher object. The base Create first sets up the inherited
 * VoucherInformation from the operation, print mode and transaction. The cashier session stats are
 * then mapped and the split parameters are read through a split controller. Closing flags,
 * withdrawal data and per-currency descriptions come from static helpers and other factories. The
 * shorter overload forwards to the full one, and both return the same inherited object.
 */
using Bralavia.CommonExtended;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using WELVOLIA.CommonA;
using System.Data.SqlClient;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Common.Factories;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherBuilderCashDeskCloseFactory : VoucherInformationFactory<VoucherBuilderCashDeskCloseDto>
  {
    private readonly TypeVoucherSessionStatsMapper _typeVoucherSessionStatsMapper;
    private readonly WithdrawFactory _withdrawFactory;
    public VoucherBuilderCashDeskCloseFactory()
    {
      _typeVoucherSessionStatsMapper = new TypeVoucherSessionStatsMapper();
      _withdrawFactory = new WithdrawFactory();
    }
    /// <summary>
    /// Forwards with null for the overview parameters, so on this path the short-or-over hiding
    /// flag is computed from a null argument.
    /// </summary>
    public VoucherBuilderCashDeskCloseDto Create(long operationId, PrintMode printMode, Cashier.TYPE_CASHIER_SESSION_STATS typeCashierSessionStats, SqlTransaction sqlTransaction, bool isCollector = false)
    {
      return Create(operationId, printMode, typeCashierSessionStats, null, sqlTransaction, isCollector);
    }

    public VoucherBuilderCashDeskCloseDto Create(long operationId, PrintMode printMode, Cashier.TYPE_CASHIER_SESSION_STATS typeCashierSessionStats, Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.ParametersCashDeskOverview parametersOverview, SqlTransaction sqlTransaction, bool isCollector = false)
    {
      // Runs before the assignments below, all of which write into the inherited
      // VoucherInformation.
      base.Create(operationId, printMode, sqlTransaction);

      VoucherInformation.CashierSessionStats = _typeVoucherSessionStatsMapper.Map(typeCashierSessionStats);

      ISplitController _controller = new SplitController(Log.GetLogger());
      ResponseDto<TypeSplitsDto> _responseController = _controller.SplitBusinessLogic.ReadSplitParameters();
      // A failed read does not stop the build: the inverted Success flag is stored as
      // ErrorInSplitCurrencies, and TextPromo is still read from DataOut.
      bool _error_in_split_currencies = !_responseController.Success;
      TypeSplitsDto _split_data = _responseController.DataOut;

      VoucherInformation.CashierTransferInformation = new CashierTransferInformationFactory().Create();
      VoucherInformation.SplitDataTextPromo = _split_data.TextPromo;
      VoucherInformation.ReceptionMode = WELVOLIA.Common.Entrances.Entrance.GetReceptionMode();
      VoucherInformation.IsCashierChipsSaleMode = FeatureChips.CashierChipsSaleMode(false);
      VoucherInformation.Withdrawal = _withdrawFactory.Create();
      VoucherInformation.HasToHideShortOrOverOnBankCardWithPinpadAndConciliation = CommonA.Misc.HasToHideShortOrOverOnBankCardWithPinpadAndConciliation(parametersOverview);
      VoucherInformation.IsBankCardCloseCashEnabled = CommonA.Misc.IsBankCardCloseCashEnabled();
      // Descriptions are keyed by the currencies in the session's collected differences, the same
      // stats that were mapped to CashierSessionStats above.
      VoucherInformation.DicCurrencyDescriptions = new VoucherCashDeskInformationFactory().Create(typeCashierSessionStats);
      VoucherInformation.IsColletor = isCollector;
      VoucherInformation.ErrorInSplitCurrencies = _error_in_split_currencies;


      return VoucherInformation;
    }
  }
}
