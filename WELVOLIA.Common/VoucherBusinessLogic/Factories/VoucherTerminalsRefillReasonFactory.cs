/*
 * Produces a printer DTO for terminal refill or withdraw reasons: it stamps the current cashier's
 * receipt printer through the base Create and copies the reason list from the given DTO.
 */
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherTerminalsRefillReasonFactory : VoucherPrinterFactory<VoucherTerminalsRefillWithdrawReasonListDto>
    {
        #region Public Methods

        public VoucherTerminalsRefillWithdrawReasonListDto Create(VoucherTerminalsRefillWithdrawReasonListDto voucherTerminalsRefillWithdrawReasonListDto, bool IsRefill)
        {
            Create();
            VoucherPrinter.Reasons = voucherTerminalsRefillWithdrawReasonListDto.Reasons;

            return VoucherPrinter;
        }

        #endregion
    }
}
