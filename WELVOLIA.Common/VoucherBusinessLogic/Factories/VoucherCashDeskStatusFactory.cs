/*
 * Builds the cash desk status voucher. The code runs the base Create, reads split parameters, and
 * returns null when that read fails. It then maps the session stats and the split data and adds
 * several configuration flags and the withdrawal data. The three-argument Create is a shortcut
 * that passes no overview parameters. The mappers and the withdraw factory live for the lifetime
 * of the factory instance.
 */
using static WELVOLIA.Common.Cashier;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using static WELVOLIA.CommonA.Misc;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.CommonExtended;


namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashDeskStatusFactory : VoucherInformationFactory<VoucherCashDeskStatusDto>
    {
        private readonly TypeSplitsMapper _typeSplitsMapper;
        private readonly TypeVoucherSessionStatsMapper _typeVoucherSessionStatsMapper;
        private readonly WithdrawFactory _withdrawFactory;

        public VoucherCashDeskStatusFactory()
        {
            _typeSplitsMapper = new TypeSplitsMapper();
            _withdrawFactory = new WithdrawFactory();
            _typeVoucherSessionStatsMapper = new TypeVoucherSessionStatsMapper();
        }

        public VoucherCashDeskStatusDto Create(PrintMode printMode,
                                               TYPE_CASHIER_SESSION_STATS sessionStats,
                                               SqlTransaction sqlTransaction)
        {
            // Passes null as the overview parameters, so only the flag computed from them sees a
            // null value.
            return Create(printMode, sessionStats, null, sqlTransaction);
        }

        public VoucherCashDeskStatusDto Create(PrintMode printMode,
                                               TYPE_CASHIER_SESSION_STATS sessionStats,
                                               ParametersCashDeskOverview parametersOverview,
                                               SqlTransaction sqlTransaction)
        {
            // Prepares VoucherInformation; the returned object is not used directly.
            base.Create(printMode, sqlTransaction);

            ISplitController splitController = new SplitController(Log.GetLogger());
            var resultSplitBusinessLogic = splitController.SplitBusinessLogic.ReadSplitParameters();
            // Returning null here leaves the DTO already touched by base.Create, so callers must
            // handle a null result.
            if (!resultSplitBusinessLogic.Success)
            {
                return null;
            }
            var typeSplits = resultSplitBusinessLogic.DataOut;


            // The session stats are mapped on every call and replace any value from an earlier
            // call on the same factory.
            VoucherInformation.CashierSessionStats = _typeVoucherSessionStatsMapper.Map(sessionStats);
            VoucherInformation.IsBankCardCloseCashEnabled = IsBankCardCloseCashEnabled();
            VoucherInformation.TypeSplits = _typeSplitsMapper.Map(typeSplits);
            VoucherInformation.IsCashierChipsSaleMode = FeatureChips.CashierChipsSaleMode();
            // This flag is the only value that depends on parametersOverview, which may be null
            // through the shorter overload.
            VoucherInformation.HasToHideShortOrOverOnBankCardWithPinpadAndConciliation = HasToHideShortOrOverOnBankCardWithPinpadAndConciliation(parametersOverview);
            VoucherInformation.ReceptionMode = Misc.GetReceptionMode();
            VoucherInformation.Withdrawal = _withdrawFactory.Create();

            return VoucherInformation;
        }
    }
}
