/*
 * Fills a chip change receipt. The inherited two-argument builder fills the shared fields for the
 * print mode and transaction, with no operation id. Then the split settings and the two chip count
 * dictionaries are mapped onto that record, which is returned.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    /// <summary>
    /// Builds the chip change receipt, listing the chips taken in and given out together with the
    /// split settings.
    /// </summary>
    public sealed class VoucherChipsChangeFactory : VoucherInformationFactory<VoucherChipsChangeDto>
    {
        /// <summary>
        /// Converts a TypeSplitsDto into the receipt's split form.
        /// </summary>
        private readonly TypeSplitsMapper _typeSplitsMapper;
        /// <summary>
        /// Used for both the incoming and the outgoing chips, so the two lists come out in the same
        /// form.
        /// </summary>
        private readonly ChipsItemDictionaryMapper _chipsItemDictionaryMapper;

        public VoucherChipsChangeFactory()
        {
            _typeSplitsMapper = new TypeSplitsMapper();
            _chipsItemDictionaryMapper = new ChipsItemDictionaryMapper();
        }

        /// <summary>
        /// Each dictionary maps a chip to an int count, one for chips taken in and one for chips
        /// given out.
        /// </summary>
        public VoucherChipsChangeDto Create(PrintMode mode,
                                            TypeSplitsDto splits,
                                            Dictionary<FeatureChips.Chips.Chip, int> chipsIn,
                                            Dictionary<FeatureChips.Chips.Chip, int> chipsOut,
                                            SqlTransaction sqlTransaction)
        {
            // Calls the inherited two-argument builder, since this class has no overload with that
            // signature.
            Create(mode, sqlTransaction);
            VoucherInformation.Splits = _typeSplitsMapper.Map(splits);
            // Maps chips taken in before chips given out. Each list goes into its own field, so
            // the order does not change the result.
            VoucherInformation.ChipsIn = _chipsItemDictionaryMapper.Map(chipsIn);
            VoucherInformation.ChipsOut = _chipsItemDictionaryMapper.Map(chipsOut);
            return VoucherInformation;
        }
    }
}
