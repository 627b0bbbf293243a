/*
 * Builds the dealer copy of a chips sale voucher. The code runs the shared chips Create for the
 * operation, account, split and chip data. It then adds the external bar code and the expiration
 * date exactly as passed.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherChipsSaleDealerCopyFactory : VoucherChipsFactory<VoucherChipsSaleDealerCopyDto>
    {
        /// <summary>
        /// Gives the base chips factory its DTO instance, which every Create on this factory writes
        /// to.
        /// </summary>
        public VoucherChipsSaleDealerCopyFactory() : base(new VoucherChipsSaleDealerCopyDto())
        { }

        public VoucherChipsSaleDealerCopyDto Create(long operationId,
                                                    PrintMode mode,
                                                    string[] voucherAccountInfo,
                                                    TypeSplitsDto splits,
                                                    FeatureChips.ChipsOperation chipsInformation,
                                                    string barCodeExternal,
                                                    DateTime expirationDate,
                                                    SqlTransaction sqlTransaction)
        {
            // Runs the common chip voucher setup first; the two fields below are written
            // afterwards.
            base.Create(operationId, mode, voucherAccountInfo, splits, chipsInformation, sqlTransaction);
            VoucherInformation.BarCodeExternal = barCodeExternal;
            // The date is stored unchanged, with no range or time zone adjustment.
            VoucherInformation.ExpirationDate = expirationDate;
            return VoucherInformation;
        }
    }
}
