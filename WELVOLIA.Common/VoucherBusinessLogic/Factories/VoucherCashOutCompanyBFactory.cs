/*
 * Builds the company B cash-out voucher. It runs the base Create with the operation id and
 * operation code taken from the cash-out entity. It then lets the entity mapper copy the entity's
 * data into the same DTO.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashOutCompanyBFactory : VoucherInformationFactory<VoucherCashOutCompanyBDto>
    {
        private readonly VoucherCashOutEntityMapper<VoucherCashOutCompanyBDto> _voucherCashOutEntityMapper;

        public VoucherCashOutCompanyBFactory()
        {
            _voucherCashOutEntityMapper = new VoucherCashOutEntityMapper<VoucherCashOutCompanyBDto>();
        }

        /// <summary>
        /// voucherEntity is dereferenced at once, so a null entity fails here.
        /// </summary>
        public VoucherCashOutCompanyBDto Create(PrintMode printMode,
                                                VoucherCashOutEntity voucherEntity,
                                                SqlTransaction sqlTransaction)
        {
            base.Create(voucherEntity.OperationId, printMode, voucherEntity.OperationCode, sqlTransaction);
            // The mapper writes into VoucherInformation after base.Create, on the same DTO
            // instance.
            _voucherCashOutEntityMapper.Map(voucherEntity, VoucherInformation);
            return VoucherInformation;
        }
    }
}
