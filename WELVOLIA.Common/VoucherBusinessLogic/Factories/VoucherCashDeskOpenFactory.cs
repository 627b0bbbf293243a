/*
 * Builds the voucher data for a cash desk opening. Each Create overload first stores the given
 * cashier movement on the shared VoucherInformation DTO and then passes its remaining arguments to
 * a Create of VoucherInformationFactory, whose result is returned. The DTO is handed to the base
 * class once, in the constructor, so every call on the same factory instance writes to that one
 * object.
 */
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.Common.Models.Shared.Models;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherCashDeskOpenFactory : VoucherInformationFactory<VoucherCashDeskOpenDto>
    {
        /// <summary>
        /// Supplies the DTO instance that the overloads below write MovementType into before they
        /// delegate.
        /// </summary>
        public VoucherCashDeskOpenFactory() : base(new VoucherCashDeskOpenDto())
        { }

        /// <summary>
        /// No operation id, voucher type or operation code is given here. This class declares no
        /// two-argument Create, so the call below binds to the base class.
        /// </summary>
        public VoucherCashDeskOpenDto Create(PrintMode mode, CASHIER_MOVEMENT movementType, SqlTransaction sqlTransaction)
        {
            // MovementType is written before delegating, so the base Create already sees it on the
            // DTO.
            VoucherInformation.MovementType = movementType;
            return Create(mode, sqlTransaction);
        }

        /// <summary>
        /// Same as the shortest overload, but it also passes a cashier voucher type to the base
        /// Create.
        /// </summary>
        public VoucherCashDeskOpenDto Create(PrintMode mode,
                                             CASHIER_MOVEMENT movementType,
                                             CashierVoucherType cashierVoucherType,
                                             SqlTransaction sqlTransaction)
        {
            VoucherInformation.MovementType = movementType;
            return Create(mode, cashierVoucherType, sqlTransaction);
        }

        /// <summary>
        /// Adds an operation id. The three-argument Create it forwards to is a base-class overload.
        /// </summary>
        public VoucherCashDeskOpenDto Create(long operationId,
                                             PrintMode mode,
                                             CASHIER_MOVEMENT movementType,
                                             SqlTransaction sqlTransaction)
        {
            VoucherInformation.MovementType = movementType;
            return Create(operationId, mode, sqlTransaction);
        }

        /// <summary>
        /// Adds both an operation id and a cashier voucher type before forwarding to the base
        /// class.
        /// </summary>
        public VoucherCashDeskOpenDto Create(long operationId,
                                             PrintMode mode,
                                             CASHIER_MOVEMENT movementType,
                                             CashierVoucherType cashierVoucherType,
                                             SqlTransaction sqlTransaction)
        {
            VoucherInformation.MovementType = movementType;
            return Create(operationId, mode, cashierVoucherType, sqlTransaction);
        }

        /// <summary>
        /// The widest overload. It alone names base explicitly and also forwards an operation code.
        /// </summary>
        public VoucherCashDeskOpenDto Create(long operationId,
                                             PrintMode mode,
                                             CASHIER_MOVEMENT movementType,
                                             OperationCode operationCode,
                                             CashierVoucherType cashierVoucherType,
                                             SqlTransaction sqlTransaction)
        {
            VoucherInformation.MovementType = movementType;
            return base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);
        }
    }
}
