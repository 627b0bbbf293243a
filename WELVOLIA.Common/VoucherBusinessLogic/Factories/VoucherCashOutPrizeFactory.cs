/*
 * Builds the prize cash-out voucher. It runs the base Create with the entity's operation id and
 * operation code and maps the entity into the DTO. It then adds the TITO tax waiver flag and the
 * tax custody flag and type.
 */
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Logger;
using System.Data.SqlClient;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashOutPrizeFactory : VoucherInformationFactory<VoucherCashOutPrizeDto>
    {
        private readonly VoucherCashOutEntityMapper<VoucherCashOutPrizeDto> _voucherCashOutEntityMapper;

        public VoucherCashOutPrizeFactory()
        {
            _voucherCashOutEntityMapper = new VoucherCashOutEntityMapper<VoucherCashOutPrizeDto>();
        }

        public VoucherCashOutPrizeDto Create(PrintMode printMode,
                                             VoucherCashOutEntity voucherEntity,
                                             SqlTransaction sqlTransaction)
        {
            // voucherEntity must be non-null; its OperationId and OperationCode feed the base
            // call.
            base.Create(voucherEntity.OperationId, printMode, voucherEntity.OperationCode, sqlTransaction);
            _voucherCashOutEntityMapper.Map(voucherEntity, VoucherInformation);
            // A new controller is created for each voucher just to read the waiver setting.
            ITaxController taxController = new TaxController(Log.GetLogger());
            VoucherInformation.EnableTitoTaxWaiver = taxController.TaxBusinessLogic.EnableTitoTaxWaiver();
            VoucherInformation.TaxCustodyIsEnabled = TaxCustody.IsEnabled();
            // This is an enum-to-enum cast by numeric value, so the voucher TaxCustodyType must
            // keep the same underlying numbers as the value TaxCustody.Type returns.
            VoucherInformation.TaxCustodyType = (global::Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.TaxCustodyType)TaxCustody.Type();
            return VoucherInformation;
        }
    }
}
