/*
 * Assembles the cash desk overview voucher. The code first runs the base Create for the print
 * mode, then reads split parameters through a SplitController, and returns null if that read
 * fails. On success it fills the DTO with configuration flags read from static helpers at that
 * moment. It then maps the split data and the session stats through the mapper fields and stores
 * the caller's overview parameters and close status. The mappers and the withdraw factory are
 * built once per factory instance and reused on every call.
 */
using static WELVOLIA.Common.Cashier;
using System.Data.SqlClient;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Logger;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.AutoPrint.Entities.CashierSessions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using static WELVOLIA.Common.Tax.SpecialTaxes;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using static WELVOLIA.CommonA.Misc;
using static WELVOLIA.CommonA.CurrencyExchange;
using WELVOLIA.CommonA.GamingHall;

using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.CommonExtended;
using static WELVOLIA.Common.TaxCustody;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashDeskOverviewFactory : VoucherInformationFactory<VoucherCashDeskOverviewDto>
    {
        private readonly TypeVoucherSessionStatsMapper _typeVoucherSessionStatsMapper;
        private readonly WithdrawFactory _withdrawFactory;
        private readonly TypeSplitsMapper _typeSplitsMapper;

        /// <summary>
        /// The helpers are created here rather than per call, so repeated Create calls share them.
        /// </summary>
        public VoucherCashDeskOverviewFactory()
        {
            _typeVoucherSessionStatsMapper = new TypeVoucherSessionStatsMapper();
            _withdrawFactory = new WithdrawFactory();
            _typeSplitsMapper = new TypeSplitsMapper();
        }

        public VoucherCashDeskOverviewDto Create(PrintMode printMode,
                                                 TYPE_CASHIER_SESSION_STATS typeCashierSessionStats,
                                                 ParametersCashDeskOverview parametersCashDeskOverview,
                                                 bool statusCashierClose,
                                                 SqlTransaction sqlTransaction)
        {
            // The return value is ignored; the work continues on VoucherInformation, which the
            // base call prepares.
            base.Create(printMode, sqlTransaction);

            ISplitController splitController = new SplitController(Log.GetLogger());
            var resultSplitBusinessLogic = splitController.SplitBusinessLogic.ReadSplitParameters();
            // A failed split read ends with null even though the base Create has already run, so
            // callers must check for null before printing.
            if (!resultSplitBusinessLogic.Success)
            {
                return null;
            }
            // Only DataOut of a successful result is used, and it is mapped into SplitData further
            // down.
            var typeSplits = resultSplitBusinessLogic.DataOut;

            // The flags from here on are snapshots taken when the voucher is built; later
            // configuration changes are not reflected in this DTO.
            VoucherInformation.IsBankCardCloseCashEnabled = IsBankCardCloseCashEnabled();
            VoucherInformation.Withdrawal = _withdrawFactory.Create();
            VoucherInformation.IsCashierChipsSaleMode = FeatureChips.CashierChipsSaleMode();
            VoucherInformation.IsBuffetTerminalDrawEnabled = IsBuffetTerminalDrawEnabled();
            VoucherInformation.SpecialTaxesBillInIsCashierCashInTaxEnabled = BillIn.IsCashierCashInTaxEnabled();
            VoucherInformation.HasToHideShortOrOverOnBankCardWithPinpadAndConciliation = HasToHideShortOrOverOnBankCardWithPinpadAndConciliation();
            VoucherInformation.IsCenterAndMultiCurrency = IsMultiCurrencyExchangeEnabled();
            VoucherInformation.ReceptionMode = Misc.GetReceptionMode();
            // The result is the negation of "gaming hall and not collector", so it is true when
            // the site is not a gaming hall or when the user is a collector. It reads the user id
            // from CashierInformation, so that must already be set on the DTO here.
            VoucherInformation.IsCollector = !GamingHallBL.isGamingHallAndNotCollector(VoucherInformation.CashierInformation.UserInfo.Id);
            VoucherInformation.CurrencyExchangeIsCashAdvanceEnabled = IsCashAdvanceEnabled();
            VoucherInformation.SpecialTaxesBillInTaxConcept = BillIn.TaxConcept();
            VoucherInformation.TaxCustodyIsEnabled = IsEnabled();
            VoucherInformation.IsCashierCashInTaxEnabled = BillIn.IsCashierCashInTaxEnabled();
            VoucherInformation.IsCashPrizeCashDeskDraw00 = CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(Bralavia.Constants.Legacy.ENUM_DRAW_CONFIGURATION.CASH_DESK_DRAW_00);
            VoucherInformation.IsEnabledCashDeskDraws = CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(0);
            VoucherInformation.SplitData = _typeSplitsMapper.Map(typeSplits);
            // The object is stored as given, without copying or null checks.
            VoucherInformation.ParametersOverview = parametersCashDeskOverview;
            VoucherInformation.CashierSessionStats = _typeVoucherSessionStatsMapper.Map(typeCashierSessionStats);
            // A new CashierTransferInformationFactory is built on every call, unlike the mapper
            // fields.
            VoucherInformation.CashierTransferInformation = new CashierTransferInformationFactory().Create();
            VoucherInformation.StatusCashierClose = statusCashierClose;

            return VoucherInformation;
        }
    }
}
